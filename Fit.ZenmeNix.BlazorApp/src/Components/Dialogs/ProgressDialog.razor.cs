/*
 * Fills a dialog with a large circular progress indicator for the given state. It shows a
 * determinate ring when a percentage is known and an indeterminate spinner otherwise.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using State = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public class ProgressDialog : ViewBase
{
  /// <summary>
  /// A plain property rather than a component parameter, so it must be assigned directly. While it
  /// is null, the indeterminate spinner is shown.
  /// </summary>
  public State State
  {
    get;
    set;
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudDialog>(0);
    builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
    {
      content.OpenElement(2, "div");
      content.AddAttribute(3, "style", "text-align: center; padding: 30px;");
      // For example, ProgressPercentage 42 fills 42 of the 0 to 100 range set by Min and Max. A
      // null percentage or a null State takes the indeterminate branch.
      if(this.State != null && this.State.ProgressPercentage.HasValue)
      {
        content.OpenComponent<MudProgressCircular>(4);
        content.AddComponentParameter(5, "Color", Color.Primary);
        content.AddComponentParameter(6, "Size", Size.Large);
        content.AddComponentParameter(7, "Min", 0d);
        content.AddComponentParameter(8, "Value", this.State.ProgressPercentage.Value);
        content.AddComponentParameter(9, "Max", 100d);
        content.CloseComponent();
      }
      else
      {
        // The two branches use separate sequence numbers, so moving between known and unknown
        // progress replaces the component instead of updating its parameters.
        content.OpenComponent<MudProgressCircular>(10);
        content.AddComponentParameter(11, "Indeterminate", true);
        content.AddComponentParameter(12, "Color", Color.Primary);
        content.AddComponentParameter(13, "Size", Size.Large);
        content.CloseComponent();
      }
      content.CloseElement();
    }));
    builder.CloseComponent();
  }
}
