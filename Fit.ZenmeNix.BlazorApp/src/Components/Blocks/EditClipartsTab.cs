/*
 * Shows the current product controller's cliparts as applicable tiles through
 * EditApplicableObjects.
 */
using Fit.ZenmeNix.Application.OrderCreator;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class EditClipartsTab : OrderCreatorViewBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (this.State != null)
        {
            __builder.OpenComponent<EditApplicableObjects>(0);
            // The list is fetched again from State on every render.
            __builder.AddComponentParameter(1, "Items", this.State.GetCurrentProductController().GetCliparts(this.State));
            __builder.CloseComponent();
        }
    }
}
