/*
 * Converts millimetres to inches through UnitsNet length quantities, and to pixels by multiplying
 * those inches by a dots-per-inch value.
 */
using UnitsNet;
using UnitsNet.Units;

namespace Fit.Base.Utils;

public static class ConversionUtils
{
    public static double MillimetersToInches(double millimeters)
    {
        var length = Length.FromMillimeters(millimeters);

        // Convert to Inches
        length = length.ToUnit(LengthUnit.Inch);

        return length.Inches;
    }

    public static double MillimetersToPixels(double millimeters, double dpi)
    {
        var inches = MillimetersToInches(millimeters);

        return inches * dpi;
    }
}
