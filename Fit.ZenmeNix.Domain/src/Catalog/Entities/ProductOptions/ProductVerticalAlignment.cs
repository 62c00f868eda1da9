/*
 * Vertical alignment option pairing an Id with a ProductVerticalAlignmentValue kept by the generic
 * base, serializable through Orleans and deconstructible into both parts.
 */
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

[GenerateSerializer]
public record class ProductVerticalAlignment : ProductOptionWithValue<ProductVerticalAlignmentValue>
{
    #region Constructors

    public ProductVerticalAlignment(string Id, ProductVerticalAlignmentValue Value) : base(Id, Value)
    {

    }

    #endregion

    #region Methods

    /// <summary>
    /// Allows var (id, value) = alignment.
    /// </summary>
    public void Deconstruct(out string Id, out ProductVerticalAlignmentValue Value)
    {
        Id = this.Id;
        Value = this.Value;
    }

    #endregion
}
