/*
 * Builds a full-screen page layout in code rather than markup: an absolutely positioned div holds
 * a DockPart with an app bar on top, the page body in the center and a footer at the bottom. The
 * app bar holds a menu, the app-name title line, any caller-supplied BarContent and a trailing
 * control. That control is a close button or a printers monitor, chosen by IsContextual and
 * OnCloseContext. The menu items open flows, show message boxes or ask the host to quit. The body
 * is wrapped in a second DockPart, and a Title/Subtitle header is docked above ChildContent only
 * when Title has content.
 */
using System.Reflection;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using static Fit.ZenmeNix.Shared.HostMessages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;

public partial class FullViewLayout : ViewBase
{
  /// <summary>
  /// Placed after the spacer, so it sits at the right of the bar, just before the divider and the
  /// trailing control.
  /// </summary>
  [Parameter]
  public RenderFragment BarContent { get; set; }

  /// <summary>
  /// Shown whenever it has content, independently of BarTitle, so a subtitle alone reads as the app
  /// name, a separator and the subtitle.
  /// </summary>
  [Parameter]
  public string BarSubtitle { get; set; }

  /// <summary>
  /// Appended in bold after the fixed app name, separated by " · ", only when it has content.
  /// </summary>
  [Parameter]
  public string BarTitle { get; set; }

  /// <summary>
  /// True caps the body container at MaxWidth.Medium; false lets it span the full width.
  /// </summary>
  [Parameter]
  public bool Centered { get; set; }

  [Parameter]
  public RenderFragment ChildContent { get; set; }

  /// <summary>
  /// Switches the bar to the Tertiary color and, together with OnCloseContext, replaces the
  /// printers monitor with a close button.
  /// </summary>
  [Parameter]
  public bool IsContextual { get; set; }

  /// <summary>
  /// Run by the close button; it has no effect unless IsContextual is also true.
  /// </summary>
  [Parameter]
  public Action OnCloseContext { get; set; }

  /// <summary>
  /// Only ever rendered inside the Title header, so it stays hidden when Title is empty.
  /// </summary>
  [Parameter]
  public string Subtitle { get; set; }

  /// <summary>
  /// When empty, ChildContent is rendered directly with no header.
  /// </summary>
  [Parameter]
  public string Title { get; set; }

  private async Task AboutUs()
  {
    // Keeps only the text before the first '+', so an informational version such as "1.4.0+a1b2c3"
    // shows as "1.4.0"; if the attribute is absent, the null-conditional chain yields "unknown".
    var version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "unknown";

    // The dialog body is the fixed app name with the version in parentheses; title and button text
    // come from T.
    await DialogService.ShowMessageBox(T["AboutUs"], "DS820DX Photo Print V2 (" + version + ")", T["Ok"]);
  }

  private async Task CheckForUpdates()
  {
    // Wrapping the HTML in a MarkupString makes the dialog render it as raw markup rather than
    // escaped text, so the download links are clickable and open in a new tab.
    MarkupString content = new("""
    <div>
        <div><strong>Example Vendor One</strong></div>
        <div><a href='https://vendor-one.example/downloads' target='_blank'>https://vendor-one.example/downloads</a></div>
        <br />
        <div><strong>Example Vendor Two</strong></div>
        <div><a href='https://vendor-two.example/downloads' target='_blank'>https://vendor-two.example/downloads</a></div>
        <br />
        <div><strong>Example Vendor Three</strong></div>
        <div><a href='https://vendor-three.example/downloads' target='_blank'>https://vendor-three.example/downloads</a></div>
        <br />
        <div><strong>Example Vendor Four</strong></div>
        <div><a href='https://vendor-four.example/downloads' target='_blank'>https://vendor-four.example/downloads</a></div>
        <br />
        <div><strong>Example Vendor Five</strong></div>
        <div><a href='https://vendor-five.example/downloads' target='_blank'>https://vendor-five.example/downloads</a></div>
    </div>
""");

    await DialogService.ShowMessageBox(T["CheckForUpdates"], content, T["Ok"]);
  }

  private Color GetColor()
  {
    return IsContextual ? Color.Tertiary : Color.Primary;
  }

  private MaxWidth GetMaxWidth()
  {
    return Centered ? MaxWidth.Medium : MaxWidth.False;
  }

