using Bunit;
using Fit.Test.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using MudBlazor;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Orders;

/// <summary>
/// A printer in error, as the printer monitor reads it: its chip shows the error, and the print
/// queue keeps its pages until the error is gone.
/// </summary>
[Collection(nameof(KioskApp))]
public class PrinterErrorTest
{
    [Fact]
    public async Task APrinterInErrorGetsNoPageUntilTheErrorIsGone()
    {
        await using var app = new KioskApp();
        Queue.PrinterError(app, true);
        var page = app.Render();
        await PrintOrder.ToPages(app, page);
        await PrintOrder.Confirm(app, page, "Print", "Smith");

        page.WaitForAssertion(() => Assert.Equal(Color.Error, page.FindComponent<PrintersMonitorPart>().FindComponent<MudChip<bool>>().Instance.Color), TimeSpan.FromSeconds(60));
        await app.WaitFor<UserInterfaceState>(_ => Queue.Pages(app, PrinterQueueDocumentPageStatus.NotPrinted) == 2);
        // The queue tries the printer once a second.
        await Task.Delay(3000);
        Assert.Equal((2, 0), (Queue.Pages(app, PrinterQueueDocumentPageStatus.NotPrinted), Queue.Sheets(app)));

        Queue.PrinterError(app, false);
        await app.WaitFor<UserInterfaceState>(_ => Queue.Pages(app, PrinterQueueDocumentPageStatus.Printed) == 2, 120);
        Assert.Equal(2, Queue.Sheets(app));
    }
}
