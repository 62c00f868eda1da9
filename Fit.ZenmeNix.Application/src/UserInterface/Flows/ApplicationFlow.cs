using Fit.ZenmeNix.Application.UserInterface.Steps;
using NLog;
using System.Text.Json;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

/// <summary>
/// Printers are woken before the firmware check, so the update sees their current state.
/// </summary>
public class ApplicationFlow : Flow {

    // Overrides

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new WakeUpPrintersStep();
        yield return new UpdateFirmwareStep();
        yield return new ExecuteApplicationStep();
    }

    // Abstract methods

    public override async Task OnOpening(AppFacade facade) {

        // Remove server protection
        facade.Operations.ApplyProtection(false);

        // Install fonts when these are missing
        await facade.Operations.InstallFontsOnMacOS();

        // Delete old log files
        try {
            // Purging failures are only logged so startup continues.
            await facade.Operations.PurgeLogs();
        } catch (Exception ex) {
            LogManager.GetCurrentClassLogger().Error(ex);
        }

        // Delete old orders
        try {
            await facade.Operations.PurgeOrders();
        } catch (Exception ex) {
            LogManager.GetCurrentClassLogger().Error(ex);
        }

        // Hot folder
        await facade.OrderEnvelopeProcessor.Start();

        // Monitor printers for maintenance
        await facade.PrinterMonitor.Start();

    }

}
