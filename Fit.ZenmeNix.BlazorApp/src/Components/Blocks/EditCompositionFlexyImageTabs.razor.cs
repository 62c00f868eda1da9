/*
 * Renders the image-editing tools as a tab strip inside an AutoSizePart, with one tab each for
 * cropping, straightening, automatic corrections, manual corrections and filters. When the active
 * tab changes, and once after the first render, it sends the active panel's Tag string to the
 * parent through ActivePanelTypeChanged. The MudTabs instance is captured during rendering so the
 * handler can read the active panel from it. Nothing is rendered inside the size container while
 * State is null.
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

public class EditCompositionFlexyImageTabs : OrderCreatorViewBase
{
  /// <summary>
  /// Set by the reference capture when the tabs are rendered. It stays null while State is null,
  /// and in that case the handler passes null to the parent.
  /// </summary>
  MudTabs tabs;

  /// <summary>
  /// Receives the Tag of the active panel, which is "Crop" or "Tilt" for the first two tabs. For
  /// the other three tabs it receives null because they set no Tag.
  /// </summary>
  [Parameter]
  public EventCallback<string> ActivePanelTypeChanged
  {
    get;
    set; 
  }

  /// <summary>
  /// The first notification waits until after the first render because the tabs reference is only
  /// captured during rendering, so before that it would report null. The index 0 passed here is not
  /// used by the handler.
  /// </summary>
  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if(firstRender == true)
    {
      await OnActivePanelIndexChanged(0);
    }
  }

  protected override async Task OnInitializedAsync()
  {
    await base.OnInitializedAsync();
  }

  /// <summary>
  /// Ignores its index argument and reads the active panel from the captured tabs, so the parent
  /// gets the panel's Tag rather than its position. It does nothing when no handler is bound.
  /// </summary>
  async Task OnActivePanelIndexChanged(int value)
  {
    if(this.ActivePanelTypeChanged.HasDelegate == true)
    {
      await this.ActivePanelTypeChanged.InvokeAsync(this.tabs?.ActivePanel?.Tag as string);
    }
  }

  /// <summary>
  /// Sequence numbers must stay fixed and unique within this method so Blazor's diffing can match
  /// frames between renders.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<AutoSizePart>(0);
    builder.AddAttribute(1, "ChildContent", (RenderFragment)(sizeContent =>
    {
      // Until State is available the whole tab set is left out, so no tab component is created and
      // tabs stays null.
      if(this.State != null)
      {
        sizeContent.OpenComponent<MudTabs>(2);
        sizeContent.AddComponentParameter(3, "Style", "height: 100%");
        sizeContent.AddComponentParameter(4, "Border", true);
        sizeContent.AddComponentParameter(5, "Outlined", true);
        sizeContent.AddComponentParameter(6, "HideSlider", true);
        sizeContent.AddComponentParameter(7, "ApplyEffectsToContainer", true);
        sizeContent.AddComponentParameter(8, "PanelClass", "pa-2");
        sizeContent.AddComponentParameter(9, "Position", Position.Start);
        // With panels not kept alive, only the active tab's component is in the render tree.
        // Switching tabs therefore disposes the previous tab component and initializes the new
        // one, and EditImageFilters turns its preview preparation on and off in those steps.
        sizeContent.AddComponentParameter(10, "KeepPanelsAlive", false);
        // Created with this as receiver so the component re-renders after the handler completes.
        sizeContent.AddComponentParameter(11, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, OnActivePanelIndexChanged));
        sizeContent.AddAttribute(12, "ChildContent", (RenderFragment)(tabsContent =>
        {
          tabsContent.OpenComponent<MudTabPanel>(13);
          tabsContent.AddComponentParameter(14, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 15h2V7c0-1.1-.9-2-2-2H9v2h8v8zM7 17V1H5v4H1v2h4v10c0 1.1.9 2 2 2h10v4h2v-4h4v-2H7z\"/>");
          tabsContent.AddComponentParameter(15, "Text", (string)this.T["Tab.Crop"]);
          tabsContent.AddComponentParameter(16, "Style", "justify-content: start");
          // This Tag is the value reported to the parent while this tab is active.
          tabsContent.AddComponentParameter(17, "Tag", (object)"Crop");
          tabsContent.AddAttribute(18, "ChildContent", (RenderFragment)(panel =>
          {
            panel.OpenComponent<EditCropTab>(19);
            panel.CloseComponent();
          }));
          tabsContent.CloseComponent();
          tabsContent.AddMarkupContent(20, "\r\n      ");

          tabsContent.OpenComponent<MudTabPanel>(21);
          tabsContent.AddComponentParameter(22, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11 4.07V2.05c-2.01.2-3.84 1-5.32 2.21L7.1 5.69c1.11-.86 2.44-1.44 3.9-1.62zm7.32.19C16.84 3.05 15.01 2.25 13 2.050v2.02c1.46.18 2.79.76 3.9 1.62l1.42-1.43zM19.93 11h2.02c-.2-2.01-1-3.840-2.21-5.32L18.31 7.1c.86 1.11 1.44 2.44 1.62 3.9zM5.69 7.1L4.26 5.68C3.05 7.16 2.25 8.99 2.05 11h2.02c.18-1.46.76-2.79 1.62-3.9zM4.07 13H2.05c.2 2.01 1 3.84 2.21 5.32l1.43-1.43c-.86-1.1-1.44-2.43-1.62-3.89zM15 12c0-1.66-1.34-3-3-3s-3 1.34-3 3 1.34 3 3 3 3-1.34 3-3zm3.31 4.9l1.43 1.43c1.21-1.48 2.01-3.32 2.21-5.32h-2.02c-.18 1.45-.76 2.78-1.62 3.89zM13 19.93v2.02c2.01-.2 3.84-1 5.32-2.21l-1.43-1.43c-1.1.86-2.43 1.44-3.89 1.62zm-7.32-.19C7.16 20.95 9 21.75 11 21.95v-2.02c-1.46-.18-2.79-.76-3.9-1.62l-1.42 1.43z\"/>".Replace("2.050v", "2.05v").Replace("3.840-", "3.84-"));
          tabsContent.AddComponentParameter(23, "Text", (string)this.T["Tab.Straighten"]);
          tabsContent.AddComponentParameter(24, "Style", "justify-content: start");
          // The straighten tab reports "Tilt", which differs from its caption key.
          tabsContent.AddComponentParameter(25, "Tag", (object)"Tilt");
          tabsContent.AddAttribute(26, "ChildContent", (RenderFragment)(panel =>
          {
            panel.OpenComponent<EditTiltTab>(27);
            panel.CloseComponent();
          }));
          tabsContent.CloseComponent();
          tabsContent.AddMarkupContent(28, "\r\n      ");

          tabsContent.OpenComponent<MudTabPanel>(29);
          tabsContent.AddComponentParameter(30, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 9l1.25-2.75L23 5l-2.75-1.25L19 1l-1.25 2.75L15 5l2.75 1.25L19 9zm-7.5.5L9 4 6.5 9.5 1 12l5.5 2.5L9 20l2.5-5.5L17 12l-5.5-2.5zM19 15l-1.25 2.75L15 19l2.75 1.25L19 23l1.25-2.75L23 19l-2.75-1.25L19 15z\"/>");
          tabsContent.AddComponentParameter(31, "Text", (string)this.T["Tab.AutoCorrections"]);
          tabsContent.AddComponentParameter(32, "Style", "justify-content: start");
          // No Tag is set here, so the parent receives null while this tab is active.
          tabsContent.AddAttribute(33, "ChildContent", (RenderFragment)(panel =>
          {
            panel.OpenComponent<EditEnhancementsTab>(34);
            panel.CloseComponent();
          }));
          tabsContent.CloseComponent();
          tabsContent.AddMarkupContent(35, "\r\n      ");

          tabsContent.OpenComponent<MudTabPanel>(36);
          tabsContent.AddComponentParameter(37, "Icon", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M12,4.81L12,19c-3.31,0-6-2.63-6-5.87c0-1.56,0.62-3.03,1.75-4.14L12,4.81 M6.35,7.56L6.35,7.56C4.9,8.99,4,10.96,4,13.13 C4,17.48,7.58,21,12,21c4.42,0,8-3.52,8-7.87c0-2.17-0.9-4.14-2.35-5.57l0,0L12,2L6.35,7.56z\"/></g>");
          tabsContent.AddComponentParameter(38, "Text", (string)this.T["Tab.ManualCorrections"]);
          tabsContent.AddComponentParameter(39, "Style", "justify-content: start");
          // No Tag is set here either, so the parent receives null for this tab.
          tabsContent.AddAttribute(40, "ChildContent", (RenderFragment)(panel =>
          {
            panel.OpenComponent<EditCorrectionsTab>(41);
            panel.CloseComponent();
          }));
          tabsContent.CloseComponent();
          tabsContent.AddMarkupContent(42, "\r\n      ");

          tabsContent.OpenComponent<MudTabPanel>(43);
          tabsContent.AddComponentParameter(44, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2v6H6V6H4v4h10v5h2v8h-6v-8h2v-3H2V4h4V2\"/>");
          tabsContent.AddComponentParameter(45, "Text", (string)this.T["Tab.Filters"]);
          tabsContent.AddComponentParameter(46, "Style", "justify-content: start");
          // Without a Tag, selecting the filters tab also reports null.
          tabsContent.AddAttribute(47, "ChildContent", (RenderFragment)(panel =>
          {
            panel.OpenComponent<EditImageFilters>(48);
            panel.CloseComponent();
          }));
          tabsContent.CloseComponent();
        }));
        // Keeps tabs pointing at the rendered MudTabs instance that OnActivePanelIndexChanged
        // reads from.
        sizeContent.AddComponentReferenceCapture(49, reference => this.tabs = (MudTabs)reference);
        sizeContent.CloseComponent();
      }
    }));
    builder.CloseComponent();
  }
}
