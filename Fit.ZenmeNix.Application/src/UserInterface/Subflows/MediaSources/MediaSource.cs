/*
 * Base for a place that media can come from, described by its connection steps and disconnection
 * steps, both empty by default.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;

public abstract class MediaSource
{
    public virtual bool AutoSelect { get; } = false;
    
    /// <summary>
    /// Enumerates the disconnection steps on every read, and is true only when an override yields
    /// at least one step.
    /// </summary>
    public bool RequiresDisconnection => GetDisconnectionSteps().Any();

    public virtual IEnumerable<Step> GetConnectionSteps()
    {
        yield break;
    }

    public virtual IEnumerable<Step> GetDisconnectionSteps()
    {
        yield break;
    }
}
