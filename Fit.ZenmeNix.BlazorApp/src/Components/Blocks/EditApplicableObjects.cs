/*
 * Shows a collection of applicable objects as a virtualized two-column grid of square tiles, and
 * turns a press-and-move on a tile into a drag. Each tile shows either an asynchronously generated
 * image or an SVG, with an optional badge, name caption and background. Clicking a tile runs its
 * OnApply action. MouseDown records a pending drag in three fields. MouseMove starts the drag
 * through Facade.OrderCreator.StartDrag and the pickUpSvgElement script once the cursor has moved
 * far enough, then clears the fields. MouseUp clears them without dragging.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.Base.Utils;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class EditApplicableObjects : OrderCreatorViewBase
{
    /// <summary>
    /// Must be supplied by the parent; it is enumerated more than once per render (Count and
    /// Chunk), so a lazily computed sequence is evaluated each time.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter] public IEnumerable<ApplicableObject> Items { get; set; } = null!;

    /// <summary>
    /// Pending-drag state: this id, draggedObject and initialCursorPosition are set together by
    /// MouseDown and cleared together by MouseUp or by MouseMove once a drag starts.
    /// </summary>
    private string? dragElementId;
    private ApplicableObject? draggedObject;
    private Position? initialCursorPosition;
    /// <summary>
    /// Distance in client pixels, measured on the larger axis, that the cursor must travel before a
    /// press becomes a drag.
    /// </summary>
    private int dragBuffer = 10;

    /// <summary>
    /// Called on a tile's mouse down with that tile's element id (null when the object has no
    /// DragBehavior) and the object itself.
    /// </summary>
    private async Task MouseDown(MouseEventArgs args, string? id, ApplicableObject obj)
    {
        // Runs the cleanupDrag script before anything else, for every mouse button.
        await JSRuntime.InvokeVoidAsync("cleanupDrag");
        // Only button 0, the primary button, arms a drag; other buttons leave the pending-drag
        // fields as they were.
        if (args.Button == 0)
        {
            this.initialCursorPosition = new Position { X = args.ClientX, Y = args.ClientY };
            this.dragElementId = id;
            this.draggedObject = obj;
        }
    }

    /// <summary>
    /// Drops any pending drag when the button is released over the grid area before the cursor
    /// moved far enough.
    /// </summary>
    private void MouseUp(MouseEventArgs args)
    {
        this.initialCursorPosition = null;
        this.dragElementId = null;
        this.draggedObject = null;
    }

    private async Task MouseMove(MouseEventArgs args)
    {
        // A drag needs all three fields; an object without DragBehavior has a null id, so pressing
        // it never starts a drag.
        if (!string.IsNullOrEmpty(this.dragElementId) && this.draggedObject != null && this.initialCursorPosition != null)
        {
            // Uses the larger of the two axis distances: pressed at (100,100), a move to (106,108)
            // gives max(6,8)=8, below 10, so nothing happens; a move to (100,111) gives 11 and
            // starts the drag.
            var dragBufferExceeded = Math.Max(
                Math.Abs(args.ClientX - this.initialCursorPosition.X),
                Math.Abs(args.ClientY - this.initialCursorPosition.Y)
            ) >= this.dragBuffer;

            if (!dragBufferExceeded)
            {
                return;
            }

            // The order-creator drag is started before the script picks up the element, with the
            // same object recorded at mouse down.
            this.Facade.OrderCreator.StartDrag(this.draggedObject);
            // The script call is not awaited, so the handler returns without waiting for it.
            _ = JSRuntime.InvokeVoidAsync("pickUpSvgElement", this.dragElementId, args.ClientX, args.ClientY);
            // Clearing the fields makes each press start at most one drag, however many moves
            // follow.
            this.initialCursorPosition = null;
            this.dragElementId = null;
            this.draggedObject = null;
        }
    }


    /// <summary>
    /// Chooses the tile's image: an AsyncImageGenerator wins when present, otherwise the SVG
    /// provider is used.
    /// </summary>
    RenderFragment Content(ApplicableObject item) => (__builder) =>
    {
        if (item.AsyncImageGenerator != null)
        {
            __builder.OpenComponent<AsyncGeneratedImagePart>(45);
            __builder.AddComponentParameter(46, "Generator", item.AsyncImageGenerator);
            // Keying on the generator's key makes a tile whose generator key changes get a new
            // image component instead of reusing the old one.
            __builder.SetKey(item.AsyncImageGenerator.GetKey());
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenComponent<SvgProviderPart>(47);
            __builder.AddComponentParameter(48, "SvgProvider", item.SvgProvider);
            __builder.AddComponentParameter(49, "GetAsync", item.GetAsync);
            __builder.CloseComponent();
        }
    };

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (this.State != null)
        {
            __builder.OpenComponent<DockPart>(0);
            // With more than 200 items the top area is sized "auto" instead of "max-content".
            __builder.AddComponentParameter(1, "TopHeight", (Items.Count() > 200 ? "auto" : "max-content"));
            __builder.AddAttribute(2, "Top", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudBlazor.MudPaper>(3);
                __builder2.AddComponentParameter(4, "Elevation", 0);
                __builder2.AddComponentParameter(5, "Class", "c-fill mt-n2");
                __builder2.AddComponentParameter(6, "Style", "background-color: transparent");
                // Move and release are handled on the whole grid area, so the drag threshold is
                // measured wherever the cursor goes within it.
                __builder2.AddComponentParameter(7, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, MouseMove));
                __builder2.AddComponentParameter(8, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, MouseUp));
                __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Virtualize<ApplicableObject[]>>(10);
                    // Items are grouped into rows of two for Virtualize, which renders only the
                    // visible rows; 5 items give rows of 2, 2 and 1, and a one-item row leaves the
                    // second column empty.
                    __builder3.AddComponentParameter(11, "Items", Items.Chunk(2).ToList());
                    __builder3.AddAttribute(12, "ChildContent", (RenderFragment<ApplicableObject[]>)(rows => __builder4 =>
                    {
                        __builder4.OpenComponent<MudBlazor.MudPaper>(13);
                        __builder4.AddComponentParameter(14, "Elevation", 0);
                        __builder4.AddComponentParameter(15, "Class", "c-fill gap-2 pt-2");
                        __builder4.AddComponentParameter(16, "Style", "grid-template-columns: 1fr 1fr; background-color: transparent");
                        __builder4.AddAttribute(17, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            foreach (var cell in rows)
                            {
                                var key = cell.UniqueId;
                                // Selection takes precedence: a selected tile gets the fixed
                                // purple shade, otherwise its own BackgroundColor if it has
                                // content, otherwise no style.
                                var style = cell.IsSelected
                                    ? "background-color: " + MudBlazor.Colors.DeepPurple.Lighten4
                                    : cell.BackgroundColor.HasContent() ? "background-color: " + cell.BackgroundColor : string.Empty;

                                // The element id joins the DragBehavior's runtime type name and
                                // UniqueId; it is null when there is no DragBehavior, and
                                // MouseMove needs it to find the element to pick up.
                                var id = cell.DragBehavior != null
                                    ? $"applicable-{((Object)cell.DragBehavior).GetType()}-{key}"
                                    : null;

                                __builder5.OpenElement(18, "div");
                                // The work area's objects have nothing to apply; they are dragged.
                                __builder5.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => cell.OnApply?.Invoke(this.Facade) ?? Task.CompletedTask));
                                // The same id computed for this tile is passed in, so the
                                // pickUpSvgElement script later finds the inner div that carries
                                // it.
                                __builder5.AddAttribute(20, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => MouseDown(e, id, cell)));
                                // Relative positioning anchors the absolutely positioned name
                                // caption to this tile.
                                __builder5.AddAttribute(21, "style", "position: relative");
                                // UniqueId keys the tile so the renderer matches tiles across
                                // renders by identity rather than by position.
                                __builder5.SetKey(cell.UniqueId);
                                __builder5.OpenComponent<MudBlazor.MudPaper>(22);
                                __builder5.AddComponentParameter(23, "Class", "pa-2");
                                __builder5.AddComponentParameter(24, "Outlined", true);
                                __builder5.AddComponentParameter(25, "Style", style);
                                __builder5.AddAttribute(26, "ChildContent", (RenderFragment)(__builder6 =>
                                {
                                    __builder6.OpenElement(27, "div");
                                    __builder6.AddAttribute(28, "id", id);
                                    // Lists, space-separated, the types returned by the
                                    // DragBehavior's CanDragToTypes; tiles without an id get an
                                    // empty list.
                                    __builder6.AddAttribute(29, "data-allowed-drop-types", id == null ? "" : string.Join(" ", cell.DragBehavior!.CanDragToTypes()));
                                    __builder6.AddAttribute(30, "style", "aspect-ratio: 1 / 1; display: grid");
                                    if (cell.BadgeContent.HasContent())
                                    {
                                        __builder6.OpenComponent<MudBlazor.MudBadge>(31);
                                        __builder6.AddComponentParameter(32, "Content", cell.BadgeContent);
                                        // BadgeColor is parsed case-sensitively as a MudBlazor
                                        // Color member name, and a value that names no member
                                        // throws during rendering.
                                        __builder6.AddComponentParameter(33, "Color", Enum.Parse<MudBlazor.Color>(cell.BadgeColor));
                                        __builder6.AddComponentParameter(34, "Origin", MudBlazor.Origin.TopRight);
                                        __builder6.AddComponentParameter(35, "Overlap", true);
                                        __builder6.AddAttribute(36, "ChildContent", (RenderFragment)(__builder7 =>
                                        {
                                            __builder7.AddContent(37, Content(cell));
                                        }));
                                        __builder6.CloseComponent();
                                    }
                                    else
                                    {
                                        __builder6.AddContent(38, Content(cell));
                                    }
                                    __builder6.CloseElement();
                                }));
                                __builder5.CloseComponent();
                                // The caption appears only when Name has content, overlaid on the
                                // bottom-left corner of the tile.
                                if (cell.Name.HasContent())
                                {
                                    __builder5.OpenElement(39, "div");
                                    __builder5.AddAttribute(40, "style", "position: absolute; bottom: 0; left: 0; background-color: rgba(0,0,0,0.5); color: white; padding: 2px;");
                                    __builder5.OpenComponent<MudBlazor.MudText>(41);
                                    __builder5.AddComponentParameter(42, "Typo", MudBlazor.Typo.button);
                                    __builder5.AddAttribute(43, "ChildContent", (RenderFragment)(__builder6 =>
                                    {
                                        __builder6.AddContent(44, cell.Name);
                                    }));
                                    __builder5.CloseComponent();
                                    __builder5.CloseElement();
                                }
                                __builder5.CloseElement();
                            }
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
