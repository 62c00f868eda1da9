/*
 * Declares an integer-keyed grain that sends payloads through a JavaScript interop runtime and
 * receives responses.
 */
using Microsoft.JSInterop;
using Orleans;

namespace Fit.ZenmeNix.Application.PrinterMonitor;

public interface IHostMessageManager : IGrainWithIntegerKey
{
    Task Receive(object response);
    /// <summary>
    /// The awaited result is itself a Task&lt;object&gt;, so callers await twice to reach the
    /// object.
    /// </summary>
    Task<Task<object>> Send(IJSRuntime jsRuntime, object payload);
}
