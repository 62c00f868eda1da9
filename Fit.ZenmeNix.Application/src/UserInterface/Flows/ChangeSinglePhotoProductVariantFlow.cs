/*
 * Runs one ApplyProductOptionsStep whose callback changes the options of the listed single-photo
 * order pages in place rather than duplicating them.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class ChangeSinglePhotoProductVariantFlow : Flow {
    private Product _product;
    private IDictionary<string, string> _productOptions;
    private List<string> _orderPageIds;

    public ChangeSinglePhotoProductVariantFlow(Product product, IDictionary<string, string> productOptions, List<string> orderPageIds) {
        _product = product;
        _productOptions = productOptions;
        _orderPageIds = orderPageIds;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new ApplyProductOptionsStep(
            facade, 
            _product, 
            _product.Configuration.OrderLineOptions, 
            _productOptions, 
            async (a, options) => {
                await a.OrderCreator.ChangeSinglePhotoProductOptions(_orderPageIds, options);
                // Runs only after the change completes; it unsets the current page and empties the
                // toggled page set, so the state keeps no page selection afterwards.
                await a.ChangeState<OrderCreator.State>(fState => fState with { CurrentOrderPageId = null, ToggledOrderPageIds = fState.ToggledOrderPageIds.Clear() });
            }
        );
    }

}
