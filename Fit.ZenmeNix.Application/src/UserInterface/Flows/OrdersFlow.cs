/*
 * Flow consisting of a single step, the orders view, and nothing else.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class OrdersFlow : Flow {
    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new OrdersStep();
    }
}
