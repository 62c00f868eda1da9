/*
 * Passes the page layouts that the current product controller returns for the facade and State to
 * EditApplicableObjects, which renders them; nothing is shown while State is null.
 */
using Fit.ZenmeNix.Application.OrderCreator;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks
{
  public class EditPageLayoutsTab : OrderCreatorViewBase
  {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      if (State != null)
      {
        __builder.OpenComponent<EditApplicableObjects>(0);
        __builder.AddComponentParameter(1, "Items", State.GetCurrentProductController().GetPageLayouts(Facade, State));
        __builder.CloseComponent();
      }
    }
  }
}
