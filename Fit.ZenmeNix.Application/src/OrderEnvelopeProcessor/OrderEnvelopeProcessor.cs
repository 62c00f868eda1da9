/*
 * Drives order printing from a shared LiteDB database: it turns confirmed orders into stored
 * envelopes, starts grains keyed by output profile id and by printer type plus printer id, applies
 * print, pause, resume, stop and printed actions to an order's printer queue pages, and publishes
 * the queue pages and confirmed page ids into facade state. Start launches three one-second
 * polling loops. ModifyPrintingStatus edits the database inside a transaction. Both lead to
 * DoUpdatePrintingState, which rebuilds the published state. The Database object doubles as the
 * lock for most multi-step reads and writes.
 */
using System.Collections.Immutable;
using Fit.Base.Utils;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Orders;
using Fit.Flazor;
using LiteDB;
using NLog;
using Orleans;

namespace Fit.ZenmeNix.Application.OrderEnvelopeProcessor;

/// <summary>
/// The interface methods are implemented explicitly, so they can be called only through
/// IOrderEnvelopeProcessor.
/// </summary>
public class OrderEnvelopeProcessor : FlazorGrain, IOrderEnvelopeProcessor
{
    #region Variables

    private AppFacade facade;
    private IGrainFactory grainFactory;
    private IDatabaseContext databaseContext;
    /// <summary>
    /// Page count of the last published state. 0 means nothing has been published yet, and -1 is
    /// set by ResetPrintingState; either value lets the next publish through regardless of count.
    /// </summary>
    private int previousCount = 0;

    #endregion

    #region Constructors

    public OrderEnvelopeProcessor(AppFacade facade, IGrainFactory grainFactory, IDatabaseContext databaseContext)
    {
        this.facade = facade;
        this.grainFactory = grainFactory;
        this.databaseContext = databaseContext;
    }
    #endregion

    #region Methods

