/*
 * Root page that runs the application flow and shows its stack of layers. Setup reconfigures the
 * facade, opens ApplicationFlow and starts a one-second timer that shows each new one-time message
 * once in a message box. Rendering maps each layer's step component to a view class by name and
 * hosts it in a DynamicComponent, keeping lower layers in the tree but hidden. If rendering fails,
 * an error boundary replaces the layers with the exception text. A style element declares every
 * font in State.AllFonts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using NLog;
using SkiaSharp;

namespace Fit.ZenmeNix.BlazorApp.Components.Pages
{
  [Route("/")]
  public class Home : ViewBase
  {
    public State State { get; set; }

    /// <summary>
    /// Last one-time message the timer saw. The comparison ignores case, so the same message is not
    /// shown again on the next tick.
    /// </summary>
    private string lastOneTimeMessage = string.Empty;

    protected override async Task OnSetupAsync()
    {
      await base.OnSetupAsync();
      // Settings are applied before the flow opens, so the flow starts with the reconfigured
      // facade.
      await this.Facade.ReconfigureBySettings();
      await this.Facade.UserInterface.OpenFlow(new ApplicationFlow(), null, null);
      // First fires one second after setup and then every second, under a freshly generated timer
      // id.
      this.StartTimer(Guid.NewGuid().ToString(), TimeSpan.FromSeconds(1.0), TimeSpan.FromSeconds(1.0), async () =>
      {
        State state = this.State;
        if (StringUtils.HasContent(state.OneTimeMessage) && !StringUtils.SafeEquals(state.OneTimeMessage, this.lastOneTimeMessage, StringComparison.OrdinalIgnoreCase))
          await this.DialogService.ShowMessageBox(this.T[(TranslationRequest) "Warning"], this.T[(TranslationRequest) state.OneTimeMessage], this.T[(TranslationRequest) "Ok"], null, null, null);
        // Stored on every tick, including empty ones, so a message that is cleared and later set
        // again is shown again. For example, "X", then "", then "X" shows the box twice, while "X"
        // on three ticks in a row shows it once.
        this.lastOneTimeMessage = state.OneTimeMessage;
      });
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      if (this.State == null)
        return;

      __builder.OpenComponent<ErrorBoundary>(0);
      __builder.AddAttribute(1, "ChildContent", (RenderFragment) (__builder2 =>
      {
        // Copied to a list so the index lookup and Last work on one fixed snapshot for this
        // render.
        List<Layer> layers = this.State.Layers.ToList();
        __builder2.OpenElement(2, "div");
        __builder2.AddAttribute(3, "class", "c-fill");
        __builder2.AddAttribute(4, "style", "overflow-y: auto");
        foreach (Layer layer in layers)
        {
          Layer last = layers.Last();
          // By default only the top layer is visible. The others stay rendered but hidden with
          // display: none, so their components remain in the tree instead of being rebuilt.
          bool visible = layer == last;
          int i = layers.FindIndex(x => x == layer);
          // An overlay on top keeps the layer just below it visible. With three layers and an
          // overlay step on top, layers 1 and 2 show and layer 0 is hidden.
          if (i == layers.Count - 2 && last.Step.IsOverlay())
            visible = true;
          string visibleStyle = visible ? string.Empty : "display: none";
          __builder2.OpenElement(5, "div");
          __builder2.AddAttribute(6, "class", "c-fill");
          __builder2.AddAttribute(7, "style", "overflow-y: auto; " + visibleStyle);
          StepComponent component = layer.Component;
          string viewName = component.ViewName;
          // Maps the view name to a class name: "ProductStep" becomes "ProductView", "ProductView"
          // stays as it is, and "Product" becomes "ProductView".
          if (viewName.EndsWith("Step"))
            viewName = viewName.Substring(0, viewName.Length - "Step".Length);
          if (!viewName.EndsWith("View"))
            viewName += "View";
          // Without an assembly name, Type.GetType searches only the executing assembly and the
          // core library, so each view class must sit in this namespace within this app.
          Type viewType = Type.GetType($"Fit.ZenmeNix.BlazorApp.Components.Views.{viewName}");
          __builder2.OpenComponent<DynamicComponent>(8);
          __builder2.AddComponentParameter(9, "Type", viewType);
          __builder2.AddComponentParameter(10, "Parameters", component.GetViewArgs());
          // Keying by the component id lets Blazor match each view to its layer when layers are
          // added or removed, instead of reusing component instances by position.
          __builder2.SetKey(component.Id);
          __builder2.CloseComponent();
          __builder2.CloseElement();
        }
        __builder2.CloseElement();
      }));
      __builder.AddAttribute(11, "ErrorContent", (RenderFragment<Exception>) (exception => __builder2 =>
      {
        // The exception is logged each time the error content renders, before its full text is
        // shown.
        Logger logger = LogManager.GetCurrentClassLogger();
        logger.Error(exception);
        __builder2.OpenComponent<MudContainer>(12);
        __builder2.AddComponentParameter(13, "MaxWidth", MaxWidth.Large);
        __builder2.AddComponentParameter(14, "Gutters", false);
        __builder2.AddAttribute(15, "ChildContent", (RenderFragment) (__builder3 =>
        {
          __builder3.OpenComponent<DockPart>(16);
          __builder3.AddAttribute(17, "Top", (RenderFragment) (__builder4 =>
          {
            __builder4.OpenComponent<MudContainer>(18);
            __builder4.AddComponentParameter(19, "Class", "pa-3");
            __builder4.AddAttribute(20, "ChildContent", (RenderFragment) (__builder5 =>
            {
              __builder5.OpenComponent<MudText>(21);
              __builder5.AddComponentParameter(22, "Typo", Typo.h4);
              __builder5.AddComponentParameter(23, "Color", Color.Error);
              __builder5.AddComponentParameter(24, "Align", Align.Center);
              __builder5.AddComponentParameter(25, "GutterBottom", true);
              __builder5.AddComponentParameter(26, "Class", "ma-0");
              __builder5.AddAttribute(27, "ChildContent", (RenderFragment) (__builder6 => __builder6.AddContent(28, "An error occurred")));
              __builder5.CloseComponent();
            }));
            __builder4.CloseComponent();
          }));
          __builder3.AddAttribute(29, "Center", (RenderFragment) (__builder4 =>
          {
            __builder4.OpenComponent<MudText>(30);
            __builder4.AddComponentParameter(31, "Typo", Typo.body1);
            __builder4.AddAttribute(32, "ChildContent", (RenderFragment) (__builder5 => __builder5.AddContent(33, exception.ToString())));
            __builder4.CloseComponent();
          }));
          __builder3.CloseComponent();
        }));
        __builder2.CloseComponent();
      }));
      __builder.CloseComponent();

      // Emitted after and outside the error boundary, so the fonts stay declared even while the
      // error content is shown.
      __builder.OpenElement(35, "style");
      foreach (CustomFont font in this.State.AllFonts)
      {
        // The font URL is escaped as a single path segment and fetched through /api/files/.
        string escapedUrl = Uri.EscapeDataString(font.Url);
        string proxyUrl = "/api/files/" + escapedUrl;
        // Italic and oblique map to their CSS keywords, and every other slant becomes normal.
        string fontStyle = font.Style.Slant == SKFontStyleSlant.Italic ? "italic" : font.Style.Slant == SKFontStyleSlant.Oblique ? "oblique" : "normal";
        __builder.AddContent(36, $"@font-face {{ font-family: {font.FamilyName}; src: url(\"{proxyUrl}\"); font-weight: {font.Style.Weight}; font-style: {fontStyle};}}\r\n");
      }
      __builder.CloseElement();
    }
  }
}
