/*
 * FullContentPageLayout stretches one user image slot over the page's whole layout area. It also
 * holds ProductPageLayout, the base contract every page layout fulfils: aspect matching, applying
 * itself to a FlexyPage, optional size hints, and the allowed number of user images.
 */
using Fit.Base.Geometry;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

/// <summary>
/// Пользовательское изображение вмещается на всю страницу.
/// </summary>
public record FullContentPageLayout(string Id) : ProductPageLayout(Id)
{
    public override (int min, int max) GetMinMaxUserImages()
    {
        return (1, 1);
    }

    public override bool IsFlexible => true;

    public override void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context)
    {
        // Items from any earlier layout are dropped first, so only one full-page slot exists.
        flexyPage.Items.RemoveAll(x => x.IsLayoutSpecific);
        flexyPage.Items.Add(new FlexyImage
        {
            IsLayoutSpecific = true,

            X = flexyPage.LayoutArea.X,
            Y = flexyPage.LayoutArea.Y,
            Width = flexyPage.LayoutArea.Width,
            Height = flexyPage.LayoutArea.Height,
        });
    }
}

/// <summary>
/// Carries the user's images into Apply. The layouts shown here do not read it.
/// </summary>
public record ApplyPageLayoutContext(List<UserImage> UserImages);

public abstract record ProductPageLayout(string Id) : ProductOption(Id)
{
    public virtual bool IsFlexible => false;

    public string Group { get; set; }

    public virtual bool CanApply(Size layoutSize) => true; // for flexible layout

    /// <summary>
    /// Converts the page's layout area to a Size and defers to the overridable check.
    /// </summary>
    public bool CanApply(FlexyPage fPage) => CanApply(new Size(fPage.LayoutArea.Width, fPage.LayoutArea.Height));

    public abstract void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context);

    /// <summary>
    /// A null result from either size method means the layout imposes no size.
    /// </summary>
    public virtual Size GetSize() => null; // null means not matter

    public virtual List<Size> GetItemSizes() => null; // null means not matter

    public abstract (int min, int max) GetMinMaxUserImages();
}
