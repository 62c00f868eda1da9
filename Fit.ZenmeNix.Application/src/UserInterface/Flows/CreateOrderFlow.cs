using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class CreateOrderFlow : Flow {

    // Overrides

    public override IEnumerable<Step> GetSteps(AppFacade facade) {

        // Select Workflow Product and Workflow Product Options
        foreach (var step in FlowHelper.GetSelectProductSteps())
            yield return step;

        // Select a media
        yield return new AddMediaSourceStep();

        // Open files
        yield return new SelectFilesStep(isAddingFiles: false);

        // Re-order pages
        yield return new SortFilesStep();

        // Select number of pages
        yield return new SelectNumberOfPagesStep();

        // Input the photobook title
        yield return new SetPhotoBookTitleStep();

        // Create composition
        yield return new CreateCompositionStep();

        // Edit composition
        yield return new EditProductStep();

        // Show cart view
        yield return new CartStep();

        // Close create order flow
        yield return new CloseFlowStep("CreateOrder", "Process");
    }

    /// <summary>
    /// Availability is read before Reset so it can be copied into the freshly reset order state.
    /// </summary>
    public override async Task OnOpening(AppFacade facade) {

        var outputProfileAvailability = await facade.GetState<OutputProfileAvailability>();

        await facade.OrderCreator.Reset();

        await facade.OrderCreator.ReloadCatalog();

        await facade.ChangeState<OrderCreator.State>(fState => fState with { OutputProfileAvailability = outputProfileAvailability });
    }

}
