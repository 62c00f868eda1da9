using Fit.Base.Geometry;
using Orleans;
using System;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cards
{
    /// <summary>
    /// Represents the type/look of a card.
    /// </summary>
    public record ProductCardType(string Id, ProductCardTypeValue Value) : ProductOption(Id), IEquatable<ProductCardType>
    {
        /// <summary>
        /// The card type or look is carried as a single value next to the option ID.
        /// </summary>
        public ProductCardTypeValue Value { get; init; } = Value;
    }
}
