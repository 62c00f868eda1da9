/*
 * Sends queued pages to printers from the IXVONO service, then reconciles their queue status
 * against each printer's page counter. PrintNextPages groups pages by printer id and builds one
 * print image per page from its output profile options. It prints them while printing is allocated
 * on the service and reports each returned image to the context as SentToThePrinter, with its
 * expected counter. VerifyPrintedStatus later compares the printer's current counter with a page's
 * expected value to mark it Printed or NotPrinted, then asks the printer to check for a restart.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing;
using Fit.ZenmeNix.Base.Printing.Ixvono;
using Fit.ZenmeNix.Data;
using NLog;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono
{
    /// <summary>
    /// Prints queued pages on IXVONO printers, matching each page to a printer by serial number and
    /// later checking the printer counter to mark pages printed or not.
    /// </summary>
    public class IxvonoPrintQueuePagePrinter : PrintQueuePagePrinter
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IxvonoService ixvonoService;
        private readonly IPrintQueuePagePrinterContext context;
        private readonly FlexyPageComposer composer;
        public IxvonoPrintQueuePagePrinter(IxvonoService ixvonoService, IxvonoSystemOptions systemOptions, IDatabaseContext databaseContext, IPrintQueuePagePrinterContext context, FlexyPageComposer composer)
        {
            this.ixvonoService = ixvonoService;
            this.context = context;
            this.composer = composer;
        }

        public override async Task PrintNextPages(List<PrinterQueueDocumentPage> pages, CatalogData catalog)
        {
            // Printers are fetched once per call, and each page group is matched to one of them by
            // serial number, ignoring case.
            IEnumerable<IxvonoPrinter> printers = this.ixvonoService.GetPrinters();
            foreach (var byPrinterId in pages.GroupBy(x => x.PrinterId))
            {
                List<IxvonoPrinter.PrintImage> printImages = new();
                var printer = printers.FirstOrDefault(x => x.SerialNo.SafeEquals(byPrinterId.Key, StringComparison.OrdinalIgnoreCase));
                if (printer != null)
                {
                    foreach (var page in byPrinterId)
                    {
                        // Single throws if no output profile, or more than one, has this id, and
                        // the exception ends the whole call, including any groups not yet printed.
                        var outputProfile = catalog.OutputProfiles.Single(x => x.Id == page.OutputProfileId);
                        var outputProfileFile = outputProfile.GetColorProfileFile(page.OutputProfileOptions);
                        var outputProfileOptionsMap = outputProfile.MapOptions<IxvonoOptionsMap>(page.OutputProfileOptions);
                        // Duplex is true only when the print sides id equals "Duplex", ignoring
                        // case. A missing flip mode becomes "Auto", and missing crease lines stay
                        // null. Compose is a delegate, so the page file is composed only when the
                        // printer invokes it.
                        printImages.Add(new()
                        {
                            Id = page.Id,
                            Dpi = outputProfileOptionsMap.Resolution.Dpi,
                            Duplex = outputProfileOptionsMap.PrintSides.Id.SafeEquals("Duplex", StringComparison.OrdinalIgnoreCase),
                            DuplexFlipMode = outputProfileOptionsMap.DuplexFlipMode?.Id ?? "Auto",
                            Compose = async () => await composer.Compose(catalog, page.OrderId, page.FlexyPageFileName, outputProfileFile),
                            MediaSize = outputProfileOptionsMap.MediaSize.Id,
                            OvercoatFinish = outputProfileOptionsMap.OvercoatFinish.Id,
                            CreaseLines = outputProfileOptionsMap.CreaseLines?.Value,
                        });
                    }
                    if (printImages.Count > 0)
                    {
                        // Printing stays allocated on the service only for the Print call, and the
                        // finally block releases it even when Print throws.
                        this.ixvonoService.AllocatePrinting(true);
                        try
                        {
                            IEnumerable<IxvonoPrinter.PrintedImage> printedImages = await printer.Print(printImages);
                            foreach (var printedImage in printedImages)
                            {
                                // Only images the printer returns move to SentToThePrinter, each
                                // with the counter value it should reach once printed. Any other
                                // page keeps its status.
                                this.context.SetStatus(printedImage.Id, printedImage.ExpectedCounterP, PrinterQueueDocumentPageStatus.SentToThePrinter);
                            }
                        }
                        finally
                        {
                            this.ixvonoService.AllocatePrinting(false);
                        }
                    }
                }
                else
                {
                    // When no printer has this serial number, its pages are only logged and keep
                    // their status.
                    logger.Info(byPrinterId.Key + " non trovata");
                }
            }
        }

        public override Task VerifyPrintedStatus(List<PrinterQueueDocumentPage> pages)
        {
            IEnumerable<IxvonoPrinter> printers = this.ixvonoService.GetPrinters();
            foreach (var byPrinterId in pages.GroupBy(x => x.PrinterId).ToList())
            {
                var printer = printers.FirstOrDefault(x => x.SerialNo.SafeEquals(byPrinterId.Key, StringComparison.OrdinalIgnoreCase));
                if (printer != null)
                {
                    var actualCounterP = printer.GetCounterP();

                    // notPrinted becomes true when the counter reads 0 or the printer is
                    // unavailable. It decides what happens to pages whose expected counter hasn't
                    // been reached yet.
                    bool notPrinted = false;
                    if (actualCounterP == 0)
                    {
                        notPrinted = true;
                        logger.Info($"{nameof(actualCounterP)} == {actualCounterP} => SetStatus: NotPrinted");
                    }
                    if (!printer.IsAvailable)
                    {
                        notPrinted = true;
                        logger.Info($"!{nameof(printer)}.{nameof(printer.IsAvailable)} => SetStatus: NotPrinted");
                    }

                    foreach (var page in byPrinterId.ToList())
                    {
                        // Pages with no long in Tag are skipped. Example: with an expected value
                        // of 120, a counter of 125 gives Printed. A counter of 110 on an
                        // unavailable printer gives NotPrinted, while 110 on an available printer
                        // leaves the page unchanged.
                        if (page.Tag is long expectedCounterP)
                        {
                            if (actualCounterP >= expectedCounterP)
                            {
                                logger.Info(page.Id + ": Printed");
                                this.context.SetStatus(page.Id, null, PrinterQueueDocumentPageStatus.Printed);
                            }
                            else if (notPrinted)
                            {
                                logger.Info(page.Id + ": NotPrinted");
                                this.context.SetStatus(page.Id, null, PrinterQueueDocumentPageStatus.NotPrinted);
                            }
                        }
                    }

                    // This runs for every matched printer after its pages are updated, passing on
                    // what this check found.
                    printer.VerifyPrinterRestart(notPrinted);
                }
                else
                {
                    logger.Info($"Stampante non presente => SetStatus: NotPrinted");
                    // With no matching printer, only pages still in SentToThePrinter become
                    // NotPrinted.
                    foreach (var page in byPrinterId.ToList())
                    {
                        if (page.Status == PrinterQueueDocumentPageStatus.SentToThePrinter)
                        {
                            logger.Info(page.Id + ": NotPrinted");
                            this.context.SetStatus(page.Id, null, PrinterQueueDocumentPageStatus.NotPrinted);
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }

        public override Task VerifyPrinterRestart(string printerId)
        {
            IEnumerable<IxvonoPrinter> printers = this.ixvonoService.GetPrinters();
            // Unknown serial numbers are ignored. A matched printer gets the restart check with
            // false, not with the result of a counter check.
            var printer = printers.FirstOrDefault(x => x.SerialNo.SafeEquals(printerId, StringComparison.OrdinalIgnoreCase));
            if (printer != null)
            {
                printer.VerifyPrinterRestart(false);
            }

            return Task.CompletedTask;
        }
    }
}
