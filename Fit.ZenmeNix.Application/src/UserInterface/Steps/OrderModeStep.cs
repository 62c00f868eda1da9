/*
 * Chains the order-mode flows under the key "CreateOrder". The result of each finished flow picks
 * the next one, so the chain keeps running until a flow does not complete.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class OrderModeStep : ExecuteFlowStep<object>
    {
        public OrderModeStep() : base("CreateOrder") { }

        protected override Flow GetNextFlowByResult(object result)
        {
            Flow flow;
            // String results map to saving, processing or one of three cancel reasons; an unknown
            // string starts a new order.
            if (result is string @string)
            {
                flow = @string switch
                {
                    "Save" => new ConfirmOrderFlow(ConfirmOrderFlow.Mode.Save),
                    "Process" => new ConfirmOrderFlow(ConfirmOrderFlow.Mode.SaveAndProcess),
                    "Cancel" => new CancelOrderFlow(CancelOrderFlow.Reason.Cancel),
                    "Abort" => new CancelOrderFlow(CancelOrderFlow.Reason.Abort),
                    "Timeout" => new CancelOrderFlow(CancelOrderFlow.Reason.Timeout),
                    _ => new CreateOrderFlow(),
                };
            }
            else if (result is FlowKeys.CreateOrder.Results.OpenOrderResult openOrderResult)
            {
                // An open-order result carries the id of the order to load.
                flow = new OpenOrderFlow(openOrderResult.OrderId);
            }
            else
            {
                // The first pass, whose result is null, and any result of another type start a new
                // order.
                flow = new CreateOrderFlow();
            }
            return flow;
        }
    }
}
