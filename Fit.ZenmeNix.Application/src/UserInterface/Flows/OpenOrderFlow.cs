/*
 * Opens an existing order by id and then shows the cart. OnOpening reads the output profile
 * availability, resets the order creator and reloads the catalog. It then copies that earlier
 * value into the order creator state.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class OpenOrderFlow : Flow {
    private string _orderId;

    public OpenOrderFlow(string orderId) {
        _orderId = orderId;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new OpenOrderStep(_orderId);
        yield return new CartStep();
    }

    public override async Task OnOpening(AppFacade facade) {

        var outputProfileAvailability = await facade.GetState<OutputProfileAvailability>();

        await facade.OrderCreator.Reset();

        await facade.OrderCreator.ReloadCatalog();

        await facade.ChangeState<OrderCreator.State>(fState => fState with { OutputProfileAvailability = outputProfileAvailability });
    }
}
