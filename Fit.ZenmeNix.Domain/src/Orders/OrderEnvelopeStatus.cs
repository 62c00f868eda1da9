/*
 * Defines envelope states Confirmed=0 and Processed=1, numbered unlike OrderProcessStatus.
 */
namespace Fit.ZenmeNix.Domain.Orders
{
    public enum OrderEnvelopeStatus
    {
        Confirmed = 0,
        Processed = 1
    }
}
