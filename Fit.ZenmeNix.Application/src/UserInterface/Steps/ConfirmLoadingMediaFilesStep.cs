/*
 * Finishes loading media files and then moves forward. It stores the selected files, stops the
 * loading and consolidates what was loaded, awaiting each call in turn before the base step
 * advances.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using System;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class ConfirmLoadingMediaFilesStep : GoingForwardExecuteTaskStep
    {
        protected override async Task DoExecute(AppFacade facade)
        {
            // The selection is stored before loading is stopped, and consolidation runs only after
            // both calls have finished.
            await facade.OrderCreator.StoreSelectedMediaFiles();
            await facade.OrderCreator.StopLoadingMediaFiles();
            await facade.OrderCreator.ConsolidateLoadingMediaFiles();
        }
    }
}
