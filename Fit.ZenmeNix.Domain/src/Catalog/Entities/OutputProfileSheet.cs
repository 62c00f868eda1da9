/*
 * Init-only sheet description: resolution, the fixed side, the allowed length range and crease
 * positions on each side.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class OutputProfileSheet
{
    public double DpiX { get; init; }

    public double DpiY { get; init; }

    public double FixedSide { get; init; }

    public List<double> FixedSideCreaseLines { get; init; } = new();

    public double MaxLength { get; init; }

    public double MinLength { get; init; }

    /// <summary>
    /// Defaults to 1, so quantities are not scaled unless a sheet says so.
    /// </summary>
    public int SuggestedQuantityMultiply { get; init; } = 1;

    public List<double> VariableSideCreaseLines { get; init; } = new();
}
