/*
 * Confirms an order. The flow confirms the loading of media files, disconnects the media source,
 * and then confirms the order in the chosen mode. A printing step is added only for
 * SaveAndProcess, and the order is reset last.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class ConfirmOrderFlow : Flow {
    private Mode _mode;

    public enum Mode { Save, SaveAndProcess, }

    public ConfirmOrderFlow(Mode mode) {
        _mode = mode;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new ConfirmLoadingMediaFilesStep();
        yield return new ConnectOrDisconnectMediaSourceStep(mediaSource: null, connect: false);
        switch (_mode) {
            case Mode.Save:
                yield return new ConfirmOrderStep(ConfirmOrderStep.Mode.Save);
                break;
            case Mode.SaveAndProcess:
                yield return new ConfirmOrderStep(ConfirmOrderStep.Mode.SaveAndProcess);
                yield return new PrintingOrderStep();
                break;
            default:
                // Hit only for an undefined Mode value, after the first two steps were already
                // yielded.
                throw new NotSupportedException();
        }
        yield return new ResetOrderStep();
    }

}
