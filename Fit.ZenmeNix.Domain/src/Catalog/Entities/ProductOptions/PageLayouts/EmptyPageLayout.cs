/*
 * A layout that accepts no user images and only removes layout-specific items, leaving the page's
 * other items in place.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

public record EmptyPageLayout(string Id) : ProductPageLayout(Id)
{
    public override (int min, int max) GetMinMaxUserImages()
    {
        return (0, 0);
    }
    public override bool IsFlexible => true;
    public override void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context)
    {
        flexyPage.Items.RemoveAll(x => x.IsLayoutSpecific);
    }
}
