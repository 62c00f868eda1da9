using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;

/// <summary>
/// A media source whose connection consists of a single directory-selection step.
/// </summary>
public class SelectDirectoryMediaSource(AppFacade facade) : MediaSource
{
    public override IEnumerable<Step> GetConnectionSteps()
    {
        yield return new SelectDirectoryMediaSourceStep();
    }
}
