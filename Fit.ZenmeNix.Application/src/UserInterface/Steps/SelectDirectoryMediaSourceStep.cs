/*
 * A plain step that differs from the base only by showing as an overlay.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class SelectDirectoryMediaSourceStep : Step
    {
        public override bool IsOverlay()
        {
            return true;
        }
    }
}
