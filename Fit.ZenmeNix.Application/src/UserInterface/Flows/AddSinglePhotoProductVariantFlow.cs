/*
 * Holds a product, starting option values and order page ids, and runs one ApplyProductOptionsStep
 * over the product's order-line options.
 */
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class AddSinglePhotoProductVariantFlow : Flow {
    private Product _product;
    private IDictionary<string, string> _productOptions;
    private List<string> _orderPageIds;

    public AddSinglePhotoProductVariantFlow(Product product, IDictionary<string, string> productOptions, List<string> orderPageIds) {
        _product = product;
        _productOptions = productOptions;
        _orderPageIds = orderPageIds;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        // Once the options are chosen, the callback duplicates the listed single-photo pages with
        // them instead of changing the existing pages.
        yield return new ApplyProductOptionsStep(
            facade,
            _product,
            _product.Configuration.OrderLineOptions,
            _productOptions,
            (a, options) => a.OrderCreator.DuplicateAndChangeSinglePhotoProductOptions(_orderPageIds, options)
        );
    }

}
