/*
 * Holds a logical page's layout settings: DPI per axis, a fixed side with its crease lines, length
 * limits and the variable side's crease lines, and its page definition. Both crease lists start
 * empty, and the quantity multiplier defaults to 1.
 */
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
public class LogicalPage
{
    public bool CanChangeOrientation { get; init; }
    public double DpiX { get; init; }
    public double DpiY { get; init; }
    public double FixedSide { get; init; }
    public List<double> FixedSideCreaseLines { get; init; } = new();
    public double MaxLength { get; init; }
    public double MinLength { get; init; }
    public int OutputProfileSuggestedQuantityMultiply { get; init; } = 1;
    public LogicalPageDefinition PageDefinition { get; init; }
    public List<double> VariableSideCreaseLines { get; init; } = new();
}
