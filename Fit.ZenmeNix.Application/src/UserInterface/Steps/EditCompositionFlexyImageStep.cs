/*
 * Opens the EditCompositionFlexyImageDialog as an overlay, titled with the translation of "Edit",
 * which is looked up through the service locator. It sets no confirm callback and no parameters,
 * so FullWidth keeps its default of true.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class EditCompositionFlexyImageStep : DialogStep
    {
        public override EditCompositionFlexyImageStep.DialogArgs GetDialogArgs()
        {
            var translationService = ServiceLocator.GetService<TranslationService>();

            return new DialogArgs
            {
                Title = translationService.Get("Edit"),
                TypeName = "EditCompositionFlexyImageDialog"
            };
        }
    }
}
