using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

/// <summary>
/// Same as creating an order without choosing media, then goes straight to editing the new
/// composition.
/// </summary>
public class AddProductFlow : Flow {

    // Overrides

    public override IEnumerable<Step> GetSteps(AppFacade facade) {

        // Select Workflow Product and Workflow Product Options
        foreach (var step in FlowHelper.GetSelectProductSteps())
            yield return step;

        // Open files
        yield return new SelectFilesStep(isAddingFiles: true);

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
    }

}
