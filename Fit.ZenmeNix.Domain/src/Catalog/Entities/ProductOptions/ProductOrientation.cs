// Fit.ZenmeNix.Domain/Catalog/Entities/ProductOptions/ProductOrientation.cs
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

/// <summary>
/// Orleans-serializable option whose value is stored by the generic base.
/// </summary>
[GenerateSerializer]
public record class ProductOrientation : ProductOptionWithValue<ProductOrientationValue>
{
    #region Constructors

    public ProductOrientation(string Id, ProductOrientationValue Value) : base(Id, Value)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Enables var (id, value) = option; records without a positional declaration get no
    /// compiler-generated Deconstruct.
    /// </summary>
    public void Deconstruct(out string Id, out ProductOrientationValue Value)
    {
        Id = this.Id;
        Value = this.Value;
    }

    #endregion
}
