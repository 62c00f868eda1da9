/*
 * A forward-only task step that takes the loader already selected in the interface state. It
 * registers the loader with the order creator, then switches to it by its Id.
 */
using Fit.ZenmeNix.Application.OrderCreator;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class AddMediaDirectoryStep : GoingForwardExecuteTaskStep
{
    protected override async Task DoExecute(AppFacade facade)
    {
        MediaDirectoryLoader loader = (await facade.GetState<State>()).SelectedMediaDirectoryLoader;
        await facade.OrderCreator.AddDirectory(loader);
        // The directory must be added first so that ChangeDirectory can find it by loader.Id.
        await facade.OrderCreator.ChangeDirectory(loader.Id);
    }
}
