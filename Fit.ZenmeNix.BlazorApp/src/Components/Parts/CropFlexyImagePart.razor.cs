/*
 * Renders an interactive crop editor for a FlexyImage as an SVG, with a movable and resizable crop
 * rectangle over a dimmed image. After the first render, Init measures the container and builds
 * the SVG; later parameter changes trigger a rebuild on the next render. During a drag, the
 * rectangle is changed only in the DOM through JS interop calls, and rendering and parameter
 * updates are held back. When the drag ends, the rectangle is read back from the DOM and written
 * to the image through ModifyFlexyImage.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Svg;
using System.Text.RegularExpressions;
using Position = Fit.Base.Utils.Position;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public class CropFlexyImagePart : OrderCreatorViewBase, IHandleEvent
{

  [Parameter]
  public FlexyImage? FlexyImage { get; set; }

  /// <summary>
  /// Implementing IHandleEvent this way makes DOM events run their callback without ComponentBase's
  /// automatic StateHasChanged, so a mouse move does not re-render. Renders happen only on
  /// parameter changes or the explicit StateHasChanged below.
  /// </summary>
  Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg)
  {
    return callback.InvokeAsync(arg);
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {

    await base.OnAfterRenderAsync(firstRender);

    // On the first render the empty container div now exists, so Init can measure it. updatingPage
    // is set by OnParametersSet when parameters change after that.
    if (firstRender || updatingPage)
    {

      await Init();
      afterFirstRender = true;
      updatingPage = false;
      // The SVG is shown only once Init has produced an element.
      canRenderPage = svgImage != null;

      // The flags changed after rendering, so a new render is requested. In that render
      // firstRender and updatingPage are both false, so it does not loop.
      await InvokeAsync(StateHasChanged);

    }

  }

  protected override void OnParametersSet()
  {

    // While dragging, the JS-moved rectangle must not be replaced by a re-render built from the
    // stale cropRect.
    if (trackDrag)
      return;

    // DragEnd sets ignoreUpdate before it modifies the image. The parameter change caused by that
    // edit therefore does not rebuild the SVG, and the flag is cleared once consumed.
    if (afterFirstRender && !ignoreUpdate)
    {

      updatingPage = true;
      // Hides the editor until Init rebuilds the SVG in the next OnAfterRenderAsync.
      canRenderPage = false;

    }

    ignoreUpdate = false;

    base.OnParametersSet();

  }

  protected override bool ShouldRender()
  {
    // During a drag the DOM is ahead of cropRect, so a render would snap the rectangle back.
    return base.ShouldRender() && !trackDrag;
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {

    builder.OpenComponent<MudStack>(0);
    builder.AddComponentParameter(1, "Row", true);
    builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Stretch);
    builder.AddComponentParameter(3, "Justify", (Justify?)Justify.Center);
    builder.AddComponentParameter(4, "StretchItems", (StretchItems?)StretchItems.All);
    builder.AddComponentParameter(5, "Spacing", 0);
    builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildEditor);
    builder.CloseComponent();

  }

  private void BuildEditor(RenderTreeBuilder builder)
  {

    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "id", "crop-editor-container");
    builder.AddAttribute(2, "class", "outer-container d-flex align-center justify-center");
    // Up, move and leave are handled on the whole container, so a drag continues after the cursor
    // leaves the small handle it started on.
    builder.AddAttribute(3, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, DragEnd));
    builder.AddAttribute(4, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, MouseMove));
    builder.AddAttribute(5, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, MouseLeave));

    // False on the first render, so only the empty div is emitted for Init to measure.
    if (canRenderPage)
    {

      builder.OpenRegion(6);
      BuildCropSvg(builder);
      builder.CloseRegion();

    }

    builder.CloseElement();

  }

  private void BuildCropSvg(RenderTreeBuilder builder)
  {

    double width = 0;
    double height = 0;

    // Any other element type leaves width and height at 0.
    if (svgImage is SvgImage image)
    {

      width = image.Width.Value;
      height = image.Height.Value;

    }
    else if (svgImage is SvgFragment fragment)
    {

      width = fragment.Width.Value;
      height = fragment.Height.Value;

    }

    builder.OpenElement(0, "svg");
    builder.AddAttribute(1, "id", "crop-svg-container");
    builder.AddAttribute(2, "size-multiplier", SupportFunctions.CssNumberString(sizeMultiplier));
    // The displayed size is the SVG size divided by sizeMultiplier, while the viewBox keeps full
    // SVG units. One screen pixel therefore equals sizeMultiplier units. For example, width 2000
    // with multiplier 2.5 displays at 800 px.
    builder.AddAttribute(3, "width", SupportFunctions.CssNumberString(width / sizeMultiplier));
    builder.AddAttribute(4, "height", SupportFunctions.CssNumberString(height / sizeMultiplier));
    builder.AddAttribute(5, "viewBox", "0 0 " + SupportFunctions.CssNumberString(width) + " " + SupportFunctions.CssNumberString(height));
    builder.AddAttribute(6, "style", "border: dashed #888888;");
    builder.AddAttribute(7, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnMouseWheel));
    // The serialized SVG is inserted as raw markup. The regex rewrites any prefixed href
    // attribute, such as xlink:href, to a plain href.
    builder.AddContent(8, (MarkupString)Regex.Replace(svgImage!.GetXML(), "\\w+?:href", "href"));

    // Only set by UpdateCropRect, meaning Scale >= 1 and an SvgImage.
    if (cropRect != null)
    {

      builder.OpenRegion(9);
      BuildCropRectangle(builder, cropRect);
      builder.CloseRegion();

    }

    builder.CloseElement();

  }

  private void BuildCropRectangle(RenderTreeBuilder builder, BoundingRect rect)
  {

    // Multiplying by sizeMultiplier keeps handles 25 screen pixels regardless of viewBox scaling.
    // Handle areas are one sixth of the rectangle: a 600x300 rectangle gives corner areas 100 long
    // along the top and 50 along the sides.
    var buttonSize = 25 * sizeMultiplier;
    var areaWidth = rect.Width / 6;
    var areaHeight = rect.Height / 6;
    var areaThickness = 25 * sizeMultiplier;
    var buttonFill = "#ffffff";

    // The mask is white everywhere and black inside the crop rectangle, so the dark overlay added
    // last covers only the area outside the crop.
    builder.OpenElement(0, "mask");
    builder.AddAttribute(1, "id", "crop-mask");
    builder.AddMarkupContent(2, "<rect x=\"0\" y=\"0\" width=\"100%\" height=\"100%\" fill=\"white\"></rect>");
    builder.OpenElement(3, "rect");
    builder.AddAttribute(4, "id", "crop-mask-rectangle");
    builder.AddAttribute(5, "fill", "black");
    builder.AddAttribute(6, "x", SupportFunctions.CssNumberString(rect.X));
    builder.AddAttribute(7, "y", SupportFunctions.CssNumberString(rect.Y));
    builder.AddAttribute(8, "width", SupportFunctions.CssNumberString(rect.Width));
    builder.AddAttribute(9, "height", SupportFunctions.CssNumberString(rect.Height));
    builder.CloseElement();
    builder.CloseElement();

    // The nested svg is placed at the rectangle's position, so its children use coordinates
    // relative to the crop rectangle. The JS functions target its id "crop-rectangle".
    builder.OpenElement(10, "svg");
    builder.AddAttribute(11, "id", "crop-rectangle");
    builder.AddAttribute(12, "x", SupportFunctions.CssNumberString(rect.X));
    builder.AddAttribute(13, "y", SupportFunctions.CssNumberString(rect.Y));
    builder.AddAttribute(14, "width", SupportFunctions.CssNumberString(rect.Width));
    builder.AddAttribute(15, "height", SupportFunctions.CssNumberString(rect.Height));

    builder.OpenElement(16, "rect");
    builder.AddAttribute(17, "stroke", buttonFill);
    builder.AddAttribute(18, "fill", "transparent");
    builder.AddAttribute(19, "style", "cursor:move");
    builder.AddAttribute(20, "stroke-width", SupportFunctions.CssNumberString(3 * sizeMultiplier));
    builder.AddAttribute(21, "x", "0");
    builder.AddAttribute(22, "y", "0");
    builder.AddAttribute(23, "width", "100%");
    builder.AddAttribute(24, "height", "100%");
    // The move area fills the whole rectangle. preventDefault stops text or image selection, and
    // stopPropagation keeps the container from seeing the press.
    builder.AddAttribute(25, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => MouseDown(e, "move")));
    builder.AddEventPreventDefaultAttribute(26, "onmousedown", true);
    builder.AddEventStopPropagationAttribute(27, "onmousedown", true);
    builder.CloseElement();

    var midX = SupportFunctions.CssNumberString(rect.Width / 2 - buttonSize / 2);
    var midY = SupportFunctions.CssNumberString(rect.Height / 2 - buttonSize / 2);
    var rightButtonX = SupportFunctions.CssNumberString(rect.Width - buttonSize);
    var bottomButtonY = SupportFunctions.CssNumberString(rect.Height - buttonSize);

    // Each corner gets two thin strips forming an L. Each edge gets one strip four sixths long,
    // centred. The strips are emitted after the move rect, so they paint on top and take the
    // press. Buttons ignore pointer events, so the strips beneath them receive clicks.
    BuildHandleButton(builder, 28, "action-button top left", "0", "0", buttonSize, buttonFill);
    BuildHandleArea(builder, 29, "action-area top left", "nwse-resize", "0", "0", areaWidth, areaThickness, "top-left");
    BuildHandleArea(builder, 30, "action-area top left", "nwse-resize", "0", "0", areaThickness, areaHeight, "top-left");

    BuildHandleButton(builder, 31, "action-button top mid-horizontal", midX, "0", buttonSize, buttonFill);
    BuildHandleArea(builder, 32, "action-area top mid-horizontal", "ns-resize", SupportFunctions.CssNumberString(rect.Width / 2 - areaWidth * 2), "0", areaWidth * 4, areaThickness, "top");

    BuildHandleButton(builder, 33, "action-button top right", rightButtonX, "0", buttonSize, buttonFill);
    BuildHandleArea(builder, 34, "action-area top right", "nesw-resize", SupportFunctions.CssNumberString(rect.Width - areaWidth), "0", areaWidth, areaThickness, "top-right");
    BuildHandleArea(builder, 35, "action-area top right", "nesw-resize", SupportFunctions.CssNumberString(rect.Width - areaThickness), "0", areaThickness, areaHeight, "top-right");

    BuildHandleButton(builder, 36, "action-button left mid-vertical", "0", midY, buttonSize, buttonFill);
    BuildHandleArea(builder, 37, "action-area left mid-vertical", "ew-resize", "0", SupportFunctions.CssNumberString(rect.Height / 2 - areaHeight * 2), areaThickness, areaHeight * 4, "left");

    BuildHandleButton(builder, 38, "action-button right mid-vertical", rightButtonX, midY, buttonSize, buttonFill);
    BuildHandleArea(builder, 39, "action-area right mid-vertical", "ew-resize", SupportFunctions.CssNumberString(rect.Width - areaThickness), SupportFunctions.CssNumberString(rect.Height / 2 - areaHeight * 2), areaThickness, areaHeight * 4, "right");

    BuildHandleButton(builder, 40, "action-button bottom left", "0", bottomButtonY, buttonSize, buttonFill);
    BuildHandleArea(builder, 41, "action-area bottom left", "nesw-resize", "0", SupportFunctions.CssNumberString(rect.Height - areaHeight), areaThickness, areaHeight, "bottom-left");
    BuildHandleArea(builder, 42, "action-area bottom left", "nesw-resize", "0", SupportFunctions.CssNumberString(rect.Height - areaThickness), areaWidth, areaThickness, "bottom-left");

    BuildHandleButton(builder, 43, "action-button bottom mid-horizontal", midX, bottomButtonY, buttonSize, buttonFill);
    BuildHandleArea(builder, 44, "action-area bottom mid-horizontal", "ns-resize", SupportFunctions.CssNumberString(rect.Width / 2 - areaWidth * 2), SupportFunctions.CssNumberString(rect.Height - areaThickness), areaWidth * 4, areaThickness, "bottom");

    BuildHandleButton(builder, 45, "action-button bottom right", rightButtonX, bottomButtonY, buttonSize, buttonFill);
    BuildHandleArea(builder, 46, "action-area bottom right", "nwse-resize", SupportFunctions.CssNumberString(rect.Width - areaWidth), SupportFunctions.CssNumberString(rect.Height - areaThickness), areaWidth, areaThickness, "bottom-right");
    BuildHandleArea(builder, 47, "action-area bottom right", "nwse-resize", SupportFunctions.CssNumberString(rect.Width - areaThickness), SupportFunctions.CssNumberString(rect.Height - areaHeight), areaThickness, areaHeight, "bottom-right");

    builder.CloseElement();

    // pointer-events:none keeps the dimming overlay from blocking presses on the handles.
    builder.AddMarkupContent(48, "<rect x=\"0\" y=\"0\" width=\"100%\" height=\"100%\" fill=\"rgba(0, 0, 0, 0.6)\" mask=\"url(#crop-mask)\" style=\"pointer-events:none\"></rect>");

  }

  /// <summary>
  /// The region makes the inner sequence numbers start at 0 for each call, so one sequence number
  /// from the caller identifies each handle.
  /// </summary>
  private static void BuildHandleButton(RenderTreeBuilder builder, int sequence, string cssClass, string x, string y, double size, string color)
  {

    builder.OpenRegion(sequence);
    builder.OpenElement(0, "rect");
    builder.AddAttribute(1, "class", cssClass);
    builder.AddAttribute(2, "x", x);
    builder.AddAttribute(3, "y", y);
    builder.AddAttribute(4, "width", SupportFunctions.CssNumberString(size));
    builder.AddAttribute(5, "height", SupportFunctions.CssNumberString(size));
    builder.AddAttribute(6, "fill", color);
    builder.AddAttribute(7, "stroke", color);
    builder.AddAttribute(8, "stroke-width", "1");
    builder.AddAttribute(9, "pointer-events", "none");
    builder.CloseElement();
    builder.CloseRegion();

  }

  private void BuildHandleArea(RenderTreeBuilder builder, int sequence, string cssClass, string cursor, string x, string y, double width, double height, string position)
  {

    builder.OpenRegion(sequence);
    builder.OpenElement(0, "rect");
    builder.AddAttribute(1, "class", cssClass);
    builder.AddAttribute(2, "style", "cursor:" + cursor);
    builder.AddAttribute(3, "x", x);
    builder.AddAttribute(4, "y", y);
    builder.AddAttribute(5, "width", SupportFunctions.CssNumberString(width));
    builder.AddAttribute(6, "height", SupportFunctions.CssNumberString(height));
    builder.AddAttribute(7, "fill", "transparent");
    builder.AddAttribute(8, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => MouseDown(e, "resize", position)));
    builder.AddEventPreventDefaultAttribute(9, "onmousedown", true);
    builder.AddEventStopPropagationAttribute(10, "onmousedown", true);
    builder.CloseElement();
    builder.CloseRegion();

  }

  /// <summary>
  /// Clearing trackDrag first makes further MouseMove calls return at once. The loop then polls
  /// every 10 ms until an in-flight OnMove has finished its JS call, so the rectangle is read back
  /// only after its last change.
  /// </summary>
  private async Task DragEnd()
  {

    if (!trackDrag)
      return;

    trackDrag = false;

    while (mouseMoving)
      await Task.Delay(10);

    move = false;
    resize = false;

    cursorPosition = null;
    resizePosition = null;

    // Must be set before ModifyFlexyImage, so the resulting parameter update is skipped in
    // OnParametersSet.
    ignoreUpdate = true;
    cropRect = await JSRuntime.InvokeAsync<Fit.Base.Utils.BoundingRect>("getCropRectInfo", "crop-rectangle");

    // The rectangle read from the DOM becomes cropRect, so the next render matches what the user
    // sees.
    if (cropRect != null)
      await ModifyFlexyImage(x =>
            {
              x.SetCropValues(cropRect);
            });


  }

  private async Task DragStart(float px, float py, string type, string position)
  {

    resizePosition = position;

    // A type other than these two leaves both flags false: the drag is tracked, but OnMove changes
    // nothing.
    switch (type)
    {
      case "move":
        move = true;
        break;
      case "resize":
        resize = true;
        break;
    }

    trackDrag = true;
    cursorPosition = new Position { X = px, Y = py };

    // The JS side receives the starting screen point.
    await JSRuntime.InvokeVoidAsync("setInitialCursorPosition", cursorPosition.X, cursorPosition.Y);

  }

  private async Task Init()
  {

    cropRect = null;

    if (FlexyImage != null)
    {

      var bRect = await JSRuntime.InvokeAsync<BoundingRect>("getElementBoundingRect", "#crop-editor-container");

      // sizeMultiplier is taken from the image's page-to-container ratio for the measured
      // container size.
      sizeMultiplier = FlexyImage.GetPageContainerRatio(bRect.Width, bRect.Height, true);

      // At Scale >= 1 a crop element and rectangle are built. Below 1, the plain editor SVG is
      // shown without a crop rectangle.
      if (FlexyImage.Scale >= 1)
      {

        svgImage = FlexyImage.GetCropSvgElement(new GetSvgDocumentOptions((int)bRect.Width, (int)bRect.Height));
        UpdateCropRect();

      }
      else
      {

        svgImage = ((FlexyPageItem)FlexyImage).GetSvgElement(new GetSvgDocumentOptions((int)bRect.Width, (int)bRect.Height)
        {
          IsEditorMode = true,
          IsCropEditor = true
        });

      }

    }

  }

  private async Task MouseDown(MouseEventArgs args, string type, string? position = null)
  {

    // position is null for a move drag. DragStart stores it, but OnMove reads it only when
    // resizing.
    await DragStart((float)args.ClientX, (float)args.ClientY, type, position!);

  }

  private async Task MouseLeave(MouseEventArgs args)
  {

    if (trackDrag)
      await DragEnd();

  }

  private async Task MouseMove(MouseEventArgs args)
  {

    if (!trackDrag)
      return;

    // Lets DragEnd wait until this move's JS call completes.
    mouseMoving = true;
    await OnMove((float)args.ClientX, (float)args.ClientY);
    mouseMoving = false;

  }

  private async Task OnMove(float px, float py)
  {

    if (cursorPosition == null || !trackDrag)
      return;

    // Deltas are measured from the previous event, not from the drag start, because cursorPosition
    // is updated on each call.
    var changeX = (px - cursorPosition.X);
    var changeY = (py - cursorPosition.Y);

    cursorPosition.X = px;
    cursorPosition.Y = py;

    // Screen-pixel deltas times sizeMultiplier give SVG units; see the width attribute in
    // BuildCropSvg.
    if (move)
      await JSRuntime.InvokeVoidAsync("moveCropRect", "crop-rectangle", changeX * sizeMultiplier, changeY * sizeMultiplier);
    else if (resize)
    {

      // Substring tests split a position into sides: "top-left" sets top and left. A pure edge
      // locks the other axis. For "top", changeX becomes 0 and lockProportionsY is true. For
      // "right", changeY becomes 0 and lockProportions is true.
      var left = resizePosition!.Contains("left");
      var right = resizePosition!.Contains("right");
      var top = resizePosition!.Contains("top");
      var bottom = resizePosition!.Contains("bottom");
      var lockProportions = (left || right) && !top && !bottom;
      var lockProportionsY = (top || bottom) && !left && !right;

      if (!left && !right)
        changeX = 0;

      if (!top && !bottom)
        changeY = 0;

      await JSRuntime.InvokeVoidAsync("resizeCropRect", "crop-rectangle", changeX * sizeMultiplier, changeY * sizeMultiplier, left, top, lockProportionsY, lockProportions);

    }

  }

  private async Task OnMouseWheel(WheelEventArgs e)
  {

    if (FlexyImage.Scale >= 1)
    {

      // Scrolling down (DeltaY > 0) adds 0.05 to Scale, and scrolling up subtracts 0.05, with a
      // floor of 1. For example, 1.00 scrolled up stays 1, and 1.00 scrolled down becomes 1.05.
      var dir = e.DeltaY > 0 ? 1 : -1;
      var scale = FlexyImage.Scale + 0.05 * dir;

      if (scale < 1)
        scale = 1;

      await ModifyFlexyImage(x => x.Scale = scale);

    }

  }

  /// <summary>
  /// The crop size is the item size divided by Scale. The offsets place it as a fraction of the
  /// remaining slack. Example: image width 1000, item width 400 and Scale 2 give width 200. The
  /// slack is 800, so XOffset 0.5 gives X 400. For a non-SvgImage element, cropRect stays null as
  /// Init set it.
  /// </summary>
  private void UpdateCropRect()
  {

    if (svgImage is SvgImage img)
    {

      cropRect = new BoundingRect
      {

        X = ((float)img.Width.Value - ((FlexyPageItem)FlexyImage).Width / FlexyImage.Scale) * FlexyImage.XOffset,
        Y = ((float)img.Height.Value - ((FlexyPageItem)FlexyImage).Height / FlexyImage.Scale) * FlexyImage.YOffset,
        Width = ((FlexyPageItem)FlexyImage).Width / FlexyImage.Scale,
        Height = ((FlexyPageItem)FlexyImage).Height / FlexyImage.Scale

      };

    }

  }

  /// <summary>
  /// SVG units per screen pixel. Used to size the display, the handles and the drag deltas.
  /// </summary>
  private double sizeMultiplier = 1;
  private bool afterFirstRender;
  private bool canRenderPage;
  private BoundingRect? cropRect;
  private Position? cursorPosition;
  /// <summary>
  /// Skips exactly one parameter update, the one caused by this component's own crop edit.
  /// </summary>
  private bool ignoreUpdate;
  /// <summary>
  /// True while an OnMove call is awaiting JS, so DragEnd can wait for it.
  /// </summary>
  private bool mouseMoving;
  private bool move;
  private bool resize;
  private string? resizePosition;
  private SvgElement? svgImage;
  /// <summary>
  /// True from mouse down until DragEnd. It suppresses rendering and parameter handling.
  /// </summary>
  private bool trackDrag;
  /// <summary>
  /// Set by OnParametersSet and consumed by OnAfterRenderAsync to re-run Init.
  /// </summary>
  private bool updatingPage;

}
