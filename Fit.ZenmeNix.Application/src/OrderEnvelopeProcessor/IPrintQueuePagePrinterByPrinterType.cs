/*
 * Declares a string-keyed grain started with a printer type and a printer id.
 */
using Orleans;

namespace Fit.ZenmeNix.Application.OrderEnvelopeProcessor;

public interface IPrintQueuePagePrinterByPrinterType : IGrainWithStringKey
{
    Task Start(string printQueuePagePrinterType, string printerId);
}
