/*
 * A forward-only task step that wraps the given directory in a file-system loader. It stores the
 * loader as the selected media directory loader in the interface state.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using System.IO;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class AddFileSystemMediaDirectoryLoaderStep(DirectoryInfo directory) : GoingForwardExecuteTaskStep
{
    protected override async Task DoExecute(AppFacade facade)
    {
        FileSystemMediaDirectoryLoader loader = new(directory);
        await facade.UserInterface.SetMediaDirectoryLoader(loader);
    }
}
