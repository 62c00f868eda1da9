namespace Fit.ZenmeNix.Domain.Orders
{
    /// <summary>
    /// Describes the order process status
    /// </summary>
    public enum OrderProcessStatus
    {
        /// <summary>
        /// Numbers are implicit, so Completed is zero and Confirmed is one. These differ from
        /// OrderEnvelopeStatus's numbers.
        /// </summary>
        Completed,
        Confirmed,
        Processed
    }
}
