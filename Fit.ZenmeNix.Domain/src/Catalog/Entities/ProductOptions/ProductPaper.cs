// Fit.ZenmeNix.Domain/Catalog/Entities/ProductOptions/ProductPaper.cs
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

/// <summary>
/// Option carrying only its Id, held by the base, with no extra serialized fields.
/// </summary>
[GenerateSerializer]
public record class ProductPaper : ProductOption
{
    #region Constructors

    public ProductPaper(string Id) : base(Id)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Supports positional patterns such as paper is ProductPaper(var id).
    /// </summary>
    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }

    #endregion
}
