// Stand-in for BlazorIntersectionObserver's IntersectionObserve component (not served): renders its
// child content, watches the element the child captured into Ref.Current with the browser's
// IntersectionObserver, and raises IsIntersectingChanged when it enters or leaves the viewport.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Ljbc1994.Blazor.IntersectionObserver.Components;

public class IntersectionObserve : ComponentBase, IAsyncDisposable
{
    private readonly IntersectionObserverContext context = new();
    private DotNetObjectReference<IntersectionObserve> selfReference;
    private IJSObjectReference observer;
    private bool? isIntersecting;
    private bool disposed;

    [Inject]
    private IntersectionObserverService Service { get; set; }

    [Parameter]
    public RenderFragment<IntersectionObserverContext> ChildContent { get; set; }

    [Parameter]
    public EventCallback<bool> IsIntersectingChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent, context);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) { return; }

        selfReference = DotNetObjectReference.Create(this);
        observer = await Service.ObserveAsync(context.Ref.Current, selfReference);

        // Gone while the observer was being set up.
        if (disposed) { await DisconnectAsync(); }
    }

    /// <summary>Called by the JS module with each entry the browser reports.</summary>
    [JSInvokable]
    public Task OnIntersectionChanged(bool intersecting)
    {
        if (disposed || isIntersecting == intersecting) { return Task.CompletedTask; }

        isIntersecting = intersecting;
        return IsIntersectingChanged.InvokeAsync(intersecting);
    }

    public async ValueTask DisposeAsync()
    {
        disposed = true;
        await DisconnectAsync();
    }

    private async Task DisconnectAsync()
    {
        try
        {
            if (observer != null)
            {
                await observer.InvokeVoidAsync("disconnect");
                await observer.DisposeAsync();
                observer = null;
            }
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone, and the observer with it.
        }

        selfReference?.Dispose();
    }
}
