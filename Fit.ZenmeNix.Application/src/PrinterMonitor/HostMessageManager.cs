/*
 * Sends a serialized payload to the host through JavaScript and hands back a task that completes
 * when a response is passed to Receive.
 */
using Fit.ZenmeNix.Shared;
using Fit.Flazor;
using Microsoft.JSInterop;
using System.Text.Json;

namespace Fit.ZenmeNix.Application.PrinterMonitor;

public class HostMessageManager : FlazorGrain, IHostMessageManager {
    private TaskCompletionSource<object>? tcs;

    public HostMessageManager(AppFacade facade) {

    }

    /// <summary>
    /// Completes the task that the latest Send handed out with the host's response.
    /// </summary>
    Task IHostMessageManager.Receive(object response) {
        tcs!.SetResult(response);
        return Task.CompletedTask;
    }

    async Task<Task<object>> IHostMessageManager.Send(IJSRuntime jsRuntime, object payload) {
        // A new source replaces any earlier one, so only the latest Send can still be completed by
        // Receive.
        tcs = new TaskCompletionSource<object>();
        // The assembly-qualified type name goes with the JSON so the payload's type is named
        // alongside it.
        var message = new Fit.ZenmeNix.Shared.HostMessage(JsonSerializer.Serialize(payload), payload.GetType().AssemblyQualifiedName);
        // The JavaScript call is not awaited, so the returned task waits only for Receive.
        _ = jsRuntime.InvokeVoidAsync("interopFunctions.postMessage", JsonSerializer.Serialize(message));
        return tcs.Task;
    }
}
