/*
 * Holds a shared static font list and formats numbers for CSS with "." as the decimal separator
 * whatever the current culture, so 1.5 prints as "1.5" even under cultures that use a comma.
 */
namespace Fit.Base.Utils;
public static class SupportFunctions
{
    public static List<Font> Fonts { get; private set; } = new();

    public static string CssNumberString(this double n)
    {

        var ns = new System.Globalization.NumberFormatInfo();
        ns.NumberDecimalSeparator = ".";
        return n.ToString(ns);
    }

    public static string CssNumberString(this uint n) => CssNumberString((double)n);
}
