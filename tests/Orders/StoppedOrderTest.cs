using Bunit;
using Fit.Test.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Orders;
using MudBlazor;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Orders;

/// <summary>
/// A saved order sent to the print queue from the orders dialog and stopped there before its
/// printer could take it.
/// </summary>
[Collection(nameof(KioskApp))]
public class StoppedOrderTest
{
    [Fact]
    public async Task PagesStoppedInTheQueueAreNotPrinted()
    {
        await using var app = new KioskApp();
        Queue.PrinterError(app, true);
        var page = app.Render();
        await PrintOrder.ToPages(app, page);
        await PrintOrder.Confirm(app, page, "Save", "Jones");
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is SelectProductStep);

        var dialog = await Queue.OpenOrders(page, "Not printed");
        await Queue.Click(dialog, 1);
        await app.WaitFor<UserInterfaceState>(_ => Queue.Pages(app, PrinterQueueDocumentPageStatus.NotPrinted) == 2);
        // The saved order, printed whole, went through the queue as a confirmed order.
        Assert.Equal(OrderProcessStatus.Processed, app.Services.GetRequiredService<IDatabaseContext>().Database.GetCollection<Order>().FindAll().Single().ProcessStatus);
        await Queue.Click(dialog, 3);
        await app.WaitFor<UserInterfaceState>(_ => Queue.Pages(app, PrinterQueueDocumentPageStatus.Deleted) == 2);

        Queue.PrinterError(app, false);
        page.WaitForAssertion(() => Assert.Equal(Color.Success, page.FindComponent<PrintersMonitorPart>().FindComponent<MudChip<bool>>().Instance.Color), TimeSpan.FromSeconds(60));
        // The queue tries the printer once a second.
        await Task.Delay(3000);
        Assert.Equal((2, 0), (Queue.Pages(app, PrinterQueueDocumentPageStatus.Deleted), Queue.Sheets(app)));
    }
}
