/*
 * Asks the order creator to create a composition and then moves to the next step. The step is not
 * shown when stepping back.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class CreateCompositionStep : GoingForwardExecuteTaskStep
    {
        protected override async Task DoExecute(AppFacade facade)
        {
            await facade.OrderCreator.CreateComposition();
        }
    }
}
