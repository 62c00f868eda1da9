/*
 * Opens the orders dialog as an overlay, titled with the translated "Orders" text. When the step
 * opens, it asks the order envelope processor to update the printing state once the base opening
 * work has finished.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;
using System;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class OrdersStep : DialogStep
    {
        public override DialogArgs GetDialogArgs()
        {
            var translationService = ServiceLocator.GetService<TranslationService>();

            return new DialogArgs
            {
                Title = translationService["Orders"],
                TypeName = "OrdersDialog"
            };
        }

        public override async Task OnOpening(AppFacade facade)
        {
            await base.OnOpening(facade);
            await facade.OrderEnvelopeProcessor.UpdatePrintingState();
        }
    }
}
