/*
 * Shows two correction controls for the current image inside the Top slot of a DockPart, each
 * limited to the range 0 through 3. Each control is bound to an integer field of the image's
 * correction. SingleCorrectionPart receives the value widened to double and reports changes
 * through OnSet, which writes the new value back through ModifyFlexyImage.
 */
using System;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks
{
  public class EditEnhancementsTab : OrderCreatorViewBase
  {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      // Nothing renders until State is set.
      if (State != null)
      {
        __builder.OpenComponent<DockPart>(0);
        __builder.AddAttribute(1, "Top", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
        {
          __builder2.OpenComponent<MudBlazor.MudStack>(2);
          __builder2.AddComponentParameter(3, "Style", (object) "width: 100%");
          __builder2.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder3 =>
          {
            __builder3.OpenComponent<SingleCorrectionPart>(5);
            __builder3.AddComponentParameter(6, "Text", this.T["Correction.JadeEnhance"]);
            __builder3.AddComponentParameter(7, "Min", (object) 0.0);
            __builder3.AddComponentParameter(8, "Max", (object) 3.0);
            // The stored correction is an int and is widened to double because the part's Value
            // and OnSet work in doubles.
            __builder3.AddComponentParameter(9, "Value", (object) (double) State.GetCurrentFlexyImage().Correction.JadeEnhance);
            // The cast truncates toward zero, so a value of 2.7 from the part is stored as 2 and
            // 0.9 is stored as 0.
            __builder3.AddComponentParameter(10, "OnSet", (Func<double, System.Threading.Tasks.Task>) (async value => await this.ModifyFlexyImage((Action<FlexyImage>) (x => x.Correction.JadeEnhance = (int) value))));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(11, "\r\n        ");
            __builder3.OpenComponent<SingleCorrectionPart>(12);
            __builder3.AddComponentParameter(13, "Text", this.T["Correction.Beryl"]);
            __builder3.AddComponentParameter(14, "Min", (object) 0.0);
            __builder3.AddComponentParameter(15, "Max", (object) 3.0);
            __builder3.AddComponentParameter(16, "Value", (object) (double) State.GetCurrentFlexyImage().Correction.Beryl);
            // The same truncation applies to Beryl as to JadeEnhance above.
            __builder3.AddComponentParameter(17, "OnSet", (Func<double, System.Threading.Tasks.Task>) (async value => await this.ModifyFlexyImage((Action<FlexyImage>) (x => x.Correction.Beryl = (int) value))));
            __builder3.CloseComponent();
          }));
          __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
      }
    }
  }
}
