/*
 * Builds one FlexyPage for the physical sheet by placing copies of the logical FlexyPages into the
 * rectangles of its layout items. Each page layout item claims the first unclaimed page whose
 * LogicalPageType matches, ignoring case, or any page if the item names none. That page's items go
 * into a viewbox rotated by the item's angle and sized to the item's rectangle. Other item kinds,
 * and page items that find no page, are left out.
 */
using System.Collections.Immutable;
using Fit.Base.Abstractions;
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Force.DeepCloner;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;

public class PhysicalPage
{
    public double DpiX { get; init; }
    public double DpiY { get; init; }
    public IImmutableList<FlexyPage> FlexyPages { get; init; } = null!;
    public double Height { get; init; }
    public IImmutableList<PhysicalPageLayoutItem> LayoutItems { get; init; } = null!;
    public OutputProfile OutputProfile { get; init; } = null!;
    public IImmutableDictionary<string, string> OutputProfileOptions { get; init; } = null!;
    public double Width { get; init; }

    public FlexyPage GetPhysicalFlexyPage()
    {
        // This is a working copy, so each logical page is used at most once. Claimed pages are
        // removed from the copy while FlexyPages itself stays unchanged.
        List<FlexyPage> remainingPages = [.. FlexyPages];

        FlexyPageItem? ConvertToFlexyPageItem(PhysicalPageLayoutItem item)
        {
            if (item is PhysicalPagePageLayoutItem layoutItem)
            {
                FlexyPage? page =
                    remainingPages.FirstOrDefault(x => layoutItem.LogicalPageType == null || StringUtils.SafeEquals(x.LogicalPageType, layoutItem.LogicalPageType, StringComparison.OrdinalIgnoreCase));

                if (page != null)
                {
                    FlexyViewbox viewbox = new() { Angle = item.RotationAngle };

                    foreach (FlexyPageItem child in page.Items)
                    {
                        // Children are deep-cloned, so the physical page never shares item objects
                        // with the source logical page.
                        viewbox.Items.Add(child.DeepClone());
                    }

                    remainingPages.Remove(page);
                    return viewbox;
                }

                return null;
            }

            return null;
        }

        FlexyPage flexyPage = new()
        {
            Width = this.Width,
            Height = this.Height,
            DpiX = this.DpiX,
            DpiY = this.DpiY,
        };

        foreach (var item in this.LayoutItems)
        {
            if (ConvertToFlexyPageItem(item) is { } fi)
            {
                fi.X = item.Rect.X;
                fi.Y = item.Rect.Y;
                fi.Width = item.Rect.Width;
                fi.Height = item.Rect.Height;

                flexyPage.Items.Add(fi);
            }
        }

        return flexyPage;
    }
}
