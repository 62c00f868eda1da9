/*
 * Order mode runs the connected-printer check first, which shows its message only when no printer
 * is listed, then the main step.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class OrderModeFlow : Flow {

    // Overrides

    public override IEnumerable<Step> GetSteps(AppFacade facade) {

        // Check for connected printers
        yield return new VerifyConnectedPrintersStep();

        // Main step
        yield return new OrderModeStep();
    }
}
