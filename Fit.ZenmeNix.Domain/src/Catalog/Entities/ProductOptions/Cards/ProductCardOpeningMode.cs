using Orleans;
using System;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cards
{
    /// <summary>
    /// Represents the opening mode of a card.
    /// </summary>
    public record ProductCardOpeningMode(string Id, ProductCardOpeningModeValue Value) : ProductOption(Id), IEquatable<ProductCardOpeningMode>
    {
        /// <summary>
        /// The opening mode is carried as a single value alongside the option ID.
        /// </summary>
        public ProductCardOpeningModeValue Value { get; init; } = Value;
    }
}
