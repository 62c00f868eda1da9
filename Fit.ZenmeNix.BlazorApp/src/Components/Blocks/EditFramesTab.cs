/*
 * Passes the frames that the current single-photo product controller returns for the current State
 * to EditApplicableObjects, which renders them; nothing is shown while State is null.
 */
using Fit.ZenmeNix.Application.OrderCreator;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks
{
  public class EditFramesTab : OrderCreatorViewBase
  {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      if (State != null)
      {
        __builder.OpenComponent<EditApplicableObjects>(0);
        __builder.AddComponentParameter(1, "Items", State.GetCurrentSinglePhotoProductController().GetFrames(State));
        __builder.CloseComponent();
      }
    }
  }
}
