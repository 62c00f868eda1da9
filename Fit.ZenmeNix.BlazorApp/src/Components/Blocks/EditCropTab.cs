/*
 * Renders crop controls for the current order page, but only when the product is a single-photo
 * product. It shows a switch that chooses between uniform and uniform-to-fill stretch, two
 * switches bound to the image correction's mirror flags, and a rotate-crop button that appears
 * only in uniform-to-fill mode. Stretch changes and rotation are sent through the order-creator
 * facade as page commands wrapped in Op. The mirror switches instead edit the image through
 * ModifyFlexyImage. Every control reads its value from State at render time, so an edit becomes
 * visible on the next render.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using System;
using System.Collections.Generic;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks
{
  public class EditCropTab : OrderCreatorViewBase
  {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      // Nothing is rendered while State is null, so every State access inside the fragment can
      // assume it is set.
      if (State != null)
      {
        __builder.OpenComponent<MudBlazor.MudStack>(0);
        __builder.AddComponentParameter(1, "Style", (object) "width: 100%");
        __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder3 =>
        {
          // Other product types get an empty stack, so GetCurrentFlexyImage and
          // GetCurrentOrderPage are only called here for single-photo products.
          if (State.CurrentProduct is Domain.Catalog.Entities.Products.SinglePhotoProduct)
          {
            __builder3.OpenComponent<MudBlazor.MudSwitch<bool>>(3);
            __builder3.AddComponentParameter(4, "Color", MudBlazor.Color.Primary);
            __builder3.AddComponentParameter(5, "Label", this.T["Correction.Uniform"]);
            // The switch is on only for Uniform; UniformToFill, or any other stretch value, shows
            // it as off.
            __builder3.AddComponentParameter(6, "Value", State.GetCurrentFlexyImage().Stretch == Domain.Catalog.Entities.Flexy.FlexyImageStretch.Uniform);
            // The command targets a one-element list holding only the current page id. Turning the
            // switch on sends ApplyUniform and turning it off sends ApplyUniformToFill, so
            // switching off always lands in fill mode, which makes the rotate button below appear.
            __builder3.AddComponentParameter(7, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, async (bool value) => await Op((Func<System.Threading.Tasks.Task>) (() => Facade.OrderCreator.ExecuteSinglePhotoProductPageCommand((ICollection<string>) new System.Collections.Generic.List<string>((IEnumerable<string>) new string[1]
            {
              State.GetCurrentOrderPage().Id
            }), value ? SinglePhotoProductPageCommandType.ApplyUniform : SinglePhotoProductPageCommandType.ApplyUniformToFill)))));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(8, "\r\n      ");
            __builder3.OpenComponent<MudBlazor.MudSwitch<bool>>(9);
            __builder3.AddComponentParameter(10, "Color", MudBlazor.Color.Primary);
            __builder3.AddComponentParameter(11, "Label", this.T["Correction.Flip"]);
            __builder3.AddComponentParameter(12, "Value", State.GetCurrentFlexyImage().Correction.Flop);
            // This switch writes Correction.Flop by handing ModifyFlexyImage a mutator for the
            // image, rather than by issuing a facade command.
            __builder3.AddComponentParameter(13, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, async (bool value) => await this.ModifyFlexyImage((Action<FlexyImage>) (x => x.Correction.Flop = value))));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(14, "\r\n      ");
            __builder3.OpenComponent<MudBlazor.MudSwitch<bool>>(15);
            __builder3.AddComponentParameter(16, "Color", MudBlazor.Color.Primary);
            __builder3.AddComponentParameter(17, "Label", this.T["Correction.Flop"]);
            __builder3.AddComponentParameter(18, "Value", State.GetCurrentFlexyImage().Correction.Flip);
            __builder3.AddComponentParameter(19, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, async (bool value) => await this.ModifyFlexyImage((Action<FlexyImage>) (x => x.Correction.Flip = value))));
            __builder3.CloseComponent();
            // The rotate button exists only in UniformToFill mode; under Uniform nothing is
            // rendered here.
            if (State.GetCurrentFlexyImage().Stretch == Domain.Catalog.Entities.Flexy.FlexyImageStretch.UniformToFill)
            {
              __builder3.OpenComponent<MudBlazor.MudStack>(20);
              __builder3.AddComponentParameter(21, "AlignItems", AlignItems.End);
              __builder3.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 =>
              {
                __builder4.OpenComponent<MudBlazor.MudButton>(23);
                __builder4.AddComponentParameter(24, "Variant", Variant.Text);
                __builder4.AddComponentParameter(25, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (__arg0 =>
                {
                  // This uses the same single-page command shape as the stretch switch, with
                  // RotateCrop. Op's task is returned to the EventCallback, which awaits it before
                  // the component rerenders.
                  return this.Op((Func<System.Threading.Tasks.Task>) (() => Facade.OrderCreator.ExecuteSinglePhotoProductPageCommand((ICollection<string>) new System.Collections.Generic.List<string>((IEnumerable<string>) new string[1]
                  {
                    State.GetCurrentOrderPage().Id
                  }), SinglePhotoProductPageCommandType.RotateCrop)));
                })));
                __builder4.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder5 => __builder5.AddContent(27, this.T["Action.Rotate"])));
                __builder4.CloseComponent();
              }));
              __builder3.CloseComponent();
            }
          }
        }));
        __builder.CloseComponent();
      }
    }
  }
}
