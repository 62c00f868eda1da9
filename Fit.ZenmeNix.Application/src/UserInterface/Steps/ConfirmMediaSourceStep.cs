/*
 * Copies the selected media source into PreviousSelectedMediaSource in the shared State, which
 * DisconnectPreviousMediaSourceStep reads later, and then moves forward.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class ConfirmMediaSourceStep : GoingForwardExecuteTaskStep
    {
        protected override async Task DoExecute(AppFacade facade)
        {
            await facade.ChangeState<State>(fState => fState with { PreviousSelectedMediaSource = fState.SelectedMediaSource });
        }
    }
}
