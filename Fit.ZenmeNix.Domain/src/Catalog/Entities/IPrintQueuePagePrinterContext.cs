namespace Fit.ZenmeNix.Domain.Catalog.Entities
{
    /// <summary>
    /// Describes a way to interact with the printer for the purpose of discovering its current status and/or causing it to print some page
    /// </summary>
    public interface IPrintQueuePagePrinterContext
    {
        /// <summary>
        /// Sets the current printing status for the specified page
        /// </summary>
        /// <param name="pageId">The identification (as an Url or as a relative path) of a page for which we are retrieving the status </param>
        /// <param name="tag">The tag recordded when the header of the printing instructions was sent to the printer</param>
        public void SetStatus(string pageId, object tag, PrinterQueueDocumentPageStatus status);
    }
}