    async Task IOrderEnvelopeProcessor.ModifyPrintingStatus(string orderId, List<string> orderPageIds, ModifyPrintingStatusAction action)
    {
        // Read before taking the lock, because C# does not allow await inside a lock block.
        var state = await this.facade.GetState<OrderCreator.State>();

        var db = this.databaseContext.Database;
        // db and this.databaseContext.Database are the same object, so this lock also excludes
        // Start's order loop and the queue read in DoUpdatePrintingState.
        lock (this.databaseContext.Database)
        {
            // The order, envelope and queue writes of one call are committed together or rolled
            // back together.
            db.BeginTrans();
            try
            {
                var order = db.GetCollection<Order>().FindById(orderId);

                var addedPageIds = false;
                // An empty list means the whole order. It is filled in place, so the caller's list
                // ends up holding every print and composition page id, and addedPageIds records
                // that this happened.
                if (orderPageIds.IsNullOrEmpty())
                {
                    orderPageIds.AddRange(order.Prints.Select(x => x.Id));
                    orderPageIds.AddRange(order.Compositions.SelectMany(x => x.Pages).Select(x => x.Id));
                    addedPageIds = true;
                }

                if (action == ModifyPrintingStatusAction.Print)
                {
                    // A whole-order print of a completed order only resets it to Confirmed, so
                    // Start's first loop regenerates all of its envelopes on its next pass.
                    if (order.ProcessStatus == OrderProcessStatus.Completed && addedPageIds)
                    {
                        order.ProcessStatus = OrderProcessStatus.Confirmed;
                        db.GetCollection<Order>().Update(order);
                    }
                    else
                    {
                        // Otherwise envelopes are rebuilt now, and each one is cut down to the
                        // requested pages before it is stored.
                        foreach (var envelope in order.GetEnvelopes(state.Catalog, state.OutputProfileAvailability, this.databaseContext.OrdersDirectory.GetChildDirectory(order.Id, true), addedPageIds))
                        {
                            // Pages are kept by duplex pair, not one at a time. Example: pages A
                            // (pair p1, id x), B (pair p1, id y) and C (pair p2, id z) with
                            // request [x] give the set {p1}. C is removed and A and B stay, so
                            // both sides of the sheet print.
                            var removingDuplexPairIds = new HashSet<string>();
                            foreach (var page in envelope.Pages.ToList())
                            {
                                if (page.OrderPageIds.Any(x => orderPageIds.Contains(x)))
                                {
                                    removingDuplexPairIds.Add(page.DuplexPairId);
                                }
                            }
                            foreach (var page in envelope.Pages.ToList())
                            {
                                if (!removingDuplexPairIds.Contains(page.DuplexPairId))
                                {
                                    envelope.Pages.Remove(page);
                                }
                            }
                            // Envelopes with no requested page are not stored. Upsert by envelope
                            // id replaces any stored envelope with the same id.
                            if (envelope.Pages.Count > 0)
                            {
                                db.GetCollection<OrderEnvelope>().Upsert(envelope.Id, envelope);
                            }
                        }
                    }
                }
                else if (action == ModifyPrintingStatusAction.Pause)
                {
                    UpdatePrintingPages(new[] { PrinterQueueDocumentPageStatus.NotPrinted }, x => x.Status = PrinterQueueDocumentPageStatus.Paused);
                }
                else if (action == ModifyPrintingStatusAction.Resume)
                {
                    UpdatePrintingPages(new[] { PrinterQueueDocumentPageStatus.Paused }, x => x.Status = PrinterQueueDocumentPageStatus.NotPrinted);
                }
                else if (action == ModifyPrintingStatusAction.Stop)
                {
                    // Stop deletes only pages that are waiting or paused. Pages already sent to
                    // the printer keep their status.
                    UpdatePrintingPages(new[] { PrinterQueueDocumentPageStatus.NotPrinted, PrinterQueueDocumentPageStatus.Paused }, x => x.Status = PrinterQueueDocumentPageStatus.Deleted);
                }

                else if (action == ModifyPrintingStatusAction.Printed)
                {
                    // Printed also accepts SentToThePrinter, so it can close pages that the
                    // printer has already taken.
                    UpdatePrintingPages(new[] { PrinterQueueDocumentPageStatus.NotPrinted, PrinterQueueDocumentPageStatus.SentToThePrinter, PrinterQueueDocumentPageStatus.Paused }, x => x.Status = PrinterQueueDocumentPageStatus.Printed);
                }

                db.Commit();
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the caller sees normal completion and
                // the state refresh below still runs.
                LogManager.GetCurrentClassLogger().Error(ex);
                db.Rollback();
            }
        }

        // Runs after the lock is released. DoUpdatePrintingState takes the same lock for its own
        // read.
        await this.DoUpdatePrintingState();

        // Runs inside the open transaction and lock. It uses the captured db, orderId and
        // orderPageIds.
        void UpdatePrintingPages(PrinterQueueDocumentPageStatus[] acceptedStatuses, Action<PrinterQueueDocumentPage> update)
        {
            var printingQueue = db.GetCollection<PrinterQueueDocumentPage>();

            var printingPages = printingQueue.Find(x => x.OrderId == orderId).ToList();

            foreach (var printingPage in printingPages)
            {
                // A queue page matches when its status is accepted and at least one of its
                // OrderPageIds is in the request.
                if (acceptedStatuses.Contains(printingPage.Status) && printingPage.OrderPageIds.Intersect(orderPageIds).Any() == true)
                {
                    update(printingPage);
                    printingQueue.Update(printingPage);
                }
            }

            // Once every queue page of the order is Printed or Deleted, all of them get the
            // Archived flag. This check uses the page list loaded before the updates above.
            if (printingPages.All(x => x.Status == PrinterQueueDocumentPageStatus.Printed || x.Status == PrinterQueueDocumentPageStatus.Deleted))
            {
                foreach (var page in printingPages)
                {
                    page.Archived = true;
                    printingQueue.Upsert(page.Id, page);
                }
            }
        }
    }

    async Task IOrderEnvelopeProcessor.ResetPrintingState()
    {
        // Forces the next publish even if the queue has fewer pages than at the last publish.
        this.previousCount = -1;
        await this.DoUpdatePrintingState();
    }

