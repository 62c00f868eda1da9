/*
 * Declares an integer-keyed printer monitor grain whose only call is Start.
 */
using Orleans;

namespace Fit.ZenmeNix.Application.PrinterMonitor;

public interface IPrinterMonitor : IGrainWithIntegerKey
{
    Task Start();
}
