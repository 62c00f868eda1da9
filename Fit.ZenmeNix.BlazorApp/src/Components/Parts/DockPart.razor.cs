/*
 * Lays out up to five optional fragments as a dock: Top and Bottom rows around a middle row that
 * holds Left, Center and Right columns. Both levels are CSS grids whose track lists depend on
 * which fragments are set. The middle track is always auto, so it takes the remaining space. Each
 * fragment is wrapped in its own scrolling cell.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public class DockPart : ComponentBase
{
  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "style", "display: grid; grid-template-rows: " + this.GetTemplateRows() + "; width: 100%; height: 100%; gap: " + this.GetGap() + "; overflow-y: auto");
    if (this.Top != null)
      __builder.AddContent(2, this.Cell(this.Top));
    __builder.OpenElement(3, "div");
    __builder.AddAttribute(4, "style", "display: grid; grid-template-columns: " + this.GetTemplateColumns() + "; width:100%; height: 100%; gap: " + this.GetGap() + "; overflow-y: auto");
    if (this.Left != null)
      __builder.AddContent(5, this.Cell(this.Left));
    if (this.Center != null)
      __builder.AddContent(6, this.Cell(this.Center));
    else
      __builder.AddMarkupContent(7, "<div></div>");
    if (this.Right != null)
      __builder.AddContent(8, this.Cell(this.Right));
    __builder.CloseElement();
    if (this.Bottom != null)
      __builder.AddContent(9, this.Cell(this.Bottom));
    __builder.CloseElement();
  }

  /// <summary>
  /// Wraps the content in a filled div with its own vertical scrolling, so long content in one
  /// region scrolls inside its cell.
  /// </summary>
  private RenderFragment Cell(RenderFragment content)
  {
    return __builder2 =>
    {
      __builder2.OpenElement(10, "div");
      __builder2.AddAttribute(11, "class", "c-fill");
      __builder2.AddAttribute(12, "style", "overflow-y: auto");
      __builder2.AddContent(13, content);
      __builder2.CloseElement();
    };
  }

  [Parameter]
  public RenderFragment Top { get; set; }

  [Parameter]
  public RenderFragment Bottom { get; set; }

  [Parameter]
  public RenderFragment Left { get; set; }

  [Parameter]
  public RenderFragment Right { get; set; }

  [Parameter]
  public RenderFragment Center { get; set; }

  [Parameter]
  public string LeftWidth { get; set; } = "max-content";

  [Parameter]
  public string RightWidth { get; set; } = "max-content";

  [Parameter]
  public string TopHeight { get; set; } = "max-content";

  [Parameter]
  public string BottomHeight { get; set; } = "max-content";

  [Parameter]
  public string Gap { get; set; } = "8px";

  /// <summary>
  /// Only regions that are set get a track. With Top and Bottom set and the default heights this
  /// yields "max-content auto max-content"; with neither set it is just "auto".
  /// </summary>
  private string GetTemplateRows()
  {
    List<string> list = new List<string>();
    if (this.Top != null)
      list.Add(this.TopHeight);
    list.Add("auto");
    if (this.Bottom != null)
      list.Add(this.BottomHeight);
    return string.Join(" ", list);
  }

  private string GetTemplateColumns()
  {
    List<string> list = new List<string>();
    if (this.Left != null)
      list.Add(this.LeftWidth);
    list.Add("auto");
    if (this.Right != null)
      list.Add(this.RightWidth);
    return string.Join(" ", list);
  }

  /// <summary>
  /// Drops the gap when at most one region is set. Only the parameters are counted, not the
  /// placeholder, so with Left and Center set the gap stays at Gap, which is 8px by default.
  /// </summary>
  private string GetGap()
  {
    return new object[]
    {
      this.Top,
      this.Bottom,
      this.Left,
      this.Right,
      this.Center
    }.Count(x => x != null) <= 1 ? "0px" : this.Gap;
  }
}
