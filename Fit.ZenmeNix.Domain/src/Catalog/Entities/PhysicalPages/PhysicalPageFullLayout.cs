/*
 * Lays out a physical page as one page slot that covers the whole page and is filled by the
 * logical page type given at construction. The physical size equals the logical size. Page details
 * are copied straight from the output profile sheet, so the requested logical type and orientation
 * are ignored.
 */
using System.Collections.Immutable;
using Fit.Base.Geometry;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;

public class PhysicalPageFullLayout(string logicalPageType) : PhysicalPageLayout
{
    public override IEnumerable<PhysicalPageLayoutItem> GetItems(Size pageSize)
    {
        yield return new PhysicalPagePageLayoutItem
        {
            LogicalPageType = logicalPageType,
            Rect = new Rect(0, 0, pageSize.Width, pageSize.Height)
        };
    }

    public override PageDetails GetLogicalPageDetails(string logicalPageType, OutputProfileSheet sheet, bool? isLandscapeOrientation)
    {
        return new PageDetails
        {
            FixedSide = sheet.FixedSide,
            FixedSideCreaseLines = sheet.FixedSideCreaseLines,
            MaxLength = sheet.MaxLength,
            MinLength = sheet.MinLength,
            VariableSideCreaseLines = sheet.VariableSideCreaseLines
        };
    }

    public override Size GetPhysicalPageSize(string logicalPageType, Size logicalPageSize) => logicalPageSize;
}
