/*
 * Takes an order of prints to its pages, cancels it and confirms, then checks that the interface
 * is back at product selection with no order pages in the state and no Order in the database.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Orders;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Flows;

[Collection(nameof(KioskApp))]
public class PrintOrderCancelTest
{
    [Fact]
    public async Task CancellingAnOrderOfPrintsLeavesNoOrderAndStartsAgainAtTheProducts()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        await PrintOrder.ToPages(app, page);

        await PrintOrder.Click(page, "button", "Cancel order");
        // PrintOrder.Click does not await the cancel click, so the confirm dialog it opens can be
        // found and answered here.
        await PrintOrder.Click(page, "button", "Yes");

        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is SelectProductStep);
        Assert.Empty((await app.Facade.GetState<OrderCreatorState>()).OrderPages);
        Assert.Equal(0, app.Services.GetRequiredService<IDatabaseContext>().Database.GetCollection<Order>().Count());
    }
}
