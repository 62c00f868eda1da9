/*
 * Runs the media-source selection as a nested flow stacked above the current one. The callback
 * then moves the outer flow forward when the nested flow completed, or back when it was cancelled.
 */
using Fit.ZenmeNix.Application.UserInterface.Flows;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class AddMediaSourceStep : ExecuteTaskStep
{
    protected override Task Execute(AppFacade facade)
    {
        AddMediaSourceFlow innerFlow = new();

        // A null key means the nested flow is not targeted by key, so it closes when the grain's
        // navigation walks off either end.
        return facade.UserInterface.OpenFlow(innerFlow, null, (FlowResponse response) =>
        {
            if (response.Completed)
            {
                facade.UserInterface.NextStep();
            }
            else
            {
                facade.UserInterface.PreviousStep();
            }
        });
    }
}
