/*
 * Shows a grid of tiles for a step, where a tile with children opens a nested level and a tile
 * without children is passed to Args.SelectTile with the Facade. The tiles field holds the level
 * on screen: OnParametersSet fills it once from Args.Tiles, OnSelect replaces it with a tile's
 * children, and BuildRenderTree, BuildGrid and BuildTileContent draw from it. On first render a
 * lone tile is chosen automatically when the step allows it. Until State and tiles are both set,
 * only an empty FullViewLayout is rendered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Services;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public class SelectTileView : OrderCreatorViewBase
{
    [Parameter] public SelectTileStep.Args Args { get; set; }

    /// <summary>
    /// Tiles of the level on screen. It is null until the first OnParametersSet and is replaced on
    /// each step down into a tile's children.
    /// </summary>
    public List<Tile> tiles;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Auto-select runs only on the first render and only when Args.Tiles holds exactly one
        // tile, so with zero or several tiles the user must choose. Single() cannot throw here
        // because the Count == 1 check comes first.
        if (firstRender && Args.SupportsInteractiveAutoSelect && Args.Tiles.Count == 1)
        {
            await Args.SelectTile(Facade, Args.Tiles.Single().Argument);
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Filled only while null, so a later parameter update does not undo a step down into child
        // tiles.
        if (tiles is null)
        {
            tiles = Args.Tiles.ToList();
        }
    }

    private async Task OnSelect(Tile tile)
    {
        // A tile with no children is a final choice and goes to Args.SelectTile. Otherwise its
        // children become the shown level and a re-render is requested.
        if (tile.Children.Count == 0)
        {
            await Args.SelectTile(Facade, tile.Argument);
            return;
        }

        tiles = tile.Children.ToList();
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The column count comes from the top-level Args.Tiles count, not from the level shown. 1
        // to 4 tiles give that many columns, 5 or 6 give 3, 7 or 8 give 4, 9 or 10 give 5, and any
        // other count gives 6. BuildGrid caps this at tiles.Count, so 7 top-level tiles give 4
        // columns, but a level of 2 children uses 2.
        int columns = Args.Tiles.Count switch
        {
            1 => 1,
            2 => 2,
            3 => 3,
            4 => 4,
            5 => 3,
            6 => 3,
            7 => 4,
            8 => 4,
            9 => 5,
            10 => 5,
            _ => 6
        };
        // Up to 18 top-level tiles, the rows share the available height equally. Above that, each
        // row is fixed at 200px and the grid scrolls vertically.
        string gridAutoRows = Args.Tiles.Count <= 18 ? "1fr" : "200px";

        if (State != null && tiles != null)
        {
            builder.OpenComponent<FullViewLayout>(0);
            builder.AddComponentParameter(1, "Title", T[Args.Title]);
            builder.AddComponentParameter(2, "Subtitle", T[Args.Description]);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid => BuildGrid(grid, gridAutoRows, columns)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<FullViewLayout>(55);
        builder.CloseComponent();
    }

    private void BuildGrid(RenderTreeBuilder builder, string gridAutoRows, int columns)
    {
        builder.OpenElement(4, "div");
        // Builds repeat(min(tiles.Count, columns), 1fr). For example, 3 tiles with columns 6 get 3
        // equal columns that fill the width.
        builder.AddAttribute(5, "style",
            "display: grid; grid-auto-rows: " + gridAutoRows +
            "; grid-template-columns: repeat(" + Math.Min(tiles.Count, columns) +
            ", 1fr); width: 100%; height: 100%; gap: 8px; overflow-y: scroll; padding-bottom: 2px");

        foreach (Tile tile in tiles)
        {
            string background = "background-color: var(--mud-palette-action-default-hover);";
            builder.OpenComponent<MudPaper>(6);
            // Each foreach iteration has its own tile variable, so each click handler selects the
            // tile it was built for.
            builder.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelect(tile)));
            builder.AddComponentParameter(8, "Style", "height: 100%; width: 100%; " + background);
            builder.AddComponentParameter(9, "Class", "pa-2");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudStack>(11);
                paper.AddComponentParameter(12, "Justify", (Justify?)Justify.Center);
                paper.AddComponentParameter(13, "AlignItems", (AlignItems?)AlignItems.Center);
                paper.AddComponentParameter(14, "Class", "c-fill");
                paper.AddAttribute(15, "ChildContent", (RenderFragment)(stack => BuildTileContent(stack, tile)));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildTileContent(RenderTreeBuilder builder, Tile tile)
    {
        // Without an SVG, the title is stacked as h4 text with an optional description below it.
        // With an SVG, a DockPart puts the image in the center and the text at the bottom, with
        // the title at h5.
        if (tile.SvgProvider is null)
        {
            if (tile.IsDefault)
            {
                builder.OpenComponent<MudText>(16);
                builder.AddComponentParameter(17, "Typo", Typo.h4);
                builder.AddComponentParameter(18, "Class", "pa-1");
                builder.AddComponentParameter(19, "Align", Align.Center);
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, T[tile.Title])));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(22);
                builder.AddComponentParameter(23, "Typo", Typo.h4);
                builder.AddComponentParameter(24, "Class", "pa-1");
                builder.AddComponentParameter(25, "Align", Align.Center);
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, T[tile.Title])));
                builder.CloseComponent();
            }

            // The description line appears only when HasContent() reports text in it.
            if (tile.Description.HasContent())
            {
                builder.OpenComponent<MudText>(28);
                builder.AddComponentParameter(29, "Typo", Typo.body1);
                builder.AddComponentParameter(30, "Align", Align.Center);
                builder.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, T[tile.Description])));
                builder.CloseComponent();
            }
            return;
        }

        builder.OpenComponent<DockPart>(33);
        builder.AddAttribute(34, "Center", (RenderFragment)(center =>
        {
            if (tile.SvgProvider != null)
            {
                center.OpenComponent<SvgProviderPart>(35);
                center.AddComponentParameter(36, "SvgProvider", tile.SvgProvider);
                center.CloseComponent();
            }
        }));
        builder.AddAttribute(37, "Bottom", (RenderFragment)(bottom =>
        {
            if (tile.IsDefault)
            {
                bottom.OpenComponent<MudText>(38);
                bottom.AddComponentParameter(39, "Typo", Typo.h5);
                bottom.AddComponentParameter(40, "Class", "pa-1");
                bottom.AddComponentParameter(41, "Align", Align.Center);
                bottom.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, T[tile.Title])));
                bottom.CloseComponent();
            }
            else
            {
                bottom.OpenComponent<MudText>(44);
                bottom.AddComponentParameter(45, "Typo", Typo.h5);
                // Non-default tiles add horizontal padding (px-2) to the title under the SVG.
                bottom.AddComponentParameter(46, "Class", "px-2 pa-1");
                bottom.AddComponentParameter(47, "Align", Align.Center);
                bottom.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, T[tile.Title])));
                bottom.CloseComponent();
            }

            if (tile.Description.HasContent())
            {
                bottom.OpenComponent<MudText>(50);
                bottom.AddComponentParameter(51, "Typo", Typo.body1);
                bottom.AddComponentParameter(52, "Align", Align.Center);
                bottom.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, T[tile.Description])));
                bottom.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
