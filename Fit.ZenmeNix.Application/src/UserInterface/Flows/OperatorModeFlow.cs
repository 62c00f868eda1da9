/*
 * Flow with no steps; GetSteps returns an empty collection.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class OperatorModeFlow : Flow {
    public override IEnumerable<Step> GetSteps(AppFacade facade) => [];
}
