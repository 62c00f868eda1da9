/*
 * Wraps child content in a div whose size the browser reports back. After the first render, the
 * component hands its div id and a .NET reference to observeElementSize. OnSizeChanged stores the
 * reported width and height and renders again, so the child is placed in a box of exactly that
 * pixel size.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public class AutoSizePart : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime? JSRuntime { get; set; }

    /// <summary>
    /// Unique per instance, so the observer script can find this outer div by id.
    /// </summary>
    private readonly string divName = $"div{Guid.NewGuid().ToString("N")}";
    private DotNetObjectReference<AutoSizePart>? objectReference;
    [Parameter] public RenderFragment ChildContent { get; set; } = null!;
    
    public int ActualHeight { get; set; }
    public int ActualWidth { get; set; }
    [JSInvokable]
    public async Task OnSizeChanged(double width, double height)
    {
        // Fractional sizes are cut toward zero, so 300.9 becomes 300.
        ActualWidth = (int)width;
        ActualHeight = (int)height;

        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        objectReference?.Dispose();
        objectReference = null;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            objectReference = DotNetObjectReference.Create(this);
            // The reference created here lives until Dispose releases it.
            await JSRuntime.InvokeVoidAsync("observeElementSize", divName, objectReference);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", divName);
        builder.AddAttribute(2, "style", "overflow-y: auto");
        builder.AddAttribute(3, "class", "c-fill");
        // Before any positive height is reported, the child renders inside a grid div. After that
        // it renders in a fixed-size box, and the outer div scrolls vertically.
        if (ActualHeight > 0)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", $"width: {ActualWidth}px; height: {ActualHeight}px");
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "c-d-grid");
            builder.AddContent(9, ChildContent);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
