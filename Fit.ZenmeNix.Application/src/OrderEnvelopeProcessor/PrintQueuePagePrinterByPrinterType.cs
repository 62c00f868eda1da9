/*
 * Runs a background loop, launched once per instance, that polls a single printer type and printer
 * id about once a second. Each pass first checks pages already sent to the printer, or checks for
 * a printer restart when none are pending, and then sends NotPrinted pages. The page printer is
 * resolved from the service provider by the type name string each pass, so that name must resolve
 * to a registered type deriving from PrintQueuePagePrinter. After each verification or print pass,
 * the order envelope processor's printing state is refreshed.
 */
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.Flazor;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderEnvelopeProcessor;

/// <summary>
/// Keeps one background polling loop per grain activation that moves pages for a single printer
/// type and printer id through SentToThePrinter and NotPrinted.
/// </summary>
public class PrintQueuePagePrinterByPrinterType : FlazorGrain, IPrintQueuePagePrinterByPrinterType
{
	private AppFacade appFacade;
	private IDatabaseContext databaseContext;
	private IServiceProvider serviceProvider;
	/// <summary>
	/// Prevents a second loop from starting when Start is called again; the loop has no exit and
	/// keeps running once launched.
	/// </summary>
	private bool started = false;

	public PrintQueuePagePrinterByPrinterType(AppFacade facade, IDatabaseContext databaseContext, IServiceProvider sp)
	{
		this.appFacade = facade;
		this.databaseContext = databaseContext;
		this.serviceProvider = sp;
	}

	Task IPrintQueuePagePrinterByPrinterType.Start(string printQueuePagePrinterType, string printerId)
	{
		// The logger is named by the printer id, so each printer's entries are grouped together.
		var logger = LogManager.GetLogger(printerId);
		if (!started)
		{
			// The task is discarded, so Start returns at once while polling continues in the
			// background.
			var _ = Task.Run(async () =>
			{
				// Pages left sent by an interrupted run go back to NotPrinted before
				// polling begins, so the loop sends them again.
				try
				{
					this.ResetSentPrints(printQueuePagePrinterType, printerId);
				}
				catch (Exception ex)
				{
					NLog.LogManager.GetCurrentClassLogger().Error(ex);
				}

				while (true)
				{
					try
					{
						// This is resolved again on each pass; if it fails, the exception is
						// logged and the next pass tries again after the delay.
						var printQueuePagePrinter = (PrintQueuePagePrinter)serviceProvider.GetService(Type.GetType(printQueuePagePrinterType));
						var printerQueueCollection = this.databaseContext.Database.GetCollection<PrinterQueueDocumentPage>();

						var sentPages = printerQueueCollection.Find(x =>
						x.PrintQueuePagePrinterType == printQueuePagePrinterType &&
						x.PrinterId == printerId &&
						x.Status == PrinterQueueDocumentPageStatus.SentToThePrinter).ToList();

						if (sentPages.Count > 0)
						{
							logger.Info("VerifyPrintedStatus");
							await printQueuePagePrinter.VerifyPrintedStatus(sentPages);
							sentPages.ForEach(x =>
							{
								logger.Info(JsonConvert.SerializeObject(x));
							});
							await this.appFacade.OrderEnvelopeProcessor.UpdatePrintingState();
						}
						else
						{
							// Runs only when no pages are awaiting confirmation.
							await printQueuePagePrinter.VerifyPrinterRestart(printerId);
						}

						printerQueueCollection = this.databaseContext.Database.GetCollection<PrinterQueueDocumentPage>();
						// This query runs after verification, so it sees the page statuses as they
						// stand after this pass.
						var pagesToPrint = printerQueueCollection.Find(x =>
						x.PrintQueuePagePrinterType == printQueuePagePrinterType &&
						x.PrinterId == printerId &&
						x.Status == PrinterQueueDocumentPageStatus.NotPrinted).ToList();

						if (pagesToPrint.Count > 0)
						{
							var catalogData = await appFacade.GetState<CatalogData>();

							// Without catalog data or output profiles, pending pages stay
							// NotPrinted and are picked up again on the next pass.
							if (catalogData != null && catalogData.OutputProfiles.Count > 0)
							{
								logger.Info("PrintNextPages");
								pagesToPrint.ForEach(x =>
								{
									logger.Info(JsonConvert.SerializeObject(x));
								});
								await printQueuePagePrinter.PrintNextPages(pagesToPrint, catalogData);
								await this.appFacade.OrderEnvelopeProcessor.UpdatePrintingState();
							}
						}
					}
					catch (Exception ex)
					{
						NLog.LogManager.GetCurrentClassLogger().Error(ex);
					}

					// The delay follows both successful and failed passes, so a repeated error is
					// logged at most about once a second.
					await Task.Delay(1000);
				}
			});

			started = true;
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Each matching page is written back on its own; when none match, nothing is updated.
	/// </summary>
	private void ResetSentPrints(string printQueuePagePrinterType, string printerId)
	{
		var printQueuePagePrinter = (PrintQueuePagePrinter)serviceProvider.GetService(Type.GetType(printQueuePagePrinterType));
		var printerQueueCollection = this.databaseContext.Database.GetCollection<PrinterQueueDocumentPage>();

		var pagesToPrint = printerQueueCollection.Find(x =>
		x.PrintQueuePagePrinterType == printQueuePagePrinterType &&
		x.PrinterId == printerId &&
		x.Status == PrinterQueueDocumentPageStatus.SentToThePrinter).ToList();

		foreach (var pageToPrint in pagesToPrint)
		{
			pageToPrint.Status = PrinterQueueDocumentPageStatus.NotPrinted;
			printerQueueCollection.Update(pageToPrint);
		}
	}
}
