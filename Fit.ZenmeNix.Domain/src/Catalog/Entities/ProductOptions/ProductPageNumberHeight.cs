// Fit.ZenmeNix.Domain/Catalog/Entities/ProductOptions/ProductPageNumberHeight.cs
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

[GenerateSerializer]
public record class ProductPageNumberHeight : ProductOption
{
    #region Constructors

    /// <summary>
    /// Passes Id to the base and keeps Height as given; there is no range check, so zero or
    /// negative values are accepted.
    /// </summary>
    public ProductPageNumberHeight(string Id, double Height) : base(Id)
    {
        this.Height = Height;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Orleans field identifier; changing it breaks reading of previously serialized data.
    /// </summary>
    [Id(1)]
    public double Height { get; init; }

    #endregion

    #region Methods

    public void Deconstruct(out string Id, out double Height)
    {
        Id = this.Id;
        Height = this.Height;
    }

    #endregion
}
