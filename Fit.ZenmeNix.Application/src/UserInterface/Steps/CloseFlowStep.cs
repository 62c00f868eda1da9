/*
 * A task step that closes the flow with the given key and completes it with the given result.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class CloseFlowStep(string flowKey, object result) : ExecuteTaskStep
{
    protected override Task Execute(AppFacade facade)
    {
        return facade.UserInterface.CloseFlow(flowKey, result);
    }
}
