/*
 * Builds the steps for leaving an order. Loading media files is always cancelled first, only the
 * Cancel reason also disconnects the media source, and Abort and Timeout stop there. Closing
 * clears the previously selected media source from state.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class CancelOrderFlow : Flow {
    private Reason _reason;

    public enum Reason { Cancel, Abort, Timeout, };

    public CancelOrderFlow(Reason reason) {
        _reason = reason;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new CancelLoadingMediaFilesStep();
        switch (_reason) {
            case Reason.Cancel:
                yield return new ConnectOrDisconnectMediaSourceStep(mediaSource: null, connect: false);
                // Falls through to the Abort branch, which just ends the sequence.
                goto case Reason.Abort;
            case Reason.Abort:
            case Reason.Timeout:
                yield break;
            default:
                throw new NotSupportedException();
        }
    }

    public override async Task OnClosing(AppFacade facade) {
        await facade.ChangeState<State>(fState => fState with { PreviousSelectedMediaSource = null });
    }

}
