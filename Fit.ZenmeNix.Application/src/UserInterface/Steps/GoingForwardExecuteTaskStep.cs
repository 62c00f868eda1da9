/*
 * Base for task steps that only move forward: Execute runs the subclass's DoExecute and then
 * advances. Both members are sealed, and the step is not shown when stepping back.
 */
using Fit.ZenmeNix.Application.UserInterface;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public abstract class GoingForwardExecuteTaskStep : ExecuteTaskStep
    {
        public sealed override Task<bool> DisplayGoingBackward(AppFacade facade)
        {
            return Task.FromResult(false);
        }

        protected sealed override async Task Execute(AppFacade facade)
        {
            await DoExecute(facade);
            // An exception thrown by DoExecute skips this call, so the flow does not advance.
            await facade.UserInterface.NextStep();
        }

        protected abstract Task DoExecute(AppFacade facade);
    }
}
