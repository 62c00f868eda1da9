/*
 * Flow whose only step is SettingsStep; it overrides nothing but GetSteps.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class SettingsFlow : Flow {

    // Overrides

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new SettingsStep();
    }
}
