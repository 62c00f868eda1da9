/*
 * Base for layouts that place logical pages on a physical sheet. Subclasses give the placed items
 * for a sheet size and convert page sizes both ways. The base derives the logical page types from
 * the items laid out on a 1 by 1 sheet.
 */
using Fit.Base.Geometry;
using Fit.Base.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages
{
    public abstract class PhysicalPageLayout
    {
        public abstract IEnumerable<PhysicalPageLayoutItem> GetItems(Size sheetSize);

        public abstract PageDetails GetLogicalPageDetails(string logicalPageType, OutputProfileSheet sheet, bool? isLandscapeOrientation);
        public abstract Size GetPhysicalPageSize(string logicalPageType, Size logicalPageSize);
        public class PageDetails
        {
            public double FixedSide { get; init; }
            public List<double> FixedSideCreaseLines { get; init; } = new();
            public double MaxLength { get; init; }
            public double MinLength { get; init; }
            public List<double> VariableSideCreaseLines { get; init; } = new();
        }

        public bool ContainsLogicalPageType(string logicalPageType)
        {
            // A null type in the layout matches any requested type, so a layout with an untyped
            // item contains every type.
            return GetLogicalPageTypes().Any(x => x == null || x.SafeEquals(logicalPageType, StringComparison.OrdinalIgnoreCase));
        }

        public List<string> GetLogicalPageTypes()
        {
            // The 1 by 1 size only serves to list the items; only the page items' types are kept.
            return GetItems(new Size(1, 1)).OfType<PhysicalPagePageLayoutItem>().Select(item => item.LogicalPageType).ToList();
        }
    }
}
