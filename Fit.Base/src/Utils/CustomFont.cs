/*
 * Holds a font family name, a SkiaSharp style and a URL as settable values.
 */
using SkiaSharp;

namespace Fit.Base.Utils;

public class CustomFont
{
    public string FamilyName { get; set; }

    public SKFontStyle Style { get; set; }

    public string Url { get; set; }
}
