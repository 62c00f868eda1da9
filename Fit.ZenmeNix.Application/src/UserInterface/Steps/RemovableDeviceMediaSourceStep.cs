/*
 * A step for a removable device source that passes isConnecting to its component. While
 * connecting, moving to the next step is not supported; otherwise it is.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class RemovableDeviceMediaSourceStep : Step
    {
        private bool fIsConnecting;

        public RemovableDeviceMediaSourceStep(bool isConnecting)
        {
            fIsConnecting = isConnecting;
        }

        public override object GetComponentArgs()
        {
            return new { isConnecting = fIsConnecting };
        }

        public override bool SupportsNextStep()
        {
            return !fIsConnecting;
        }
    }
}
