/*
 * A plain step that differs from the base only in having step control turned off.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class PrintingOrderStep : Step
    {
        public override bool SupportsStepControl()
        {
            return false;
        }
    }
}
