/*
 * Supplies the shared product selection steps: one product step followed by exactly twenty option
 * steps with indices 0 to 19.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public static class FlowHelper {
    public static IEnumerable<Step> GetSelectProductSteps() {

        // Select a Workflow Product
        yield return new SelectProductStep();

        // Select Workflow Product Options
        for (var stepIndex = 0; stepIndex != 20; ++stepIndex)
            yield return new SelectWorkflowProductOptionStep(stepIndex);
    }
}
