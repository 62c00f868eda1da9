/*
 * Shows the current product's image filters in an EditApplicableObjects list. Filter preview
 * preparation is switched on when the component initializes and switched off when it is disposed.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fit.Base.Services;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using State = Fit.ZenmeNix.Application.UserInterface.State;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class EditImageFilters : OrderCreatorViewBase
{
  protected override async Task OnInitializedAsync()
  {
    await base.OnInitializedAsync();

    // The base initialization runs first, and preparation is switched on only after it completes.
    await this.Facade.OrderCreator.EnsureFilterPreviewsPreparation(true);
  }

  protected override async Task OnDisposeAsync()
  {
    try
    {
      // Disposal happens when the filters tab is left, because the tab host does not keep inactive
      // panels alive.
      await this.Facade.OrderCreator.EnsureFilterPreviewsPreparation(false);
    }
    finally
    {
      // Placed in finally so base disposal still runs if switching preparation off throws.
      await base.OnDisposeAsync();
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    if(this.State != null)
    {
      builder.OpenComponent<EditApplicableObjects>(0);
      // The items are fetched from the current product controller again on every render.
      builder.AddComponentParameter(1, "Items", this.State.GetCurrentProductController().GetImageFilters(this.Facade, this.State));
      builder.CloseComponent();
    }
  }
}
