/*
 * Flow for bringing in a new media source: select it, disconnect the previous one, connect,
 * confirm, add its media directory, then auto-select files.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class AddMediaSourceFlow : Flow {
    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new SelectMediaSourceStep();
        yield return new DisconnectPreviousMediaSourceStep();
        yield return new ConnectOrDisconnectMediaSourceStep(mediaSource: null, connect: true);
        yield return new ConfirmMediaSourceStep();
        yield return new AddMediaDirectoryStep();
        yield return new AutoSelectFilesStep();
    }
}
