/*
 * A step with no forward navigation, so it ends a flow's forward path.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class CartStep : Step
{
    public override bool SupportsNextStep()
    {
        return false;
    }
}
