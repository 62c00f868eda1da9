using System.Text;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;

/// <summary>
/// Base record for product backgrounds.
/// </summary>
public abstract record ProductBackground : ProductOption
{
    /// <summary>
    /// Backgrounds only add the page item they render; identity comes from the base option.
    /// </summary>
    protected ProductBackground(string Id) : base(Id)
    {

    }
    /// <summary>
    /// Gets the page item that renders the background.
    /// </summary>
    public abstract FlexyPageItem GetPageItem();

    /// <summary>
    /// Deconstructs the background into its identifier.
    /// </summary>
    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }


    #region Equality members

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    #endregion
}
