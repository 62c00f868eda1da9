/*
 * Shows printing progress for an order and moves the user interface to the next step once printing
 * is finished. A timer checks PrintingState on each tick. Printing counts as finished when no
 * confirmed order page ids remain and ProgressValue has reached ProgressMax. Both the timer and
 * the begin-new-order button go through NextStep, whose lock and flag let
 * Facade.UserInterface.NextStep run at most once for this view. Rendering uses the same finished
 * test to swap the progress bar for a completion message.
 */
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views
{
   public class PrintingOrderView : OrderCreatorViewBase
   {
      /// <summary>
      /// Set from outside rather than as a parameter; rendering falls back to an empty layout while
      /// it or State is null.
      /// </summary>
      public Fit.ZenmeNix.Application.OrderEnvelopeProcessor.State PrintingState { get; set; }

      private readonly object locker = new object();
      /// <summary>
      /// Never reset, so after the first NextStep every later tick or button click returns early.
      /// </summary>
      private bool nextStepCalled = false;

      protected override async Task OnInitializedAsync()
      {
         await base.OnInitializedAsync();
         StartTimer(new object(), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), async () =>
         {
            // Same completion test as the render branch, so the automatic advance and the
            // completed message agree. For example, 0 remaining ids with progress 5 of 5 advances,
            // but 5 of 5 with one id left does not.
            if (PrintingState.ConfirmedOrderPageIds.Count == 0 &&
                PrintingState.ProgressValue == PrintingState.ProgressMax)
            {
               await this.NextStep();
            }
         });
      }

      private async Task NextStep()
      {
         // The check and the set happen together under the lock because a timer tick and a button
         // click can overlap. The await stays outside because C# does not allow await inside a
         // lock block.
         lock (this.locker)
         {
            if (this.nextStepCalled == true)
            {
               return;
            }
            this.nextStepCalled = true;
         }
         await Facade.UserInterface.NextStep();
      }

      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         if (State != null && PrintingState != null)
         {
            builder.OpenComponent<FullViewLayout>(0);
            builder.AddComponentParameter(1, "Centered", true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(layoutBuilder =>
            {
               layoutBuilder.OpenComponent<MudStack>(3);
               layoutBuilder.AddComponentParameter(4, "AlignItems", (AlignItems?)AlignItems.Center);
               layoutBuilder.AddComponentParameter(5, "Justify", (Justify?)Justify.Center);
               layoutBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(stackBuilder =>
               {
                  if (PrintingState.ConfirmedOrderPageIds.Count == 0 &&
                      PrintingState.ProgressValue == PrintingState.ProgressMax)
                  {
                     stackBuilder.OpenComponent<MudText>(7);
                     stackBuilder.AddComponentParameter(8, "Typo", Typo.h4);
                     stackBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
                     {
                        textBuilder.AddContent(10, T["View.PrintingOrder.PrintCompleted"]);
                     }));
                     stackBuilder.CloseComponent();
                  }
                  else
                  {
                     stackBuilder.OpenComponent<MudText>(11);
                     stackBuilder.AddComponentParameter(12, "Typo", Typo.h4);
                     stackBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder =>
                     {
                        textBuilder.AddContent(14, T["View.PrintingOrder.Printing"]);
                     }));
                     stackBuilder.CloseComponent();
                     stackBuilder.AddMarkupContent(15, "\r\n        ");
                     stackBuilder.OpenComponent<MudProgressLinear>(16);
                     stackBuilder.AddComponentParameter(17, "Color", Color.Primary);
                     stackBuilder.AddComponentParameter(18, "Min", 0d);
                     // Max is ProgressMax rather than 100, so the bar shows ProgressValue as a
                     // share of it, such as 3 of 5.
                     stackBuilder.AddComponentParameter(19, "Max", (double)PrintingState.ProgressMax);
                     stackBuilder.AddComponentParameter(20, "Value", (double)PrintingState.ProgressValue);
                     stackBuilder.AddComponentParameter(21, "Style", "width: 500px");
                     stackBuilder.CloseComponent();
                  }
                  // The button is rendered in both branches, so the user can leave before printing
                  // finishes.
                  stackBuilder.OpenComponent<MudButton>(22);
                  stackBuilder.AddComponentParameter(23, "Variant", Variant.Filled);
                  stackBuilder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextStep));
                  stackBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(textBuilder =>
                  {
                     textBuilder.AddContent(26, T["View.PrintingOrder.BeginNewOrder"]);
                  }));
                  stackBuilder.CloseComponent();
               }));
               layoutBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            return;
         }
         // Fallback while either state object is missing: an empty layout with its own sequence
         // number.
         builder.OpenComponent<FullViewLayout>(27);
         builder.CloseComponent();
      }
   }
}
