// Stand-in for BlazorIntersectionObserver (not served): AddIntersectionObserver, and the per-circuit
// service that imports the JS module once and starts a browser IntersectionObserver on an element.
using Ljbc1994.Blazor.IntersectionObserver.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Ljbc1994.Blazor.IntersectionObserver;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddIntersectionObserver(this IServiceCollection services) =>
        services.AddScoped<IntersectionObserverService>();
}

internal sealed class IntersectionObserverService(IJSRuntime jsRuntime) : IAsyncDisposable
{
    private Task<IJSObjectReference> module;

    /// <summary>Returns the browser's observer, whose disconnect() stops it.</summary>
    public async Task<IJSObjectReference> ObserveAsync(ElementReference element, DotNetObjectReference<IntersectionObserve> target)
    {
        module ??= jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorIntersectionObserver/intersection-observer.js").AsTask();
        return await (await module).InvokeAsync<IJSObjectReference>("observe", element, target);
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (module != null) { await (await module).DisposeAsync(); }
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone, and the module with it.
        }
    }
}
