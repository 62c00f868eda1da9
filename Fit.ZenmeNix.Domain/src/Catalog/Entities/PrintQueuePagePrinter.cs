/*
 * Abstract printer that sends the next queued pages; the status and restart checks default to
 * completed no-ops.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public abstract class PrintQueuePagePrinter
{
    public abstract Task PrintNextPages(List<PrinterQueueDocumentPage> pages, CatalogData catalog);

    public virtual Task VerifyPrintedStatus(List<PrinterQueueDocumentPage> pages)
    {
        return Task.CompletedTask;
    }

    public virtual Task VerifyPrinterRestart(string printerId)
    {
        return Task.CompletedTask;
    }
}
