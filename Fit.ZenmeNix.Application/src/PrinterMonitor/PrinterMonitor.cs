/*
 * Polls the catalog once a second, gathers the online printers of every output profile, and pushes
 * any change into the shared app state. A change updates the availability state, the order creator
 * state and this monitor's printer list. It also sets a one-time user message chosen from the
 * printers' status codes.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.Flazor;
using Newtonsoft.Json;
using NLog;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Application.PrinterMonitor;

public class PrinterMonitor : FlazorGrain, IPrinterMonitor {
    private AppFacade facade;

    public PrinterMonitor(AppFacade facade) {
        this.facade = facade;
    }

    /// <summary>
    /// Returns at once; the polling loop keeps running in the background and never ends.
    /// </summary>
    public Task Start() {
        _ = Task.Run(async () => {
            while (true) {
                try {
                    var catalogData = await this.facade.GetState<CatalogData>();
                    // Nothing is done until catalog data is in the state.
                    if (catalogData is not null) {
                        var orderCreatorState = await this.facade.GetState<OrderCreator.State>();
                        var userInterfaceState = await this.facade.GetState<UserInterface.State>();
                        var availability = orderCreatorState.OutputProfileAvailability;
                        var availabilityNew = new OutputProfileAvailability();
                        foreach (var profile in catalogData.OutputProfiles) {
                            availabilityNew.OnlinePrinters.AddRange(profile.GetOnlinePrinters());
                        }
                        // The old and new availability are compared by their JSON, so any change
                        // in content triggers the updates, and nothing is written while it stays
                        // the same.
                        if (JsonConvert.SerializeObject(availability) != JsonConvert.SerializeObject(availabilityNew)) {
                            await this.facade.ChangeState<OutputProfileAvailability>(fState => availabilityNew);
                            await this.facade.ChangeState<OrderCreator.State>(fState => fState with { OutputProfileAvailability = availabilityNew });
                            // State here resolves to this namespace's State record, which holds
                            // the online printer list.
                            await this.facade.ChangeState<State>(fState => fState with { OnlinePrinters = availabilityNew.OnlinePrinters.ToImmutableList() });
                            var oneTimeMessage = string.Empty;
                            // The last printer whose status code matches a case wins, and other
                            // codes keep the message so far; for example, paper end then trash box
                            // full gives Msg.PrinterTrashBoxFull, and no match leaves it empty.
                            foreach (var printer in availabilityNew.OnlinePrinters) {
                                oneTimeMessage = printer.StatusCode switch {
                                    "STATUS_USUALLY_PAPER_END" => "Msg.PrinterRefill",
                                    "STATUS_USUALLY_RIBBON_END" => "Msg.PrinterRefill",
                                    "STATUS_SETTING_TRASHBOX_FULL" => "Msg.PrinterTrashBoxFull",
                                    "STATUS_SETTING_DATA_ERR" => "Msg.RestartPrinter",
                                    _ => oneTimeMessage
                                };
                            }
                            // The UI state is written only when the message differs, ignoring
                            // case, from the one read before the updates.
                            if (!Fit.Base.Utils.StringUtils.SafeEquals(oneTimeMessage, userInterfaceState.OneTimeMessage, StringComparison.OrdinalIgnoreCase)) {
                                await this.facade.ChangeState<UserInterface.State>(fState => fState with { OneTimeMessage = oneTimeMessage });
                            }
                        }
                    }
                } catch (Exception ex) {
                    // A failed pass is logged and the loop goes on.
                    LogManager.GetCurrentClassLogger().Error(ex);
                } finally {
                    // The delay is in finally so every pass, failed or not, waits a second before
                    // the next.
                    await Task.Delay(1000);
                }
            }
        });
        return Task.CompletedTask;
    }
}
