// Fit.ZenmeNix.Domain/Catalog/Entities/ProductOptions/ProductPassportPhotoCountry.cs
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

/// <summary>
/// Identifies a country solely by the Id held in the base ProductOption; no other state is
/// serialized.
/// </summary>
[GenerateSerializer]
public record class ProductPassportPhotoCountry : ProductOption
{
    #region Constructors

    public ProductPassportPhotoCountry(string Id) : base(Id)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Used by positional patterns, for example option is ProductPassportPhotoCountry(var id).
    /// </summary>
    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }

    #endregion
}
