/*
 * Base for steps that chain flows. It opens a flow under a fixed key, and each time that flow
 * completes it casts the flow's result to TResult and opens the flow the subclass picks for it.
 */
using Fit.ZenmeNix.Application.UserInterface;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public abstract class ExecuteFlowStep<TResult> : ExecuteTaskStep
    {
        private string fFlowKey;

        protected ExecuteFlowStep(string flowKey)
        {
            fFlowKey = flowKey;
        }

        protected override Task Execute(AppFacade facade)
        {
            async Task ExecuteFlow(TResult result)
            {
                var flow = GetNextFlowByResult(result);
                await facade.UserInterface.OpenFlow(flow, fFlowKey, async (response) =>
                {
                    if (response.Completed)
                    {
                        // Recursion through the callback keeps the chain going; a flow that does
                        // not complete ends it.
                        await ExecuteFlow((TResult)response.Result);
                    }
                });
            }

            // The chain starts with default(TResult), which is null for reference types.
            return ExecuteFlow(default(TResult));
        }

        protected abstract Flow GetNextFlowByResult(TResult result);
    }
}
