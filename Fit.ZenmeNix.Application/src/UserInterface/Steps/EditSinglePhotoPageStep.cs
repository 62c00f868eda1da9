/*
 * Opens the EditSinglePhotoPageDialog as an overlay, titled with the translated "Edit" text from
 * the service locator's TranslationService. Only the title and type name are set, so there is no
 * confirm callback or parameters, and FullWidth stays true.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class EditSinglePhotoPageStep : DialogStep
    {
        public override EditSinglePhotoPageStep.DialogArgs GetDialogArgs()
        {
            var translationService = ServiceLocator.GetService<TranslationService>();

            return new DialogArgs
            {
                Title = translationService.Get("Edit"),
                TypeName = "EditSinglePhotoPageDialog"
            };
        }
    }
}
