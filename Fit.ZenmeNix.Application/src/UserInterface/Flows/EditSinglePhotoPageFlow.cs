/*
 * Opens the single-photo page editor. OnOpening makes the given order page current, then promotes
 * the selected files, before the one editing step runs.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class EditSinglePhotoPageFlow : Flow {
    private string _orderPageId;

    public EditSinglePhotoPageFlow(string orderPageId) {
        _orderPageId = orderPageId;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new EditSinglePhotoPageStep();
    }

    public override async Task OnOpening(AppFacade facade) {
        await facade.OrderCreator.SetCurrentPage(_orderPageId);
        await facade.OrderCreator.PromoteSelectedFiles();
    }
}
