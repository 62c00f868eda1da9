/*
 * A media source for an already known directory; connecting it only installs a file-system loader
 * for that directory.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;
using System.IO;

namespace Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;

public class DirectoryMediaSource(DirectoryInfo directory) : MediaSource
{
    public override IEnumerable<Step> GetConnectionSteps()
    {
        yield return new AddFileSystemMediaDirectoryLoaderStep(directory);
    }
}
