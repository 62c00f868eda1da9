/*
 * Loads the order with the given id into the order creator and then moves forward.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class OpenOrderStep : GoingForwardExecuteTaskStep
    {
        private string fOrderId;

        public OpenOrderStep(string orderId)
        {
            fOrderId = orderId;
        }

        protected override async Task DoExecute(AppFacade facade)
        {
            await facade.OrderCreator.LoadOrder(fOrderId);
            // A freshly loaded order counts as unchanged until something sets OrderIsChanged
            // again, such as EditProductStep when it is prepared.
            await facade.ChangeState<OrderCreator.State>(fState => fState with { OrderIsChanged = false });
        }
    }
}
