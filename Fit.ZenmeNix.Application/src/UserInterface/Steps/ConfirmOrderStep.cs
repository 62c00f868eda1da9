/*
 * Saves the current order through the order creator and then moves forward. The mode given at
 * construction decides whether the order is also processed.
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
    public class ConfirmOrderStep : GoingForwardExecuteTaskStep
    {
        private Mode fMode;

        public ConfirmOrderStep(Mode mode)
        {
            fMode = mode;
        }

        protected override async Task DoExecute(AppFacade facade)
        {
            // Save passes false to the order creator, and SaveAndProcess passes true.
            if (fMode == Mode.Save)
            {
                await facade.OrderCreator.Save(false);
            }
            else if (fMode == Mode.SaveAndProcess)
            {
                await facade.OrderCreator.Save(true);
                // After a save with processing, the step holds for 2000 ms before it advances.
                await Task.Delay(2000);
            }
        }

        public enum Mode
        {
            Save,
            SaveAndProcess
        }
    }
}
