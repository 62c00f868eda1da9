/*
 * Splits a page's layout area into image slots along its crease lines. Vertical lines are checked
 * first, and each gap between consecutive lines becomes one full-height slot. Otherwise, each
 * horizontal band is inset by a margin and divided into the number of cells listed for it. A page
 * with no crease lines gets no slots.
 */
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

public record CreaseLinesProductPageLayout(string Id, List<int> Cells, double MarginInPercentage) : ProductPageLayout(Id)
{
    public override (int min, int max) GetMinMaxUserImages()
    {
        // The image count is fixed at the total number of cells; for example, Cells [2, 3] gives
        // (5, 5).
        return (Cells.Sum(), Cells.Sum());
    }

    public override bool IsFlexible => false;

    public override void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context)
    {
        flexyPage.Items.RemoveAll(x => x.IsLayoutSpecific);

        var left = flexyPage.LayoutArea.X;
        var top = flexyPage.LayoutArea.Y;

        if (flexyPage.VerticalCreaseLines.Count > 0)
        {

            var items = flexyPage.VerticalCreaseLines.ToList();
            // Appending the right edge closes the last segment; for example, with X 0, width 100
            // and one line at 40, the slots span 0–40 and 40–100.
            items.Add(flexyPage.LayoutArea.X + flexyPage.LayoutArea.Width);
            foreach (var v in items)
            {
                flexyPage.Items.Add(new FlexyImage
                {
                    IsLayoutSpecific = true,
                    X = left,
                    Y = top,
                    Width = v - left,
                    Height = flexyPage.LayoutArea.Height
                });
                left = v;
            }
        }
        else if (flexyPage.HorizontalCreaseLines.Count > 0)
        {
            var items = flexyPage.HorizontalCreaseLines.ToList();
            // The bottom edge is appended so the final band ends at the area's bottom, and Cells
            // is matched to the bands in this same order.
            items.Add(flexyPage.LayoutArea.Y + flexyPage.LayoutArea.Height);

            foreach (var v in items)
            {
                // The margin is a fraction of the area width, so width 200 and 0.05 give 10, used
                // around the band and between its cells.
                var padding = flexyPage.LayoutArea.Width * MarginInPercentage;
                var rect = new Rect(left + padding, top + padding, flexyPage.LayoutArea.Width - (padding * 2),
                    v - top - (padding * 2));

                var rects = rect.CreateGrid(1, Cells[items.IndexOf(v)], 0, 0, padding, padding);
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

                // The next band starts where this one ended.
                top = v;
            }
        }
    }
}
