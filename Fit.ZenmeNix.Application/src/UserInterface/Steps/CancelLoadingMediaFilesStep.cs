/*
 * A forward-only task step that asks the order creator to stop loading media files.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class CancelLoadingMediaFilesStep : GoingForwardExecuteTaskStep
{
    protected override async Task DoExecute(AppFacade facade)
    {
        await facade.OrderCreator.StopLoadingMediaFiles();
    }
}
