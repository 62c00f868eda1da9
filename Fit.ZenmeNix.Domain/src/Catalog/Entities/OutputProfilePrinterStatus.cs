namespace Fit.ZenmeNix.Domain.Catalog.Entities
{
    /// <summary>
    /// Describes the printer status
    /// </summary>
    public enum OutputProfilePrinterStatus
    {
        /// <summary>
        /// The printer is idle
        /// </summary>
        Idle = 0,

        /// <summary>
        /// The printer is printing one page
        /// </summary>
        Printing,

        /// <summary>
        /// The printer has a problem that requires attention and manual intervention
        /// </summary>
        Warning,

        /// <summary>
        /// The printer has a problem that requires attention and manual intervention before printing can continue
        /// </summary>
        Error,

        /// <summary>
        /// The printer is not connected or is turned off
        /// </summary>
        Offline
    }
}
