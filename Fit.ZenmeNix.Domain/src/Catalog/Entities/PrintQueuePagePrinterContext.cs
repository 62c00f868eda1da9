/*
 * Records a print-queue page's status in the LiteDB database and archives a whole order once each
 * of its pages is printed or deleted. The status write and the archiving are done in one
 * transaction under a lock on the database object.
 */
using Fit.ZenmeNix.Data;
using LiteDB;
using NLog;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class PrintQueuePagePrinterContext : IPrintQueuePagePrinterContext
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    private readonly IDatabaseContext databaseContext;

    public PrintQueuePagePrinterContext(IDatabaseContext databaseContext)
    {
        this.databaseContext = databaseContext;
    }

    void IPrintQueuePagePrinterContext.SetStatus(string pageId, object tag, PrinterQueueDocumentPageStatus status)
    {
        logger.Info($"SetStatus {pageId} {status}");

        // The lock serialises callers sharing this database object, so two status updates cannot
        // interleave their transactions.
        lock (databaseContext.Database)
        {
            databaseContext.Database.BeginTrans();

            try
            {
                var collection = databaseContext.Database.GetCollection<PrinterQueueDocumentPage>();

                var page = collection.FindById(pageId);
                // An unknown page id is ignored after a rollback; the caller gets no signal.
                if (page == null)
                {
                    databaseContext.Database.Rollback();
                    return;
                }

                // A page is marked as sent only while it is not printed yet. This keeps a repeated
                // send from downgrading a later status.
                if (status == PrinterQueueDocumentPageStatus.SentToThePrinter)
                {
                    if (page.Status != PrinterQueueDocumentPageStatus.NotPrinted)
                    {
                        databaseContext.Database.Rollback();
                        return;
                    }
                }

                page.Tag = tag;
                page.Status = status;
                collection.Update(pageId, page);

                // Reads the order's pages again after the update, so the page just changed is
                // counted with its new status; for example, two printed pages and one deleted page
                // archive all three.
                var orderPages = collection.Find(x => x.OrderId == page.OrderId).ToList();
                var allPrinted = orderPages.All(x => x.Status == PrinterQueueDocumentPageStatus.Printed || x.Status == PrinterQueueDocumentPageStatus.Deleted);

                if (allPrinted)
                {
                    foreach (var orderPage in orderPages)
                    {
                        orderPage.Archived = true;
                        collection.Update(orderPage.Id, orderPage);
                    }
                }

                databaseContext.Database.Commit();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                databaseContext.Database.Rollback();
            }
        }
    }
}
