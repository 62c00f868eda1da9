/*
 * Shown only for photo book products, asks for a text with a counter of 40 and stores it as the
 * "PhotoBookTitle" product option.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Catalog.Entities.Products;

/// <summary>
/// A step where a title of a photo book is set.
/// </summary>
public class SetPhotoBookTitleStep : SetTextStep
{

    /// <inheritdoc />
    public override Task<bool> Display(AppFacade facade)
    {
        // Other product types skip this step.
        return Task.FromResult(OrderCreatorState.CurrentProduct is PhotoBookProduct);
    }

    protected override SetTextArgs GetSetTextArgs()
    {
        return new SetTextArgs
        {
            Title = "View.SetPhotoBookTitle.Title",
            Counter = 40,
            OnSet = async (facade, value) =>
            {
                // The entered text replaces the "PhotoBookTitle" option of the current product.
                var cco = new Dictionary<string, string>
                {
                    { "PhotoBookTitle", value },
                };
                await facade.OrderCreator.ChangeCurrentProductOptions(cco);
            },
        };
    }
}
