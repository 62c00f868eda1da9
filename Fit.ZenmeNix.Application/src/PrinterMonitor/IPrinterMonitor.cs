using Orleans;

namespace Fit.ZenmeNix.Application.PrinterMonitor;

/// <summary>标签打印监控</summary>
public interface IPrinterMonitor : IGrainWithIntegerKey
{
    /// <summary>开始监控</summary>
    Task Start();
}
