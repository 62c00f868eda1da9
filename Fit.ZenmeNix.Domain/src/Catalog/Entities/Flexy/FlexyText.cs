/*
 * Lays out multi-line text and renders it as SVG, scaled uniformly to fit the item's box.
 * GetTextSizeAndLayout measures the text with SkiaSharp and HarfBuzz at a fixed 100-unit font
 * size. It splits each line into runs: every grapheme goes to the first family, in the chain of
 * Font followed by the Noto Sans families from the static Fonts list, that has glyphs for it.
 * GetSvgElement and the provider callback both scale that measurement by fit, the smaller of the
 * box-to-text width and height ratios, and emit one tspan per run. GetSvgElement also writes the
 * box size back, can shrink the box once when UpdateSize is set, and adds a background, rotation
 * or editor attributes; the provider variant draws at the origin without any of them.
 */
using System.Drawing;
using System.Text;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using SkiaSharp;
using SkiaSharp.HarfBuzz;
using Svg;
using Svg.Transforms;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

using Fit.Base.Abstractions;
using Fit.Base.Utils;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;

public class FlexyText : FlexyPageItem {

    /// <summary>
    /// Aktuelle Font-Definitionen
    /// </summary>
    public static ImmutableList<CustomFont> Fonts = [];

    /// <summary>
    /// Layout is always measured at this size; the rendered font size is this times fit, so fit 0.5
    /// draws at 50.
    /// </summary>
    private readonly double fontSize = 100;

    public double BackgroundOpacity { get; set; } = 1;

    /// <summary>
    /// When null or empty, no background rectangle is drawn; otherwise it is parsed with
    /// ColorTranslator.FromHtml.
    /// </summary>
    public string BackgroundColor { get; set; }

    public bool Bold { get; set; }

    public double CenterX { get; set; }

    public double CenterY { get; set; }

    public string Color { get; set; } = "#ffffff";

    public bool Italics { get; set; }

    public string Font { get; set; } = "Arial";

    public string Text { get; set; }

    public TextAlignment TextAlignment { get; set; }

    public double TextScale { get; set; } = 1;

    /// <summary>
    /// When true, the next GetSvgElement call shrinks the box to the scaled text and clears this
    /// flag, so the shrink applies only once.
    /// </summary>
    public bool UpdateSize { get; set; }

    /// <summary>
    /// Rebuilt from the shared Fonts list on every access, in that list's order; any family whose
    /// name contains "Noto Sans", ignoring case, qualifies.
    /// </summary>
    private List<string> NotoFallbackFamilies =>
        Fonts.Where(f => f.FamilyName.Contains("Noto Sans", StringComparison.OrdinalIgnoreCase))
             .Select(f => f.FamilyName)
             .ToList();

