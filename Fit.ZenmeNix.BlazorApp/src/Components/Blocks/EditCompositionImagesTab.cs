/*
 * Shows the order's images for the current composition product as applicable tiles, with a button
 * above them that opens the flow for adding files. DockPart places the button in its top area and
 * the tile grid in its center.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.Base.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class EditCompositionImagesTab : OrderCreatorViewBase
{
    private void AddFiles()
    {
        // The task from Op is discarded, so the click handler returns without waiting for the
        // flow.
        _ = Op(() => Facade.UserInterface.OpenFlow(new AddFilesFlow()));
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (this.State != null)
        {
            __builder.OpenComponent<DockPart>(0);
            __builder.AddAttribute(1, "Top", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudBlazor.MudButton>(2);
                __builder2.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddFiles));
                __builder2.AddAttribute(4, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    // The button label is looked up through T with the "Action.Add" key.
                    __builder3.AddContent(5, T[(TranslationRequest)"Action.Add"]);
                }));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(6, "Center", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<EditApplicableObjects>(7);
                // The images come from the composition product controller, not from the general
                // product controller used by the other tabs.
                __builder2.AddComponentParameter(8, "Items", this.State.GetCurrentCompositionProductController().GetOrderImages(this.State));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
