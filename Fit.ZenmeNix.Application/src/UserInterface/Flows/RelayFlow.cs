namespace Fit.ZenmeNix.Application.UserInterface.Flows;

/// <summary>
/// A simple flow that just relays a number of predefined steps.
/// </summary>
public class RelayFlow : Flow {
    private Step[] _steps;

    public RelayFlow(params Step[] steps) {
        _steps = steps;
    }

    /// <summary>
    /// Returns the array as passed, so later changes to the caller's array show through.
    /// </summary>
    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        return _steps;
    }
}
