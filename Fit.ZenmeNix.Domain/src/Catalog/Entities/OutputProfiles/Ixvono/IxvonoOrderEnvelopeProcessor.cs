/*
 * Turns an order envelope into print queue pages and saves them to LiteDB in one transaction.
 * Pages are grouped by printer group, and the mapped options of each group's first page pick the
 * printers that fit its model, media class, media size and overcoat finish. Among those, the
 * printer with the lowest running page count is chosen. That count is kept in a static dictionary,
 * so the balance carries over between calls and instances. All pages made in one Process call
 * share one session id.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing.Ixvono;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Orders;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono
{
    public class IxvonoOrderEnvelopeProcessor : OrderEnvelopeProcessor
    {
        /// <summary>
        /// Keyed by printer serial number and shared by every instance for the life of the process;
        /// it counts pages assigned, not pages printed.
        /// </summary>
        private static readonly Dictionary<string, int> usagesPerPrinter = new();
        private readonly IxvonoService ixvonoService;
        private readonly IDatabaseContext databaseContext;

        public IxvonoOrderEnvelopeProcessor(IxvonoService ixvonoService, IDatabaseContext databaseContext)
        {
            this.ixvonoService = ixvonoService;
            this.databaseContext = databaseContext;
        }

        public override void Process(OrderEnvelope envelope, CatalogData catalog, OutputProfileAvailability availability)
        {
            string sessionId = IdGenerator.GenerateId();
            IEnumerable<IxvonoPrinter> printers = ixvonoService.GetPrinters();

            foreach (IxvonoPrinter printer in printers)
            {
                // Seeds unseen printers with zero so the lookup in the ordering below finds every
                // key; a printer seen before keeps its count.
                if (!usagesPerPrinter.ContainsKey(printer.SerialNo)) usagesPerPrinter[printer.SerialNo] = 0;
            }

            List<PrinterQueueDocumentPage> queueDocumentPages = new();
            // Single throws if the catalog has no profile with this id, or more than one.
            OutputProfile outputProfile = catalog.OutputProfiles.Single(x => x.Id == envelope.OutputProfileId);

            // Every page of a group goes to one printer; pages with a null PrinterGroup form a
            // group of their own.
            foreach (IGrouping<string, OrderEnvelopePage> pageGroup in envelope.Pages.GroupBy(x => x.PrinterGroup))
            {
                OrderEnvelopePage pageGroupFirstPage = pageGroup.FirstOrDefault();

                if (pageGroupFirstPage == null) continue;

                // The first page's options stand for the whole group, so a page with other options
                // still goes to the printer chosen here.
                IxvonoOptionsMap map = outputProfile.MapOptions<IxvonoOptionsMap>(pageGroupFirstPage.OutputProfileOptions);

                List<IxvonoPrinter> suitablePrinters = printers.Where(x =>
                {
                    // Model and media class are compared ignoring case; media size and finish must
                    // appear in the printer's supported lists.
                    if (!x.Model.SafeEquals(map.Model.Id, StringComparison.OrdinalIgnoreCase)) return false;
                    if (!x.MediaClass.SafeEquals(map.MediaClass.Id, StringComparison.OrdinalIgnoreCase)) return false;
                    if (!x.GetSupportedMediaSizes().Contains(map.MediaSize.Id)) return false;
                    if (!x.GetSupportedOvercoatFinishes().Contains(map.OvercoatFinish.Id)) return false;
                    return true;
                }).ToList();

                // This throws before anything is written, so no page of the envelope is saved.
                if (suitablePrinters.Count == 0) throw new ApplicationException("Printer not found");

                // Example: with counts A=5 and B=2 and a group of 4 pages, B is chosen and rises
                // to 6, so the next group goes to A. OrderBy is stable, so on a tie the printer
                // listed first wins.
                IxvonoPrinter printer = suitablePrinters.OrderBy(x => usagesPerPrinter[x.SerialNo]).FirstOrDefault();
                // The count grows by the size of this group, so the least used printer gets the next.
                usagesPerPrinter[printer.SerialNo] += pageGroup.Count();

                foreach (OrderEnvelopePage page in pageGroup)
                {
                    // Each page starts as NotPrinted and stores its printer type as an
                    // assembly-qualified name string.
                    PrinterQueueDocumentPage queueDocumentPage = new()
                    {
                        PrintSessionId = sessionId,
                        OrderEnvelopeId = envelope.Id,
                        OrderPageIds = page.OrderPageIds,

                        Position = page.Position,
                        PrinterId = printer.SerialNo,
                        FlexyPageFileName = page.FlexyPageFileName,
                        OrderId = page.OrderId,
                        OutputProfileId = envelope.OutputProfileId,
                        OutputProfileOptions = page.OutputProfileOptions,
                        Status = PrinterQueueDocumentPageStatus.NotPrinted,
                        PrintQueuePagePrinterType = typeof(IxvonoPrintQueuePagePrinter).AssemblyQualifiedName
                    };

                    queueDocumentPages.Add(queueDocumentPage);
                }
            }

            ILiteCollection<PrinterQueueDocumentPage> collection = databaseContext.Database.GetCollection<PrinterQueueDocumentPage>();
            // All upserts share one transaction, so a failure on any page leaves none saved; the
            // usage counts raised above stay raised after a rollback.
            databaseContext.Database.BeginTrans();
            try
            {
                foreach (PrinterQueueDocumentPage page in queueDocumentPages)
                {
                    // Upsert inserts the page, or replaces a stored one with the same Id.
                    collection.Upsert(page.Id, page);
                }
                databaseContext.Database.Commit();
            }
            catch
            {
                // The exception goes on after the rollback, so the caller knows that nothing was
                // saved.
                databaseContext.Database.Rollback();
                throw;
            }
        }
    }
}
