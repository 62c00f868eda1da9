/*
 * Orleans grain contract, keyed by integer, that receives messages and sends them through a JS
 * runtime.
 */
using Microsoft.JSInterop;
using Orleans;

namespace Fit.ZenmeNix.Application.PrinterMonitor;

/// <summary>Host-Message</summary>
public interface IHostMessageManager : IGrainWithIntegerKey
{
    Task Receive(object message);
    /// <summary>
    /// Awaiting the outer task gives an inner task, which then yields the object result.
    /// </summary>
    Task<Task<object>> Send(IJSRuntime jsRuntime, object message);
}
