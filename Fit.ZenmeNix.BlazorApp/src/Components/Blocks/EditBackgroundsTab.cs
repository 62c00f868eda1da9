/*
 * Shows the current product controller's backgrounds as draggable, applicable tiles through
 * EditApplicableObjects.
 */
using Fit.ZenmeNix.Application.OrderCreator;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class EditBackgroundsTab : OrderCreatorViewBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (this.State != null)
        {
            __builder.OpenComponent<EditApplicableObjects>(0);
            // The list is rebuilt from State on every render.
            __builder.AddComponentParameter(1, "Items", this.State.GetCurrentProductController().GetBackgrounds(this.State));
            __builder.CloseComponent();
        }
    }
}