  private async Task QuitApplication()
  {
    // Uses the facade's message box rather than DialogService; the answer is nullable, and only an
    // explicit true continues.
    var response = await Facade.UserInterface.ShowMessageBox(new MessageBox
    {
      Title = T["Confirmation"],
      Message = T["Msg.QuitApplication"],
      YesText = T["Yes"],
      NoText = T["No"]
    });

    if (response == true)
    {
      // A dismissed or declined dialog never gets here, so the host receives the quit message only
      // after a Yes.
      await Facade.HostMessageManager.Send(JSRuntime, new QuitApplication());
    }
  }

  /// <summary>
  /// Each builder call carries a fixed sequence number that Blazor's diffing uses to match frames
  /// between renders. These numbers must stay constant and unique within one builder, which is why
  /// every nested fragment restarts its own numbering at 0.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "absolute pa-2");
    builder.AddAttribute(2, "style", "top: 0px; left: 0px; width: 100%; height: 100%");
    builder.OpenComponent<DockPart>(3);
    // Method groups are cast to RenderFragment, so each slot is rebuilt on every render from the
    // current parameter values.
    builder.AddAttribute(4, "Top", (RenderFragment)RenderAppBar);
    builder.AddAttribute(5, "Center", (RenderFragment)RenderMain);
    builder.AddAttribute(6, "Bottom", (RenderFragment)RenderFooter);
    builder.CloseComponent();
    builder.CloseElement();
  }

  private void RenderAppBar(RenderTreeBuilder builder)
  {
    // Not fixed, so the bar takes its place in the dock's top slot instead of overlaying the page;
    // overflow visible and z-index 1 keep anything that extends past the bar from being clipped or
    // hidden beneath the body.
    builder.OpenComponent<MudAppBar>(0);
    builder.AddComponentParameter(1, "Color", GetColor());
    builder.AddComponentParameter(2, "Fixed", false);
    builder.AddComponentParameter(3, "Elevation", 2);
    builder.AddComponentParameter(4, "Gutters", false);
    builder.AddComponentParameter(5, "Class", "px-2");
    builder.AddComponentParameter(6, "Style", "overflow: visible; z-index: 1; margin-bottom: 2px");
    builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderAppBarContent);
    builder.CloseComponent();
  }

  private void RenderAppBarContent(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudMenu>(0);
    builder.AddComponentParameter(1, "Icon", Icons.Material.Filled.Menu);
    builder.AddComponentParameter(2, "Color", Color.Inherit);
    builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderMenuItems);
    builder.CloseComponent();

    builder.OpenComponent<MudText>(4);
    builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderBarTitle);
    builder.CloseComponent();

    builder.OpenComponent<MudSpacer>(6);
    builder.CloseComponent();

    builder.AddContent(7, BarContent);

    builder.OpenComponent<MudDivider>(8);
    builder.AddComponentParameter(9, "Vertical", true);
    builder.AddComponentParameter(10, "Class", "mx-2");
    builder.CloseComponent();

    // A contextual view without a callback falls back to the printers monitor instead of showing a
    // button that does nothing.
    if (IsContextual && OnCloseContext != null)
    {
      builder.OpenComponent<MudIconButton>(11);
      builder.AddComponentParameter(12, "Icon", Icons.Material.Filled.Close);
      builder.AddComponentParameter(13, "Color", Color.Inherit);
      // Creating the callback with this as receiver makes the component re-render after
      // OnCloseContext runs.
      builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseContext));
      builder.CloseComponent();
    }
    else
    {
      builder.OpenComponent<PrintersMonitorPart>(15);
      builder.CloseComponent();
    }
  }

  private void RenderMenuItems(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudMenuItem>(0);
    builder.AddComponentParameter(1, "Label", T["Orders"]);
    // Each click opens a freshly created flow instance, passing null for both remaining arguments.
    builder.AddComponentParameter(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Facade.UserInterface.OpenFlow(new OrdersFlow(), null, null)));
    builder.CloseComponent();

    builder.OpenComponent<MudMenuItem>(3);
    builder.AddComponentParameter(4, "Label", T["Settings"]);
    builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Facade.UserInterface.OpenFlow(new SettingsFlow(), null, null)));
    builder.CloseComponent();

    builder.OpenComponent<MudDivider>(6);
    builder.CloseComponent();

    builder.OpenComponent<MudMenuItem>(7);
    builder.AddComponentParameter(8, "Label", T["CheckForUpdates"]);
    // Dialog-only items: CheckForUpdates and AboutUs show message boxes and change no state.
    builder.AddComponentParameter(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckForUpdates));
    builder.CloseComponent();

    builder.OpenComponent<MudMenuItem>(10);
    builder.AddComponentParameter(11, "Label", T["AboutUs"]);
    builder.AddComponentParameter(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AboutUs));
    builder.CloseComponent();

    builder.OpenComponent<MudDivider>(13);
    builder.CloseComponent();

    builder.OpenComponent<MudMenuItem>(14);
    builder.AddComponentParameter(15, "Label", T["Exit"]);
    // Exit goes through the confirmation in QuitApplication rather than quitting at once.
    builder.AddComponentParameter(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QuitApplication));
    builder.CloseComponent();
  }

  private void RenderBarTitle(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudText>(0);
    builder.AddComponentParameter(1, "Typo", Typo.h5);
    builder.AddComponentParameter(2, "Inline", true);
    // The app name is always rendered; title and subtitle segments follow only when they have
    // content, each preceded by its own separator.
    builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "DS820DX Photo Print V2")));
    builder.CloseComponent();

    if (StringUtils.HasContent(BarTitle))
    {
      builder.OpenComponent<MudText>(4);
      builder.AddComponentParameter(5, "Typo", Typo.h5);
      builder.AddComponentParameter(6, "Inline", true);
      builder.AddComponentParameter(7, "Class", "px-0");
      builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, " · ")));
      builder.CloseComponent();

      builder.OpenComponent<MudText>(9);
      builder.AddComponentParameter(10, "Typo", Typo.h5);
      builder.AddComponentParameter(11, "Inline", true);
      builder.AddComponentParameter(12, "Style", "font-weight: bolder");
      builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(0, BarTitle)));
      builder.CloseComponent();
    }

    if (StringUtils.HasContent(BarSubtitle))
    {
      builder.OpenComponent<MudText>(14);
      builder.AddComponentParameter(15, "Typo", Typo.h5);
      builder.AddComponentParameter(16, "Inline", true);
      builder.AddComponentParameter(17, "Class", "px-0");
      builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, " · ")));
      builder.CloseComponent();

      builder.OpenComponent<MudText>(19);
      builder.AddComponentParameter(20, "Typo", Typo.h5);
      builder.AddComponentParameter(21, "Inline", true);
      builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, BarSubtitle)));
      builder.CloseComponent();
    }
  }

  private void RenderMain(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudContainer>(0);
    // GetMaxWidth turns Centered into the container width; the inner DockPart only fills its
    // center slot with the page.
    builder.AddComponentParameter(1, "MaxWidth", GetMaxWidth());
    builder.AddComponentParameter(2, "Gutters", false);
    builder.AddAttribute(3, "ChildContent", (RenderFragment)(container =>
    {
      container.OpenComponent<DockPart>(0);
      container.AddAttribute(1, "Center", (RenderFragment)RenderPage);
      container.CloseComponent();
    }));
    builder.CloseComponent();
  }

  private void RenderPage(RenderTreeBuilder builder)
  {
    // With Title "Orders" the page gets a docked header above ChildContent; with an empty Title
    // the body is rendered bare in the else branch.
    if (StringUtils.HasContent(Title))
    {
      builder.OpenComponent<DockPart>(0);
      builder.AddAttribute(1, "Top", (RenderFragment)RenderPageHeader);
      builder.AddAttribute(2, "Center", (RenderFragment)(center => center.AddContent(0, ChildContent)));
      builder.CloseComponent();
    }
    else
    {
      // Sequence 3 differs from the DockPart branch's 0, so the diff treats switching between the
      // two branches as replacing one frame with another.
      builder.AddContent(3, ChildContent);
    }
  }

  private void RenderPageHeader(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudContainer>(0);
    builder.AddComponentParameter(1, "Class", "pa-3");
    builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
    {
      // The title is centered h4 text; ma-0 clears its margin so the container's pa-3 padding
      // alone sets the spacing.
      header.OpenComponent<MudText>(0);
      header.AddComponentParameter(1, "Typo", Typo.h4);
      header.AddComponentParameter(2, "Align", Align.Center);
      header.AddComponentParameter(3, "GutterBottom", true);
      header.AddComponentParameter(4, "Class", "ma-0");
      header.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, Title)));
      header.CloseComponent();

      if (StringUtils.HasContent(Subtitle))
      {
        header.OpenComponent<MudText>(6);
        header.AddComponentParameter(7, "Align", Align.Center);
        header.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, Subtitle)));
        header.CloseComponent();
      }
    }));
    builder.CloseComponent();
  }

  private void RenderFooter(RenderTreeBuilder builder)
  {
    // The bottom slot always holds the shared footer part, whatever the parameters.
    builder.OpenComponent<FooterAppBarPart>(0);
    builder.CloseComponent();
  }
}
