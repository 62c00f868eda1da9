/*
 * Replaces a page's layout-specific image slots with slots sized to the user's photos. Apply
 * clears earlier layout items and passes the photo sizes and the layout area to LayoutCalculator.
 * It then adds one slot for each rectangle of the first layout returned, or a single slot filling
 * the whole area when no layout comes back.
 */
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Fit.ZenmeNix.Domain.Helper;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

public record AutoProductPageLayout(string Id, int MinImages = 1, int MaxImages = 30) : ProductPageLayout(Id)
{
    public override bool IsFlexible => true;

    public override void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context)
    {
        // Only items flagged layout-specific are removed, and every slot added below carries that
        // flag, so reapplying replaces slots instead of stacking them.
        flexyPage.Items.RemoveAll(x => x.IsLayoutSpecific);

        var area = flexyPage.LayoutArea;

        var padding = Math.Min(flexyPage.Height, flexyPage.Width) / 20;
        padding = 0;
        var layoutPhotos = context.UserImages.Select(x => new LayoutPhoto { Width = x.Width, Height = x.Height })
            .ToList();
        var rect = new Helper.WBase.Rect(flexyPage.LayoutArea.X, flexyPage.LayoutArea.Y, flexyPage.LayoutArea.Width,
            flexyPage.LayoutArea.Height);
        var layouts = new List<LayoutResult>();
        layouts = LayoutCalculator.CalculateLayouts(layoutPhotos, rect, padding);

        // When no layout is returned, the user's images still get one slot spanning the entire
        // layout area.
        if (layouts.Count == 0)
        {
            flexyPage.Items.Add(new FlexyImage
            {
                IsLayoutSpecific = true,
                X = area.X,
                Y = area.Y,
                Width = area.Width,
                Height = area.Height
            });
            return;
        }

        // The calculator's result order decides which layout is used.
        var rects = layouts.First()
            .Rects;
        foreach (var r in rects)
        {
            flexyPage.Items.Add(new FlexyImage
            {
                IsLayoutSpecific = true,
                X = r.X,
                Y = r.Y,
                Width = r.Width,
                Height = r.Height
            });
        }
    }

    public override (int min, int max) GetMinMaxUserImages()
    {
        return (MinImages, MaxImages);
    }
}
