/*
 * Shows a centered wait screen while a caller-supplied task runs against the application facade.
 * OnInitializedAsync starts a timer and then awaits ExecuteTask. The message and progress bar stay
 * hidden until the timer callback sets isVisible and asks for a re-render. When State carries a
 * progress percentage the bar is determinate on a 0–100 scale; otherwise it is indeterminate.
 */
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views
{
   public class ExecuteTaskView : ViewBase
   {
      /// <summary>
      /// Used as a localization key through T rather than shown verbatim; the default key is
      /// "Wait".
      /// </summary>
      [Parameter]
      public string Message { get; set; } = "Wait";
      [Parameter]
      public Func<AppFacade, Task> ExecuteTask { get; set; }
      /// <summary>
      /// Not a parameter and only read at render time; while it is null or has no percentage, the
      /// indeterminate bar is drawn.
      /// </summary>
      public Application.UserInterface.State State { get; set; }

      /// <summary>
      /// Stays false until the timer callback runs, so the earliest renders produce only the empty
      /// centered layout.
      /// </summary>
      private bool isVisible;

      protected override async Task OnInitializedAsync()
      {
         await base.OnInitializedAsync();
         // The key is a fresh object that is not kept, so this view has no handle to stop the
         // timer by key. It is started before the task so the reveal can happen while the task is
         // still running.
         StartTimer(new object(), TimeSpan.FromSeconds(0.7), TimeSpan.Zero, async () =>
         {
            isVisible = true;
            // The callback can run outside the renderer's synchronization context, so
            // StateHasChanged is dispatched through InvokeAsync.
            await InvokeAsync(StateHasChanged);
         });
         await ExecuteTask(Facade);
      }

      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         builder.OpenComponent<FullViewLayout>(0);
         builder.AddComponentParameter(1, "Centered", true);
         builder.AddAttribute(2, "ChildContent", (RenderFragment)(layoutBuilder =>
         {
            if (isVisible == true)
            {
               layoutBuilder.OpenComponent<MudStack>(3);
               layoutBuilder.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
               layoutBuilder.AddComponentParameter(5, "Justify", (Justify?)Justify.Center);
               layoutBuilder.AddComponentParameter(6, "Spacing", 2);
               layoutBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(stackBuilder =>
               {
                  stackBuilder.OpenComponent<MudText>(8);
                  stackBuilder.AddComponentParameter(9, "Typo", Typo.h4);
                  stackBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(textBuilder =>
                  {
                     textBuilder.AddContent(11, T[Message]);
                  }));
                  stackBuilder.CloseComponent();
                  if (State != null && State.ProgressPercentage.HasValue == true)
                  {
                     stackBuilder.OpenComponent<MudProgressLinear>(12);
                     stackBuilder.AddComponentParameter(13, "Color", Color.Primary);
                     stackBuilder.AddComponentParameter(14, "Style", "width: 500px");
                     stackBuilder.AddComponentParameter(15, "Min", 0d);
                     // The percentage is cast to double to match the double Min and Max; for
                     // example, a value of 42 draws the bar at 42 of 100.
                     stackBuilder.AddComponentParameter(16, "Value", (double)State.ProgressPercentage.Value);
                     stackBuilder.AddComponentParameter(17, "Max", 100d);
                     stackBuilder.CloseComponent();
                  }
                  else
                  {
                     stackBuilder.OpenComponent<MudProgressLinear>(18);
                     stackBuilder.AddComponentParameter(19, "Color", Color.Primary);
                     stackBuilder.AddComponentParameter(20, "Indeterminate", true);
                     stackBuilder.AddComponentParameter(21, "Style", "width: 500px");
                     stackBuilder.CloseComponent();
                  }
               }));
               layoutBuilder.CloseComponent();
            }
         }));
         builder.CloseComponent();
      }
   }
}
