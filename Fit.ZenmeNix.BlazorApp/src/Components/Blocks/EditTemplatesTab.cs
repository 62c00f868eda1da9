/*
 * Lists the composition templates stored in the LiteDB database for the current composition's
 * product, sorted by name. Each template gets a row with an apply button and a delete icon button.
 * Applying hands the template id to the order-creator facade. Deleting first asks for confirmation
 * in a message box, then removes the document from the same collection. The list is queried again
 * on every render, so the rerender after a deletion shows the shorter list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain;
using LiteDB;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks
{
  public class EditTemplatesTab : OrderCreatorViewBase
  {
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      if (State != null)
      {
        __builder.OpenComponent<DockPart>(0);
        __builder.AddAttribute(1, "Top", (Microsoft.AspNetCore.Components.RenderFragment) (__builder2 =>
        {
          __builder2.OpenComponent<MudBlazor.MudStack>(2);
          __builder2.AddComponentParameter(3, "Justify", MudBlazor.Justify.Center);
          __builder2.AddComponentParameter(4, "AlignItems", MudBlazor.AlignItems.Stretch);
          __builder2.AddComponentParameter(5, "Spacing", 2);
          __builder2.AddComponentParameter(6, "Class", (object) "pa-1");
          __builder2.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder3 =>
          {
            // GetTemplates runs a database query each time this fragment renders; if the product
            // has no templates, the stack stays empty.
            foreach (OrderCompositionTemplate template in this.GetTemplates())
            {
              __builder3.OpenComponent<MudBlazor.MudStack>(8);
              __builder3.AddComponentParameter(9, "Row", (object) true);
              __builder3.AddComponentParameter(10, "Spacing", 2);
              __builder3.AddComponentParameter(11, "StretchItems", MudBlazor.StretchItems.Start);
              __builder3.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder4 =>
              {
                __builder4.OpenComponent<MudBlazor.MudButton>(13);
                __builder4.AddComponentParameter(14, "Variant", MudBlazor.Variant.Filled);
                // template is the foreach variable and is fresh on each iteration, so each button
                // applies its own template's id; the first argument is passed as null.
                __builder4.AddComponentParameter(15, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (__arg0 => this.Facade.OrderCreator.ApplyCompositionTemplate((string) null, template.Id))));
                __builder4.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment) (__builder5 => __builder5.AddContent(17, (object) template.Name)));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(18, "\r\n            ");
                __builder4.OpenComponent<MudBlazor.MudIconButton>(19);
                __builder4.AddComponentParameter(20, "Variant", MudBlazor.Variant.Filled);
                // Delete receives the id of this row's template and returns its task to the
                // EventCallback.
                __builder4.AddComponentParameter(21, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (__arg0 => this.Delete(template.Id))));
                __builder4.AddComponentParameter(22, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                __builder4.CloseComponent();
              }));
              __builder3.CloseComponent();
            }
          }));
          __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
      }
    }

    /// <summary>
    /// The product id filter is passed to LiteDB's Find as an expression. Ordering by Name then
    /// happens in memory after the results come back, using the default string comparer.
    /// </summary>
    private List<OrderCompositionTemplate> GetTemplates() => this.DatabaseContext.Database.GetCollection<OrderCompositionTemplate>().Find((System.Linq.Expressions.Expression<Func<OrderCompositionTemplate, bool>>) (x => x.ProductId == State.GetCurrentOrderComposition().Product.Id)).OrderBy<OrderCompositionTemplate, string>((Func<OrderCompositionTemplate, string>) (x => x.Name)).ToList<OrderCompositionTemplate>();

    private async Task Delete(string templateId)
    {
      // CloseButton adds a close control to the dialog in addition to the OK and Cancel buttons.
      Nullable<bool> result = await this.DialogService.ShowMessageBox(this.T["Confirmation"], this.T["Confirmation.Delete"], this.T["Ok"], cancelText: this.T["Cancel"], options: new DialogOptions()
      {
        CloseButton = true
      });
      // A null result counts as false, so only a true result from the OK button deletes;
      // cancelling or closing keeps the template.
      if (result.GetValueOrDefault())
        this.DatabaseContext.Database.GetCollection<OrderCompositionTemplate>().Delete((BsonValue) templateId);
      // A rerender is requested whether or not anything was deleted, which makes GetTemplates
      // query the collection again.
      this.InvokeAsync(new Action(this.StateHasChanged));
    }
  }
}
