/*
 * Renders one photo tile and forwards the user's clicks to delegates carried by the bound Photo.
 * BuildRenderTree picks a background from the photo's selection state. It then wraps a square
 * MudPaper in an IntersectionObserve and fills a DockPart with three slots built by BuildTop,
 * BuildCenter and BuildBottom. The buttons pass Facade to their Photo delegate through Op. The
 * observer's callback stores visibility in isVisible, which ShouldRender reads to hold back
 * renders of off-screen tiles, and it asks Facade.OrderCreator to promote the photo's media file
 * when the tile comes into view.
 */
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Ljbc1994.Blazor.IntersectionObserver;
using Ljbc1994.Blazor.IntersectionObserver.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

/// <summary>
/// Builds its markup in code through BuildRenderTree. Photo must be set before the first render,
/// because every builder reads its members directly.
/// </summary>
public class PhotoPart : ViewBase
{
    /// <summary>
    /// Starts true, so the tile renders normally until the observer first reports. Only
    /// IntersectionChanged writes it, and ShouldRender reads it.
    /// </summary>
    private bool isVisible = true;

    /// <summary>
    /// Supplies both the state on display (selection, loading, tags, quantity) and the delegates
    /// the buttons call. This component itself only reads it, so a changed look depends on the
    /// Photo's state changing and a render following.
    /// </summary>
    [Parameter]
    public Fit.ZenmeNix.Application.OrderCreator.Photo Photo { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Every tile is square. A background is appended after this, so a selected photo ends up
        // with "aspect-ratio: 1 / 1; background-color: " followed by DeepPurple Lighten4.
        var style = "aspect-ratio: 1 / 1; ";

        // check if its selected
        if (Photo.IsSelected)
        {
            // Selection takes precedence. A photo that is both selected and highlighted gets
            // Lighten4, because the highlighted case is an else-if.
            style = style + $"background-color: {Colors.DeepPurple.Lighten4}";
        }

        // check if its highlighted
        else if (Photo.IsHighlighted)
        {
            style = style + $"background-color: {Colors.DeepPurple.Lighten5}";
        }
        else
        {
            // With neither flag set, the background falls back to a MudBlazor palette CSS
            // variable, so it follows the active theme.
            style = style + $"background-color: var(--mud-palette-action-default-hover);";
        }

        // discover when intersection occurs

        __builder.OpenComponent<IntersectionObserve>(0);
        // The observer reports true or false as the tile enters or leaves the viewport.
        // IntersectionChanged receives that value.
        __builder.AddComponentParameter(1, "IsIntersectingChanged", EventCallback.Factory.Create<bool>(this, IntersectionChanged));
        // The child content receives the observer context. Its Ref has to point at a rendered
        // element, or the observer has nothing to watch.
        __builder.AddAttribute(2, "ChildContent", (RenderFragment<IntersectionObserverContext>)(context => __builder2 =>
        {
            __builder2.OpenElement(3, "div");
            // Hands the wrapping div to the observer. This capture happens only after the div has
            // rendered, so visibility reports for the tile start after the first render.
            __builder2.AddElementReferenceCapture(4, value => context.Ref.Current = value);
            __builder2.OpenComponent<MudPaper>(5);
            __builder2.AddComponentParameter(6, "Style", style);
            // Clicking the paper calls OnToggle with Facade, wrapped in Op like every other action
            // in this tile.
            __builder2.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => Photo.OnToggle.Invoke(Facade))));
            __builder2.AddComponentParameter(8, "Class", "pa-0");
            __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
            {
                // Each slot is given as a method group, so on every render the three slot builders
                // read the current Photo again.
                __builder3.OpenComponent<DockPart>(10);
                __builder3.AddComponentParameter(11, "Gap", "0px");
                __builder3.AddAttribute(12, "Top", (RenderFragment)BuildTop);
                __builder3.AddAttribute(13, "Center", (RenderFragment)BuildCenter);
                __builder3.AddAttribute(14, "Bottom", (RenderFragment)BuildBottom);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Builds the toolbar row. The selection control sits on the left; after a spacer come the
    /// warning icon, the edit and menu group and the slideshow button.
    /// </summary>
    private void BuildTop(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudStack>(0);
        __builder.AddComponentParameter(1, "Row", true);
        __builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        __builder.AddComponentParameter(3, "Class", "pa-0 photo-tools");
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // When multi-select is available, the circle is always shown: filled when selected,
            // outlined otherwise, and both call OnMultiSelectToggle. Without it, only a selected
            // photo shows a check, and that check calls OnToggle; an unselected photo shows no
            // control here.
            if (Photo.OnMultiSelectToggle != null)
            {
                if (Photo.IsSelected)
                {
                    __builder2.OpenComponent<MudIconButton>(5);
                    __builder2.AddComponentParameter(6, "Size", Size.Medium);
                    __builder2.AddComponentParameter(7, "Icon", Icons.Material.Filled.CheckCircle);
                    __builder2.AddComponentParameter(8, "Color", Color.Primary);
                    __builder2.AddComponentParameter(9, "Variant", Variant.Text);
                    __builder2.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => Photo.OnMultiSelectToggle.Invoke(Facade))));
                    __builder2.CloseComponent();
                }
                else
                {
                    // Each branch uses its own sequence numbers, so the render-tree diff treats
                    // the filled and outlined buttons as different frames rather than patching one
                    // into the other.
                    __builder2.OpenComponent<MudIconButton>(11);
                    __builder2.AddComponentParameter(12, "Size", Size.Medium);
                    __builder2.AddComponentParameter(13, "Icon", Icons.Material.Outlined.Circle);
                    __builder2.AddComponentParameter(14, "Color", Color.Default);
                    __builder2.AddComponentParameter(15, "Variant", Variant.Text);
                    __builder2.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => Photo.OnMultiSelectToggle.Invoke(Facade))));
                    __builder2.CloseComponent();
                }
            }
            else if (Photo.IsSelected)
            {
                __builder2.OpenComponent<MudIconButton>(17);
                __builder2.AddComponentParameter(18, "Size", Size.Medium);
                __builder2.AddComponentParameter(19, "Icon", Icons.Material.Filled.CheckCircle);
                __builder2.AddComponentParameter(20, "Color", Color.Primary);
                __builder2.AddComponentParameter(21, "Variant", Variant.Text);
                __builder2.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => Photo.OnToggle.Invoke(Facade))));
                __builder2.CloseComponent();
            }

            // MudSpacer absorbs the free width of the row and pushes everything after it to the
            // right end.
            __builder2.OpenComponent<MudSpacer>(23);
            __builder2.CloseComponent();

            // The warning appears only as a tooltip over a warning icon. A null or empty Warning
            // means no icon at all. The text shown is T[Photo.Warning], not the raw string.
            if (string.IsNullOrEmpty(Photo.Warning) == false)
            {
                __builder2.OpenComponent<MudTooltip>(24);
                __builder2.AddComponentParameter(25, "Text", T[Photo.Warning]);
                __builder2.AddAttribute(26, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudIcon>(27);
                    __builder3.AddComponentParameter(28, "Icon", Icons.Material.Filled.Warning);
                    __builder3.AddComponentParameter(29, "Color", Color.Warning);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }

            // Groups the edit and menu buttons so they stay together in one row. The group is
            // rendered even when both buttons are absent.
            __builder2.OpenComponent<MudStack>(30);
            __builder2.AddComponentParameter(31, "Row", true);
            // The edit and menu buttons show whether or not quantity is supported.
            __builder2.AddComponentParameter(32, "Style", "");
            __builder2.AddComponentParameter(33, "AlignItems", AlignItems.Center);
            __builder2.AddAttribute(34, "ChildContent", (RenderFragment)(__builder3 =>
            {
                // The edit button appears only when an OnEdit delegate is present.
                if (Photo.OnEdit != null)
                {
                    __builder3.OpenComponent<MudIconButton>(35);
                    __builder3.AddComponentParameter(36, "Size", Size.Medium);
                    __builder3.AddComponentParameter(37, "Icon", Icons.Material.Filled.Edit);
                    __builder3.AddComponentParameter(38, "Variant", Variant.Text);
                    __builder3.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => Photo.OnEdit.Invoke(Facade))));
                    __builder3.CloseComponent();
                }

                // The menu appears only when HasContent holds for ContextMenuItems. Inside the
                // loop, a null entry renders a MudDivider instead of being skipped, so a list such
                // as [a, null, b] shows a separator between a and b.
                if (Photo.ContextMenuItems.HasContent())
                {
                    __builder3.OpenComponent<MudMenu>(40);
                    __builder3.AddComponentParameter(41, "Icon", Icons.Material.Filled.MoreHoriz);
                    __builder3.AddComponentParameter(42, "Size", Size.Medium);
                    __builder3.AddComponentParameter(43, "Variant", Variant.Text);
                    __builder3.AddAttribute(44, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        foreach (var menuItem in Photo.ContextMenuItems)
                        {
                            if (menuItem == null)
                            {
                                __builder4.OpenComponent<MudDivider>(45);
                                __builder4.CloseComponent();
                            }
                            else
                            {
                                __builder4.OpenComponent<MudMenuItem>(46);
                                // The label goes through T, like the warning text, while Icon is
                                // passed as given.
                                __builder4.AddComponentParameter(47, "Label", T[menuItem.Label]);
                                __builder4.AddComponentParameter(48, "Icon", menuItem.Icon);
                                // A C# foreach declares a fresh menuItem on each iteration, so
                                // each lambda invokes the Action of its own item.
                                __builder4.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => menuItem.Action.Invoke(Facade))));
                                __builder4.CloseComponent();
                            }
                        }
                    }));
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();

            // The slideshow button appears only when OnSlideshow is set. Its icon is passed as
            // inline SVG markup rather than as a Material icon constant.
            if (Photo.OnSlideshow != null)
            {
                __builder2.OpenComponent<MudIconButton>(50);
                __builder2.AddComponentParameter(51, "Color", Color.Surface);
                __builder2.AddComponentParameter(52, "Size", Size.Medium);
                __builder2.AddComponentParameter(53, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M15,3l2.3,2.3l-2.89,2.87l1.42,1.42L18.7,6.7L21,9V3H15z M3,9l2.3-2.3l2.87,2.89l1.42-1.42L6.7,5.3L9,3H3V9z M9,21 l-2.3-2.3l2.89-2.87l-1.42-1.42L5.3,17.3L3,15v6H9z M21,15l-2.3,2.3l-2.87-2.89l-1.42,1.42l2.89,2.87L15,21h6V15z\"/></g></g></g>");
                __builder2.AddComponentParameter(54, "Variant", Variant.Text);
                __builder2.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await Op(() => Photo.OnSlideshow.Invoke(Facade))));
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Places two layers in the same grid cell (grid-area 1 / 1), so the optional tag overlay is
    /// drawn on top of the main content.
    /// </summary>
    private void BuildCenter(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", "width: 100%; height: 100%; display: grid");
        __builder.AddAttribute(2, "class", "px-2 photo-container");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "style", "grid-area: 1 / 1; width: 100%; height: 100%");
        // The checks run in order and the first match wins: FlexyPage, directory, loading error,
        // loading, then the ready image. Because the error is checked before IsLoading, a photo
        // with both a LoadingException and IsLoading set shows the error. A FlexyPage renders
        // through SvgProvider, just like the final case.
        if (Photo.FlexyPage != null)
        {
            __builder.OpenComponent<SvgProviderPart>(5);
            __builder.AddComponentParameter(6, "SvgProvider", Photo.SvgProvider);
            __builder.CloseComponent();
        }
        else if (Photo.IsDirectory)
        {
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "style", "display: flex; justify-content: center; align-items: center; height: 100%;");
            // The ".." entry gets its own inline SVG icon, and any other directory gets the
            // Material folder icon. Both are drawn at up to 80% of the cell, at half opacity.
            if (Photo.Name == "..")
            {
                __builder.OpenComponent<MudIcon>(9);
                __builder.AddComponentParameter(10, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 6h-8l-2-2H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm0 12H4V8h16v10zM8 13.01l1.41 1.41L11 12.84V17h2v-4.16l1.59 1.59L16 13.01 12.01 9 8 13.01z\"/>");
                __builder.AddComponentParameter(11, "Color", Color.Warning);
                __builder.AddComponentParameter(12, "Style", "width: 80%; height: auto; max-height: 80%; max-width: 80%; opacity: 0.5;");
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<MudIcon>(13);
                __builder.AddComponentParameter(14, "Icon", Icons.Material.Filled.Folder);
                __builder.AddComponentParameter(15, "Color", Color.Warning);
                __builder.AddComponentParameter(16, "Style", "width: 80%; height: auto; max-height: 80%; max-width: 80%; opacity: 0.5;");
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
        else if (Photo.LoadingException != null)
        {
            // The error panel has a fixed height of 200 and shows only the exception's Message.
            __builder.OpenComponent<MudPaper>(17);
            __builder.AddComponentParameter(18, "Height", "200");
            __builder.AddAttribute(19, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudAlert>(20);
                __builder2.AddComponentParameter(21, "Severity", Severity.Error);
                __builder2.AddComponentParameter(22, "Width", "100%");
                __builder2.AddAttribute(23, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(24, Photo.LoadingException.Message);
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else if (Photo.IsLoading)
        {
            // While loading, a skeleton fills the whole content layer so the tile keeps its size.
            __builder.OpenComponent<MudSkeleton>(25);
            __builder.AddComponentParameter(26, "SkeletonType", SkeletonType.Rectangle);
            __builder.AddComponentParameter(27, "Height", "100%");
            __builder.AddComponentParameter(28, "Width", "100%");
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenComponent<SvgProviderPart>(29);
            __builder.AddComponentParameter(30, "SvgProvider", Photo.SvgProvider);
            __builder.CloseComponent();
        }
        __builder.CloseElement();

        // The tag overlay is skipped when Tags is null or empty. Otherwise, the chips line up in
        // the bottom-right corner (Justify FlexEnd, AlignItems End), over the content layer.
        if (Photo.Tags != null && Photo.Tags.Count > 0)
        {
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "style", "grid-area: 1 / 1; width: 100%; height: 100%");
            __builder.OpenComponent<MudStack>(33);
            __builder.AddComponentParameter(34, "Row", true);
            __builder.AddComponentParameter(35, "Justify", Justify.FlexEnd);
            __builder.AddComponentParameter(36, "AlignItems", AlignItems.End);
            __builder.AddComponentParameter(37, "Spacing", 0);
            __builder.AddComponentParameter(38, "Style", "width: 100%; height: 100%");
            __builder.AddComponentParameter(39, "Class", "ma-0 pa-0");
            __builder.AddAttribute(40, "ChildContent", (RenderFragment)(__builder2 =>
            {
                foreach (var tag in Photo.Tags)
                {
                    // Each tag is shown as a small primary-coloured chip with the tag itself as
                    // its content.
                    __builder2.OpenComponent<MudChip<bool>>(41);
                    __builder2.AddComponentParameter(42, "Size", Size.Small);
                    __builder2.AddComponentParameter(43, "Color", Color.Primary);
                    __builder2.AddAttribute(44, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.AddContent(45, tag);
                    }));
                    __builder2.CloseComponent();
                }
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Builds the bottom bar. The photo name fills the centre slot and the right slot holds the
    /// primary tag and the quantity controls.
    /// </summary>
    private void BuildBottom(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DockPart>(0);
        __builder.AddAttribute(1, "Center", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(2, "div");
            // The outer div is a flex container with overflow hidden, so a long name cannot widen
            // the bar.
            __builder2.AddAttribute(3, "style", "width: 100%; overflow: hidden; display: flex; align-items: center;");
            __builder2.AddAttribute(4, "class", "pa-2");
            __builder2.OpenComponent<MudText>(5);
            // Ellipsis truncation needs nowrap and overflow hidden on the text element itself,
            // together with text-overflow.
            __builder2.AddComponentParameter(6, "Style", "white-space: nowrap; overflow: hidden; text-overflow: ellipsis;");
            __builder2.AddAttribute(7, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(8, Photo.Name);
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.AddAttribute(9, "Right", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<MudStack>(10);
            __builder2.AddComponentParameter(11, "Row", true);
            __builder2.AddComponentParameter(12, "Spacing", 0);
            __builder2.AddComponentParameter(13, "Justify", Justify.Center);
            __builder2.AddComponentParameter(14, "AlignItems", AlignItems.Center);
            __builder2.AddAttribute(15, "ChildContent", (RenderFragment)(__builder3 =>
            {
                // The primary tag chip is drawn only when HasContent holds for PrimaryTag. It uses
                // the default colour, which sets it apart from the primary-coloured overlay tags.
                if (Photo.PrimaryTag.HasContent())
                {
                    __builder3.OpenComponent<MudChip<bool>>(16);
                    __builder3.AddComponentParameter(17, "Size", Size.Small);
                    __builder3.AddComponentParameter(18, "Color", Color.Default);
                    __builder3.AddAttribute(19, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddContent(20, Photo.PrimaryTag);
                    }));
                    __builder3.CloseComponent();
                }

                // Directories never get quantity controls.
                if (Photo.IsDirectory == false)
                {
                    __builder3.OpenComponent<MudStack>(21);
                    __builder3.AddComponentParameter(22, "Row", true);
                    // When quantity is unsupported, the controls are hidden with visibility
                    // instead of being left out. They still take up their space, so the bar keeps
                    // the same layout, and hidden elements do not receive clicks.
                    __builder3.AddComponentParameter(23, "Style", Photo.SupportsQuantity ? "" : "visibility: hidden;");
                    __builder3.AddComponentParameter(24, "AlignItems", AlignItems.Center);
                    __builder3.AddAttribute(25, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudIconButton>(26);
                        __builder4.AddComponentParameter(27, "Size", Size.Medium);
                        __builder4.AddComponentParameter(28, "Icon", Icons.Material.Filled.Remove);
                        __builder4.AddComponentParameter(29, "Variant", Variant.Text);
                        // No bound is checked here. The number shown is whatever Quantity holds
                        // when the component next renders, after OnDecrementQuantity has run.
                        __builder4.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => Photo.OnDecrementQuantity.Invoke(Facade))));
                        __builder4.CloseComponent();

                        __builder4.OpenComponent<MudText>(31);
                        __builder4.AddAttribute(32, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            // Quantity is written as plain text between the minus and plus
                            // buttons.
                            __builder5.AddContent(33, Photo.Quantity);
                        }));
                        __builder4.CloseComponent();

                        __builder4.OpenComponent<MudIconButton>(34);
                        __builder4.AddComponentParameter(35, "Size", Size.Medium);
                        __builder4.AddComponentParameter(36, "Icon", Icons.Material.Filled.Add);
                        __builder4.AddComponentParameter(37, "Variant", Variant.Text);
                        // Like the minus button, this one only calls its delegate; the change
                        // shows up on the next render.
                        __builder4.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Op(() => Photo.OnIncrementQuantity.Invoke(Facade))));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Blazor does not consult ShouldRender for a component's first render, so this only blocks
    /// later updates. Off-screen tiles ignore render requests, and visible tiles defer to the base
    /// decision.
    /// </summary>
    protected override bool ShouldRender()
    {
        // if this is not visible, we won't send any render signals
        if (isVisible == false) return false;

        return base.ShouldRender();
    }

    /// <summary>
    /// Runs through an EventCallback bound to this component, so a re-render is requested after it
    /// returns. When the tile has just become visible, that render picks up any changes skipped
    /// while it was off-screen.
    /// </summary>
    private void IntersectionChanged(bool e)
    {
        isVisible = e;

        // Promotion happens only on becoming visible and only for photos that have a MediaFile.
        // Leaving the viewport does nothing beyond clearing isVisible.
        if(Photo.MediaFile != null && isVisible)
        {
            // Passes a one-element collection holding only this file's Id.
            Facade.OrderCreator.PromoteFilesByVisibility([Photo.MediaFile.Id]);
        }
    }


}
