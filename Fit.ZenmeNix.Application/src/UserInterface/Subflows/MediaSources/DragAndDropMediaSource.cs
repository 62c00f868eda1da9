/*
 * A media source whose files are dropped into a new subdirectory of the receiving-files directory.
 * The drop step and the loader step share that one directory, and AutoSelect is on.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using System.IO;

namespace Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;

public class DragAndDropMediaSource(AppFacade facade) : MediaSource
{
    public override bool AutoSelect => true;

    public override IEnumerable<Step> GetConnectionSteps()
    {
        // Because this is an iterator, this call runs on first enumeration rather than when the
        // method is called. It calls IdGenerator.GenerateId again on every enumeration.
        DirectoryInfo destinationDir =
            facade.FileSystem.ReceivingFilesDirectory.GetChildDirectory(
                IdGenerator.GenerateId(), true);

        yield return new DragAndDropMediaSourceStep(destinationDir);

        yield return new AddFileSystemMediaDirectoryLoaderStep(destinationDir);
    }
}