    /// <summary>
    /// Each loop catches and logs its own errors, so a failed pass is retried one second later.
    /// Each call to Start launches three more loops.
    /// </summary>
    Task IOrderEnvelopeProcessor.Start()
    {
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    // Read before the lock, because await cannot run inside it.
                    var catalog = await this.facade.GetState<CatalogData>();
                    var outputProfileAvailability = await this.facade.GetState<OutputProfileAvailability>();
                    var doNotifyStart = false;
                    lock (this.databaseContext.Database)
                    {
                        var collectionOrder = this.databaseContext.Database.GetCollection<Order>();
                        var collectionOrderEnvelope = this.databaseContext.Database.GetCollection<OrderEnvelope>();

                        var order = collectionOrder.Find(x => x.ProcessStatus == OrderProcessStatus.Confirmed).ToList();

                        foreach (var item in order)
                        {
                            doNotifyStart = true;

                            // Marked Processed before its envelopes are built, so the next pass
                            // does not pick the order up again.
                            item.ProcessStatus = OrderProcessStatus.Processed;
                            collectionOrder.Upsert(item.Id, item);

                            var directory = this.databaseContext.OrdersDirectory.GetChildDirectory(item.Id, true);

                            // true requests envelopes for all pages of the order.
                            var envelopes = item.GetEnvelopes(catalog, outputProfileAvailability, directory, true);
                            foreach (var envelope in envelopes)
                            {
                                collectionOrderEnvelope.Upsert(envelope.Id, envelope);
                            }
                        }
                    }

                    // Called only when at least one order was processed in this pass, and after
                    // the lock is released.
                    if (doNotifyStart == true)
                    {
                        await this.facade.OrderEnvelopeProcessor.UpdatePrintingState();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }

                await Task.Delay(1000);
            }
        });
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    // This read and the one in the third loop are not under the database lock.
                    var outputProfileIds = this.databaseContext.Database.GetCollection<OrderEnvelope>()
                        .Find(x => x.Status == OrderEnvelopeStatus.Confirmed)
                        .Select(x => x.OutputProfileId)
                        .Distinct()
                        .ToList();
                    foreach (var outputProfileId in outputProfileIds)
                    {
                        // Start is called again on every pass for each output profile that still
                        // has confirmed envelopes.
                        await this.grainFactory.GetGrain<IOrderEnvelopeProcessorByOutputProfile>(outputProfileId).Start();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }

                await Task.Delay(1000);
            }
        });
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    var printerIdsWithPrinterTypes = this.databaseContext.Database.GetCollection<PrinterQueueDocumentPage>()
                        .FindAll()
                        .GroupBy(x => new { x.PrintQueuePagePrinterType, x.PrinterId })
                        .ToList();
                    foreach (var printerIdWithPrinterType in printerIdsWithPrinterTypes)
                    {
                        // The grain key is the printer type and printer id joined by "/". Both
                        // values are also passed to Start.
                        await this.grainFactory.GetGrain<IPrintQueuePagePrinterByPrinterType>(printerIdWithPrinterType.Key.PrintQueuePagePrinterType + "/" + printerIdWithPrinterType.Key.PrinterId).Start(printerIdWithPrinterType.Key.PrintQueuePagePrinterType, printerIdWithPrinterType.Key.PrinterId);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }

                await Task.Delay(1000);
            }
        });
        // Returns at once while the loops keep running in the background.
        return Task.CompletedTask;
    }

    async Task IOrderEnvelopeProcessor.UpdatePrintingState()
    {
        await this.DoUpdatePrintingState();
    }

    private async Task DoUpdatePrintingState()
    {
        // These two reads are not under the database lock. Only the queue read below is.
        var orders = this.databaseContext.Database
            .GetCollection<Order>()
            .Find(x => x.ProcessStatus == OrderProcessStatus.Confirmed)
            .ToList();
        var envelopes = this.databaseContext.Database
            .GetCollection<OrderEnvelope>()
            .Find(x => x.Status == OrderEnvelopeStatus.Confirmed)
            .ToList();

        // Holds every page id of confirmed orders plus the order page ids referenced by confirmed
        // envelopes. Repeats are removed when the state is built.
        var ids = new List<string>();
        foreach (var order in orders)
        {
            ids.AddRange(order.Prints.Select(x => x.Id));
            ids.AddRange(order.Compositions.SelectMany(x => x.Pages).Select(x => x.Id));
        }
        foreach (var envelope in envelopes)
        {
            ids.AddRange(envelope.Pages.SelectMany(x => x.OrderPageIds));
        }

        var pages = new List<PrinterQueueDocumentPage>();
        lock (this.databaseContext.Database)
        {            
            pages = this.databaseContext.Database
                .GetCollection<PrinterQueueDocumentPage>()
                .FindAll()
                .ToList();
        }

        // A publish is skipped when the queue has shrunk since the last one. Example:
        // previousCount 10 and 8 pages found returns early, and previousCount stays 10. After a
        // reset to -1, the same 8 pages are published.
        if (previousCount != 0)
        {
            if (previousCount > pages.Count)
            {
                return;
            }
        }
        // Only reached when the state is about to be published, so this count always matches the
        // published page list.
        previousCount = pages.Count;

        // Replaces the queue pages and confirmed page ids in the shared printing state.
        await this.facade.ChangeState<State>(fState => fState with
        {
            Pages = pages.ToImmutableList(),
            ConfirmedOrderPageIds = ids.Distinct().ToImmutableList()
        });
    }
    #endregion
}
