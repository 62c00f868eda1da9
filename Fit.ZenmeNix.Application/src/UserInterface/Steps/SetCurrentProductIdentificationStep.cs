/*
 * When going forward, makes the product, its options, composition and page from a given
 * ProductIdentification current in the order creator state, and resets the selected flexy page
 * item and the single-photo variant flag.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Utils;
using OrderCreator;

/// <summary>
/// A step where current product identification is set.
/// </summary>
public class SetCurrentProductIdentificationStep : GoingForwardExecuteTaskStep
{
    /// <summary>
    /// Supplied by the constructor and applied each time the step executes.
    /// </summary>
    private ProductIdentification productIdentification;

    public SetCurrentProductIdentificationStep(ProductIdentification productIdentification)
    {
        this.productIdentification = productIdentification;
    }

    /// <inheritdoc />
    protected override async Task DoExecute(AppFacade facade)
    {
        // All fields change in one ChangeState call; SetItem replaces only this product's options,
        // and the current page is the one with the lowest Position when a composition id is set,
        // otherwise null.
        await facade.ChangeState<OrderCreator.State>(fState => fState with
        {
            CurrentProduct = productIdentification.Product,
            CurrentProductOptions = fState.CurrentProductOptions.SetItem(productIdentification.Product, productIdentification.ProductOptions.ToDictionary().ToImmutableDictionary()),
            CurrentOrderCompositionId = productIdentification.OrderCompositionId,
            CurrentOrderPageId = productIdentification.OrderCompositionId.HasContent() ? fState.GetOrderPages(productIdentification).OrderBy(x => x.Position).First().Id : null,
            SelectedFlexyPageItemId = string.Empty,
            ShowAllSinglePhotoProductVariants = false,
        });
    }
}
