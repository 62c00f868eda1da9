/*
 * Resets the order creator and then the user interface's order, in that order, and then moves to
 * the next step.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class ResetOrderStep : GoingForwardExecuteTaskStep
    {
        protected override async Task DoExecute(AppFacade facade)
        {
            await facade.OrderCreator.Reset();
            await facade.UserInterface.ResetOrder();
        }
    }
}
