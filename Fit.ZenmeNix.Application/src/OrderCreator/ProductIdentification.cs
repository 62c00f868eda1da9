/*
 * Pairs a product with its option values and an optional composition id, and chooses the
 * controller that handles the product.
 */
using System.Collections.Immutable;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.OrderCreator;

public record ProductIdentification( Product Product, IDictionary<string, string> ProductOptions, string OrderCompositionId )
{
    public ProductController GetProductController()
    {
        // A composition id with content selects the composition controller; otherwise this record
        // itself drives a single-photo controller.
        return StringUtils.HasContent( OrderCompositionId )
            ? new CompositionProductController( OrderCompositionId )
            : new SinglePhotoProductController( this );
    }
}
