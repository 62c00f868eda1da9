/*
 * Compares doubles against double.Epsilon, the smallest positive double, so in practice only exact
 * equality or exact zero passes.
 */
namespace Fit.Base.Utils;

public static class NumberUtils
{
    public static bool AreEquals(double value1, double value2)
    {
        return Math.Abs(value1 - value2) < double.Epsilon;
    }

    public static bool IsZero(this double value)
    {
        return Math.Abs(value) < double.Epsilon;
    }
}
