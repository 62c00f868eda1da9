namespace Fit.ZenmeNix.Domain.Catalog.Entities
{
    /// <summary>
    /// Describes the printing status of a page from a client queue document
    /// </summary>
    public enum PrinterQueueDocumentPageStatus
    {
        /// <summary>
        /// The page has not been printed yet
        /// </summary>
        NotPrinted = 0,

        /// <summary>
        /// The page has been sent to the printer, and the printer is printing it
        /// </summary>
        SentToThePrinter,

        /// <summary>
        /// The page has been printed
        /// </summary>
        Printed,

        /// <summary>
        /// The page has been sent to the printer, but it is paused at the moment
        /// </summary>
        Paused,

        /// <summary>
        /// The page has been deleted and cannot be printed anymore
        /// </summary>
        Deleted
    }
}
