using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;

/// <summary>
/// Uses the same step type for both directions: true on connection and false on disconnection.
/// Because a disconnection step exists, RequiresDisconnection is true for this source.
/// </summary>
public class RemovableDeviceMediaSource : MediaSource
{
    public override IEnumerable<Step> GetConnectionSteps()
    {
        yield return new RemovableDeviceMediaSourceStep(true);
    }

    public override IEnumerable<Step> GetDisconnectionSteps()
    {
        yield return new RemovableDeviceMediaSourceStep(false);
    }
}
