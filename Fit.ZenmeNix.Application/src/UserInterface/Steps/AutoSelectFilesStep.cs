/*
 * A forward-only task step that adds every loaded photo to the order, but only when the selected
 * media source asks for automatic selection.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class AutoSelectFilesStep : GoingForwardExecuteTaskStep
{
    protected override async Task DoExecute(AppFacade facade)
    {
        OrderCreator.State orderCreatorState = await facade.GetState<OrderCreator.State>();
        Subflows.MediaSources.MediaSource selectedMediaSource = (await facade.GetState<State>()).SelectedMediaSource;

        // The property pattern also rejects a null source, so nothing happens when no source is
        // selected. DragAndDropMediaSource is one source that sets AutoSelect.
        if (selectedMediaSource is { AutoSelect: true })
        {
            ProductIdentification productIdentification = orderCreatorState.GetCurrentProductIdentification();

            // With a composition id the photos go into that composition; without one they are
            // added as prints of the current product.
            if (productIdentification.OrderCompositionId.HasContent())
            {
                await facade.OrderCreator.AddAllPhotosToOrderComposition(productIdentification.OrderCompositionId);
            }
            else
            {
                await facade.OrderCreator.AddAllPhotosAsPrints(productIdentification);
            }
        }
    }
}
