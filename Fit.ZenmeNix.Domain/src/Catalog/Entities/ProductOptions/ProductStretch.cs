// Fit.ZenmeNix.Domain/Catalog/Entities/ProductOptions/ProductStretch.cs
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

/// <summary>
/// Orleans-serializable option whose ProductStretchValue is stored and serialized by the generic
/// base.
/// </summary>
[GenerateSerializer]
public record class ProductStretch : ProductOptionWithValue<ProductStretchValue>
{
    #region Constructors

    public ProductStretch(string Id, ProductStretchValue Value) : base(Id, Value)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns Id and Value for var (id, value) = stretch; explicit constructors mean the record
    /// gets no generated Deconstruct.
    /// </summary>
    public void Deconstruct(out string Id, out ProductStretchValue Value)
    {
        Id = this.Id;
        Value = this.Value;
    }

    #endregion
}
