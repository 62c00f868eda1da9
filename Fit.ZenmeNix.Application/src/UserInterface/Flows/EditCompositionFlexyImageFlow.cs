/*
 * Opens the flexy image editor. Before its single step, OnOpening selects the given flexy page
 * item and then promotes the selected files, in that order.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class EditCompositionFlexyImageFlow : Flow {
    private string _flexyPageItemId;

    public EditCompositionFlexyImageFlow(string flexyPageItemId) {
        _flexyPageItemId = flexyPageItemId;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new EditCompositionFlexyImageStep();
    }

    public override async Task OnOpening(AppFacade facade) {
        await facade.OrderCreator.SelectFlexyPageItem(_flexyPageItemId);
        await facade.OrderCreator.PromoteSelectedFiles();
    }


}