    public override SvgElement GetSvgElement(GetSvgDocumentOptions options, double requestedScale) {

        SvgTextAnchor xAlignment = SvgTextAnchor.Start;
        var (size, lines) = GetTextSizeAndLayout();
        // The 0.0001 floor keeps the fit divisions from dividing by zero when the measured text
        // has no width or height.
        double originalWidth = size.Width > 0 ? size.Width : 0.0001;
        double originalHeight = size.Height > 0 ? size.Height : 0.0001;
        // A box side of zero or less falls back to the measured size, which gives a ratio of 1 on
        // that axis.
        double baseWidth = Width > 0 ? Width : size.Width;
        double baseHeight = Height > 0 ? Height : size.Height;

        // Writing the box back means later calls see a set box and no longer fall back to the
        // measured size.
        Width = baseWidth;
        Height = baseHeight;

        // uniform scale to fit target box
        double fit = Math.Min(baseWidth / originalWidth, baseHeight / originalHeight);

        // Example: text measuring 400x120 in a 400x60 box gives fit = min(1, 0.5) = 0.5 and scaled
        // text of 200x60. With Center alignment, X moves by (400-200)/2 = 100 so the text stays
        // centered, and the box becomes 200x60.
        if (UpdateSize) {
            UpdateSize = false;
            var scaledHeight = size.Height * fit;
            var scaledWidth = size.Width * fit;

            if (this.TextAlignment == TextAlignment.Center) {
                X += (Width - scaledWidth) / 2;
            }
            else if (this.TextAlignment == TextAlignment.Right) {
                X += Width - scaledWidth;
            }

            Height = baseHeight = scaledHeight;
            Width = baseWidth = scaledWidth;
        }
        // y is the box top; the first span's dy, not y, puts the first baseline below it.
        double x = this.X, y = this.Y;
        double firstDy = size.YOffset * fit; // ascent scaled
        double rectX = X, rectY = Y;

        // Center and Right anchor the text at the box middle or right edge; rectX then starts the
        // background at the scaled text's left edge, so the rectangle follows the text rather than
        // the box.
        if (this.TextAlignment == TextAlignment.Center) {
            xAlignment = SvgTextAnchor.Middle;
            x = this.X + baseWidth / 2;

            rectX = x - size.Width * fit / 2;
        }
        else if (this.TextAlignment == TextAlignment.Right) {
            xAlignment = SvgTextAnchor.End;
            x = this.X + baseWidth;
            rectX = x - size.Width * fit;
        }

        SvgRectangle rect = null;
        // The rectangle covers only the scaled text and becomes the group's first child, so it is
        // drawn behind the text.
        if (!string.IsNullOrEmpty(BackgroundColor)) {
            rect = new SvgRectangle {
                X = new SvgUnit(SvgUnitType.User, (float)rectX),
                Y = new SvgUnit(SvgUnitType.User, (float)rectY),
                Width = new SvgUnit(SvgUnitType.User, (float)(size.Width * fit)),
                Height = new SvgUnit(SvgUnitType.User, (float)(size.Height * fit)),
                Fill = new SvgColourServer(ColorTranslator.FromHtml(BackgroundColor)),
                Opacity = (float)BackgroundOpacity,
            };
        }

        // Root <text>; children will carry their own per-family fonts
        SvgText svgText = new SvgText {
            X = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, (float)x) },
            Y = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, (float)y) },
            FontFamily = Font,
            FontSize = (float)(fontSize * fit),
            FontWeight = Bold ? SvgFontWeight.Bold : SvgFontWeight.Normal,
            FontStyle = Italics ? SvgFontStyle.Italic : SvgFontStyle.Normal,
            Fill = new SvgColourServer(ColorTranslator.FromHtml(Color)),
            TextAnchor = xAlignment,
            Opacity = (float)Opacity
        };

        // isFirstLine runs across all lines, while first is reset for each line.
        bool isFirstLine = true;
        foreach (var line in lines) {
            bool first = true;
            foreach (var run in line.Runs) {
                var span = new SvgTextSpan { Text = run.Text };
                // Preserve keeps leading, trailing and repeated spaces, so the rendered width
                // matches the HarfBuzz measurement.
                span.SpaceHandling = XmlSpaceHandling.Preserve;

                // Only a line's first run resets X and moves down; later runs continue from where
                // the previous run ended. The first line drops by its scaled ascent so its top
                // meets y, and each later line drops by its scaled line height.
                if (first) {
                    span.X = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, (float)x) };
                    span.Dy = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, isFirstLine ? (float)firstDy : (float)(line.LineHeight * fit)) };
                    first = false;
                    isFirstLine = false;
                }

                try {
                    span.FontFamily = run.Family;
                }
                catch {
                    // Fallback, falls SvgTextSpan kein FontFamily direkt anbietet
                    span.CustomAttributes["font-family"] = run.Family;
                }

                svgText.Children.Add(span);
            }
        }

        SvgElement element;
        
        // In editor mode without a background, the bare text is returned with the layout values
        // and item id as attributes, and no rotation group is added. Otherwise a group rotates the
        // rectangle and text by Angle around the box center.
        if (options.IsEditorMode && rect == null) {
            svgText.CustomAttributes.Add("text-scale", SupportFunctions.CssNumberString(fit));
            svgText.CustomAttributes.Add("text-box-width", SupportFunctions.CssNumberString(baseWidth));
            svgText.CustomAttributes.Add("text-box-height", SupportFunctions.CssNumberString(baseHeight));
            svgText.CustomAttributes.Add("text-box-x", SupportFunctions.CssNumberString(X));
            svgText.CustomAttributes.Add("text-box-y", SupportFunctions.CssNumberString(Y));
            svgText.CustomAttributes.Add("text-rect-width", SupportFunctions.CssNumberString(size.Width));
            svgText.CustomAttributes.Add("text-rect-height", SupportFunctions.CssNumberString(size.Height));
            svgText.CustomAttributes.Add("text-y-offset", SupportFunctions.CssNumberString(firstDy));
            svgText.CustomAttributes.Add("data-allowed-drop-types", "flexy-page-drop-area");
            svgText.CustomAttributes.Add("flexy-item-id", this.UniqueId);
            svgText.ID = $"item-{this.UniqueId}";
            element = svgText;
        }
        else {
            // The rotation center uses X, Width and Height after any UpdateSize shrink above.
            var group = new SvgGroup() {
                Transforms = [
                    new SvgRotate((float)Angle,(float)(X + Width/2), (float)(Y + Height/2))
                ],
            };

            element = group;

            if (rect != null) {
                element.Children.Add(rect);
            }

            element.Children.Add(svgText);
        }

        return element;
    }

    /// <summary>
    /// The provider calls GetSvgElementForProvider each time it needs an element.
    /// </summary>
    public override ISvgProvider GetSvgProvider() {
        return new TextSvgProvider(this.GetSvgElementForProvider);
    }

    /// <summary>
    /// Unlike GetSvgElement, this takes the box size from args and neither reads nor changes the
    /// item's X, Y, Width or Height. It adds no background, rotation or editor attributes, and the
    /// caller places the returned text.
    /// </summary>
    private SvgElement GetSvgElementForProvider(ISvgProvider.GetSvgArgs args) {
        // get basic size
        SvgTextAnchor xAlignment = SvgTextAnchor.Start;
        var (size, lines) = this.GetTextSizeAndLayout();
        double originalWidth = size.Width > 0 ? size.Width : 0.0001;
        double originalHeight = size.Height > 0 ? size.Height : 0.0001;
        double baseWidth = args.Width > 0 ? args.Width : size.Width;
        double baseHeight = args.Height > 0 ? args.Height : size.Height;

        // uniform scale to fit target box
        double fit = Math.Min(baseWidth / originalWidth, baseHeight / originalHeight);
        // For left alignment x stays 0, while center and right place the anchor within the box at origin.
        double x = 0, y = 0;

        double firstDy = size.YOffset * fit; // ascent scaled

        if (this.TextAlignment == TextAlignment.Center) {
            xAlignment = SvgTextAnchor.Middle;
            x = baseWidth / 2;
        }
        else if (this.TextAlignment == TextAlignment.Right) {
            xAlignment = SvgTextAnchor.End;
            x = baseWidth;
        }

        // Root <text>; children will carry their own per-family fonts
        var svgText = new SvgText {
            X = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, (float)x) },
            Y = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, (float)y) },
            FontFamily = Font,
            FontSize = new SvgUnit(SvgUnitType.Pixel, (float)(fontSize * fit)),
            FontWeight = Bold ? SvgFontWeight.Bold : SvgFontWeight.Normal,
            FontStyle = Italics ? SvgFontStyle.Italic : SvgFontStyle.Normal,
            Fill = new SvgColourServer(ColorTranslator.FromHtml(Color)),
            TextAnchor = xAlignment,
            Opacity = (float)Opacity
        };

        bool isFirstLine = true;
        foreach (var line in lines) {
            bool first = true;
            foreach (var run in line.Runs) {
                var span = new SvgTextSpan { Text = run.Text };
                span.SpaceHandling = XmlSpaceHandling.Preserve;

                if (first) {
                    span.X = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, (float)x) };
                    span.Dy = new SvgUnitCollection { new SvgUnit(SvgUnitType.User, isFirstLine ? (float)firstDy : (float)(line.LineHeight * fit)) };
                    first = false;
                    isFirstLine = false;
                }

                try {
                    span.FontFamily = run.Family;
                }
                catch {
                    // Fallback, falls SvgTextSpan kein FontFamily direkt anbietet
                    span.CustomAttributes["font-family"] = run.Family;
                }

                svgText.Children.Add(span);
            }
        }

        return svgText;
    }

    /// <summary>
    /// Results are in units of the fixed font size: Width is the widest line, Height the sum of the
    /// line heights, and YOffset the first line's ascent.
    /// </summary>
    private (TextSize size, List<LineInfo> lines) GetTextSizeAndLayout() {
        var size = new TextSize();
        var lines = new List<LineInfo>();
        float firstAscent = 0f;

        // Resolve a SkiaSharp typeface by family name
        SKTypeface GetTypefaceByFamily(string family) {
            // Prefer explicit file-based fonts if known
            var custom = Fonts.FirstOrDefault(f => f.FamilyName == family);
            // Custom fonts match by exact, case-sensitive family name and are used only if the
            // file exists; otherwise the system lookup below runs.
            if (custom != null && File.Exists(custom.Url)) {
                return SKTypeface.FromFile(custom.Url);
            }

            // Bold and Italics affect only system-resolved faces, not fonts loaded from a file.
            var weight = this.Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
            var slant = this.Italics ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
            var style = new SKFontStyle(weight, SKFontStyleWidth.Normal, slant);

            return SKTypeface.FromFamilyName(family, style)
                   ?? SKTypeface.FromFamilyName(family) // family-only (nah an CSS source)
                   ?? SKTypeface.Default;
        }

        // 1) Order the full family chain (primary + all Noto fallbacks)
        using var primary = GetTypefaceByFamily(this.Font);
        // Font always comes first, so it wins whenever it covers a grapheme; Distinct drops a Noto
        // family equal to Font, and blank names are removed.
        string[] familyChain =
            new[] { this.Font }
            .Concat(this.NotoFallbackFamilies)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct()
            .ToArray();

        double totalHeight = 0;
        bool firstLine = true;

        // "\r\n" and a lone "\r" both become "\n", so every line break starts a new paragraph;
        // null text becomes one empty paragraph.
        var paragraphs = (this.Text ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');

        foreach (var paragraph in paragraphs) {
            var line = new LineInfo();

            // 2) Split the paragraph into runs of one family each
            string? currentFamily = null;
            var buffer = new StringBuilder();

            // Iterating text elements keeps a base character with its combining marks, or a
            // surrogate pair, together, so one grapheme is never split across fonts.
            var te = StringInfo.GetTextElementEnumerator(paragraph);
            while (te.MoveNext()) {
                string cluster = te.GetTextElement();

                // a) Choose ONE family that can cover whole cluster
                string selected = ResolveFamilyForGrapheme(cluster);

                // b) If family changed or no current, flush previous run
                if (!string.Equals(selected, currentFamily, StringComparison.Ordinal)) {
                    // currentFamily is null only before the first grapheme, when the buffer is
                    // still empty. Example: if Font covers "Hi " but not the next two graphemes
                    // and a Noto family does, the line gets the runs ("Hi ", Font) and (those two,
                    // the Noto family).
                    if (buffer.Length > 0 && currentFamily is not null) {
                        line.Runs.Add(new RunInfo {
                            Family = currentFamily,
                            Text = buffer.ToString()
                        });
                        buffer.Clear();
                    }
                    currentFamily = selected;
                }

                buffer.Append(cluster);
            }

            // Flush last run
            if (buffer.Length > 0 && currentFamily is not null) {
                line.Runs.Add(new RunInfo { Family = currentFamily, Text = buffer.ToString() });
            }

            // Edge case: totally empty paragraph -> keep a blank run so we keep vertical space of 1 line
            if (line.Runs.Count == 0) {
                // The empty run is still measured below, so a blank line gets Font's ascent,
                // descent and leading.
                line.Runs.Add(new RunInfo { Family = this.Font, Text = string.Empty });
            }

            // 3) Shape & measure each run with HarfBuzz
            foreach (var run in line.Runs) {
                // Each run resolves and disposes its own typeface, font and shaper.
                using var tf = GetTypefaceByFamily(run.Family) ?? SKTypeface.Default;

                using var font = new SKFont(tf, (float)fontSize, 1f, 0f);
                font.Subpixel = true;                    // better glyph metrics
                font.Edging = SKFontEdging.SubpixelAntialias; // matches browser/CSS look
                font.Hinting = SKFontHinting.Normal;

                using var shaper = new SKShaper(tf);
                // HarfBuzz shaping applies kerning and ligatures, so the run's advance can differ
                // from summed glyph widths; run widths add up to the line width.
                var result = shaper.Shape(run.Text, font);
                line.Width += result.Width;
                var metrics = font.Metrics;

                // Skia reports Ascent as negative above the baseline, hence the negation; taking
                // the maxima makes a mixed-font line as tall as its tallest face.
                line.Ascent = Math.Max(line.Ascent, -metrics.Ascent);
                line.Descent = Math.Max(line.Descent, Math.Abs(metrics.Descent));
                line.Leading = Math.Max(line.Leading, metrics.Leading);
            }

            // Record the first line's ascent for first-line placement/baseline
            if (firstLine) {
                firstAscent = line.Ascent;
                firstLine = false;
            }

            lines.Add(line);
            size.Width = Math.Max(size.Width, line.Width);
            // Example: two lines, each with ascent 90, descent 21 and leading 3, give a Height of
            // 228.
            totalHeight += line.LineHeight;
        }

        // If the text is empty, still give vertical space for a single line (use primary face metrics).
        if (string.IsNullOrEmpty(this.Text)) {
            // For empty text the loop has already added one blank line; this appends another
            // LineInfo with primary metrics and sets totalHeight to that single line instead of
            // adding to it.
            using var fbFont = new SKFont(primary, (float)fontSize, 1f, 0f);
            var fm = fbFont.Metrics;
            float a = -fm.Ascent;
            float d = Math.Abs(fm.Descent);
            lines.Add(new LineInfo { Width = 0, Ascent = a, Descent = d, Leading = fm.Leading });
            firstAscent = a;
            size.Width = 0;
            totalHeight = (a + d + fm.Leading);
        }

        size.Height = totalHeight;
        size.YOffset = firstAscent;                 // first visual line ascent for proper first-line placement
        size.Descent = lines.Count > 0 ? lines[0].Descent : 0; // legacy: keep minimal semantics
        return (size, lines);

        // Choose the first family of the declared chain (primary + Noto fallbacks) that can draw the whole grapheme,
        // otherwise fall back to the primary.
        string ResolveFamilyForGrapheme(string grapheme) {
            // Coverage is tested at size 12 because glyph presence does not depend on size;
            // ContainsGlyphs needs a glyph for every code point of the grapheme.
            foreach (var fam in familyChain) {
                using var tf = GetTypefaceByFamily(fam) ?? SKTypeface.Default;
                using var font = new SKFont(tf, 12f, 1f, 0f);
                if (font.ContainsGlyphs(grapheme))
                    return fam;
            }

            // Give up: keep the primary
            return this.Font;
        }
    }

    /// <summary>
    /// Per-line metrics at the fixed font size; Ascent and Descent are positive distances from the
    /// baseline.
    /// </summary>
    private sealed class LineInfo {
        public float Ascent;
        public float Descent;

        // Accumulate metrics across runs
        public float Leading;

        /// <summary>
        /// Example: 90 + 21 + 3 = 114.
        /// </summary>
        public float LineHeight => Ascent + Descent + Leading;
        public double Width;
        public readonly List<RunInfo> Runs = new();
    }

    /// <summary>
    /// One contiguous piece of a line drawn in a single family.
    /// </summary>
    private sealed class RunInfo {
        public string Family;
        public string Text;
    }
}
