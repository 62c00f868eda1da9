/*
 * Builds the options panel for the current order page. It contains a copies field limited to 1
 * through 999, plus one dropdown for each product edit option that has more than one value. The
 * copies field saves through the facade's SetPrintQuantity for the current page. A dropdown change
 * goes through ChangeSinglePhotoProductOption for every page id that State reports as a target.
 * Labels and value names are looked up in the translator, keyed by option key and value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks
{
  public class EditSinglePhotoOptionsTab : OrderCreatorViewBase
  {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      if (State != null)
      {
        __builder.OpenComponent<DockPart>(0);
        __builder.AddAttribute(1, "Top", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
        {
          __builder2.OpenComponent<MudBlazor.MudStack>(2);
          __builder2.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder3 =>
          {
            __builder3.OpenComponent<MudBlazor.MudNumericField<int>>(4);
            __builder3.AddComponentParameter(5, "Label", this.T["Copies"]);
            __builder3.AddComponentParameter(6, "Value", State.GetCurrentOrderPage().Quantity);
            __builder3.AddComponentParameter(7, "Min", 1);
            __builder3.AddComponentParameter(8, "Max", 999);
            // The handler is OnQuantityChanged, which reads the current page id at the moment the
            // value changes, not at render time.
            __builder3.AddComponentParameter(9, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, new System.Func<int, System.Threading.Tasks.Task>(this.OnQuantityChanged)));
            __builder3.AddComponentParameter(10, "Variant", MudBlazor.Variant.Outlined);
            __builder3.CloseComponent();
            // Combos are requested for the option keys listed in the product configuration's
            // EditOptions, with the first argument passed as null.
            using (List<Combo>.Enumerator enumerator = State.GetOrderPageCombos((string) null, (IEnumerable<string>) State.CurrentProduct.Configuration.EditOptions).GetEnumerator())
            {
              while (enumerator.MoveNext())
              {
                // combo is declared inside the loop, so each dropdown's ValueChanged lambda and
                // child content capture their own Combo rather than the last one enumerated.
                Combo combo = enumerator.Current;
                // An option with zero or one value gets no dropdown because there is nothing to
                // choose.
                if (combo.OptionValues.Count > 1)
                {
                  __builder3.OpenComponent<MudBlazor.MudSelect<string>>(11);
                  __builder3.AddComponentParameter(12, "Label", this.T[combo.OptionKey + ".Label"]);
                  __builder3.AddComponentParameter(13, "Variant", MudBlazor.Variant.Outlined);
                  __builder3.AddComponentParameter(14, "Value", combo.SelectedValue);
                  // The change is applied to all pages from GetTargetOrderPageIds, not only the
                  // current page, so one selection can update several pages.
                  __builder3.AddComponentParameter(15, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, async (string value) => await this.ChangeSinglePhotoProductOption(State.GetTargetOrderPageIds(), combo.OptionKey, value)));
                  __builder3.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 =>
                  {
                    using (List<ComboOptionValue>.Enumerator enumerator = combo.OptionValues.GetEnumerator())
                    {
                      while (enumerator.MoveNext())
                      {
                        // option is copied into a per-item local for the same capture reason as
                        // combo, so each item's text lambda reads its own value.
                        ComboOptionValue option = enumerator.Current;
                        __builder4.OpenComponent<MudBlazor.MudSelectItem<string>>(17);
                        __builder4.AddComponentParameter(18, "Value", option.Id);
                        // The item text is translated under a key that OptionValueName builds from
                        // the option key, the value id and its title.
                        __builder4.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder5 => __builder5.AddContent(20, this.T[TranslationKeys.OptionValueName(combo.OptionKey, option.Id, option.Title)])));
                        __builder4.CloseComponent();
                      }
                    }
                  }));
                  __builder3.CloseComponent();
                }
              }
            }
          }));
          __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
      }
    }

    /// <summary>
    /// Reads the current page id when the event fires and passes the new quantity directly to the
    /// facade, without wrapping the call in Op.
    /// </summary>
    private async Task OnQuantityChanged(int value) => await this.Facade.OrderCreator.SetPrintQuantity(State.GetCurrentOrderPage().Id, value);
  }
}
