/*
 * Declares the integer-keyed grain that starts printing, refreshes or resets printing state, and
 * changes the printing status of an order's pages.
 */
using Orleans;

namespace Fit.ZenmeNix.Application.OrderEnvelopeProcessor;

public interface IOrderEnvelopeProcessor : IGrainWithIntegerKey
{
    Task ModifyPrintingStatus(string orderId, List<string> orderPageIds, ModifyPrintingStatusAction action);
    Task ResetPrintingState();
    Task Start();
    Task UpdatePrintingState();
}

public enum ModifyPrintingStatusAction
{
    Print, Pause, Resume, Stop, Printed
}
