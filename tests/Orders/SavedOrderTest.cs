/*
 * Saves an order from the cart under a name, reopens it from the orders dialog into the cart, and
 * prints it from there. The first step checks the stored order. The second checks that the
 * reopened cart holds the same page keys. The last waits for the print queue and the virtual
 * printer's sheets. Each step waits on application state before the next click.
 */
using Bunit;
using Fit.Test.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Orders;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Orders;

/// <summary>
/// An order saved from the cart, listed by the orders dialog, opened again into the cart and
/// printed from there.
/// </summary>
[Collection(nameof(KioskApp))]
public class SavedOrderTest
{
    [Fact]
    public async Task ASavedOrderOpensFromTheOrdersDialogWithItsPagesAndPrints()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        // The keys are sorted so the comparison after the reopen does not depend on dictionary
        // order.
        var pages = (await PrintOrder.ToPages(app, page)).OrderPages.Keys.Order().ToList();
        await PrintOrder.Confirm(app, page, "Save", "Jones");
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is SelectProductStep);
        // Single holds because a new KioskApp clears the database's data first, so the saved order
        // is the only one.
        var order = app.Services.GetRequiredService<IDatabaseContext>().Database.GetCollection<Order>().FindAll().Single();
        Assert.Equal(("Jones", OrderProcessStatus.Completed), (order.Name, order.ProcessStatus));

        // Button 4 of the first order's row is edit.
        await Queue.Click(await Queue.OpenOrders(page, "Not printed"), 4);
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is CartStep);
        Assert.Equal(pages, (await app.Facade.GetState<OrderCreatorState>()).OrderPages.Keys.Order());

        await PrintOrder.Click(page, "button", "Print");
        // Printing from the cart asks for the name again.
        page.WaitForElement(".mud-dialog input").Change("Jones");
        await PrintOrder.Click(page, "button", "OK");
        // Printing gets a longer wait than the default 60 seconds.
        await app.WaitFor<UserInterfaceState>(_ => Queue.Pages(app, PrinterQueueDocumentPageStatus.Printed) == 2, 120);
        Assert.Equal(2, Queue.Sheets(app));
    }
}
