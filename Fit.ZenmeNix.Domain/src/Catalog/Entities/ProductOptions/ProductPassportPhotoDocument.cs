// Fit.ZenmeNix.Domain/Catalog/Entities/ProductOptions/ProductPassportPhotoDocument.cs
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

/// <summary>
/// Option defined only by the Id in the base ProductOption; nothing else is serialized.
/// </summary>
[GenerateSerializer]
public record class ProductPassportPhotoDocument : ProductOption
{
    #region Constructors

    public ProductPassportPhotoDocument(string Id) : base(Id)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Single-output Deconstruct supporting positional patterns such as option is
    /// ProductPassportPhotoDocument(var id).
    /// </summary>
    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }

    #endregion
}
