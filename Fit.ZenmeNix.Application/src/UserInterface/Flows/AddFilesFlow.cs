/*
 * Flow whose single step is file selection with isAddingFiles set to false.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class AddFilesFlow : Flow {
    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new SelectFilesStep(isAddingFiles: false);
    }
}
