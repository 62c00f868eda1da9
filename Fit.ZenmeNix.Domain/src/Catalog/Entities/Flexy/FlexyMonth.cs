/*
 * Draws one calendar month as an SVG document and rasterizes it to a PNG file, in one of three
 * layouts: a 7-column week grid, a single row of days, or a single column of days. GenerateImage
 * lays out the title band, then hands off to one of the Render*Layout methods, which call
 * DrawDayHeader and DrawDayCell for each slot. Those methods do not touch the document; they
 * append to three shared lists (backgrounds, borders, texts), and GenerateImage adds the lists to
 * the document afterwards in that order. All sizing starts from text measured with SkiaSharp and
 * HarfBuzz shaping. When a family is registered in the static Fonts list, the title and the
 * weekday headers are drawn to embedded PNG images rather than SVG text. GetStylePreview is a
 * separate static path that draws a fixed 2×2 sample of a style and returns the SVG without
 * rasterizing it.
 */
using Fit.Base.Utils;
using SkiaSharp;
using Svg;
using Svg.Skia;
using System.Collections.Immutable;
using System.Drawing;
using System.Globalization;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy
{
    /// <summary>
    /// Month calendar image whose content, layout and colours come from the properties below; Width
    /// and Height come from the base type and set the canvas size before the fixed margin is
    /// removed.
    /// </summary>
    public class FlexyMonth : FlexyDynamicImage
    {
        /// <summary>
        /// Culture name passed to new CultureInfo, so it must be non-null and resolvable. The exact
        /// codes "ar", "he", "hi", "ja", "zh-Hans", "zh-Hant", "ko" and "ta" also swap the title
        /// and header font. Any code starting with "ar" or "he" reverses the year digits.
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// Month number 1–12, used with Year in new DateTime(Year, Month, 1) and
        /// DateTime.DaysInMonth, both of which throw for values outside that range.
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// Day-of-month numbers, for example 1 and 25, that DrawDayCell paints with the
        /// PublicHoliday style. It is only read for in-month days that are not Sundays, but it must
        /// be non-null once any such day is drawn.
        /// </summary>
        public List<int> PublicHolidays { get; set; }

        public FlexyMonthStyle Style { get; set; }

        /// <summary>
        /// Selects the layout method and how the title band height and title font scale are worked
        /// out in GenerateImage.
        /// </summary>
        public FlexyMonthType Type { get; set; }

        public int Year { get; set; }

        /// <summary>
        /// Static and shared by every instance. Each entry is matched by exact FamilyName, and its
        /// Url is opened with SKTypeface.FromFile, so it must be a local file path. A match
        /// switches the title and day headers from SVG text to embedded PNG images.
        /// </summary>
        public static ImmutableList<Fit.Base.Utils.CustomFont> Fonts = ImmutableList<Fit.Base.Utils.CustomFont>.Empty;

        /// <summary>
        /// Loads the primary typeface from the file and picks one typeface for the whole string via
        /// FindFallbackTypefaceForWholeText. It shapes the text with HarfBuzz and copies every
        /// shaped glyph id and position into one positioned run. Positions are relative to the
        /// origin, so the caller supplies the baseline point when drawing. The returned width is
        /// the shaped advance width, not the blob's ink bounds.
        /// </summary>
        public static (SKTextBlob TextBlob, float TextWidth) BuildTextBlobWithFallback(string text, float fontSize, string primaryFontPath)
        {
            var primary = SKTypeface.FromFile(primaryFontPath);
            var fallback = FindFallbackTypefaceForWholeText(text, primary, SKFontManager.Default);

            using var font = new SKFont(fallback, fontSize)
            {
                Edging = SKFontEdging.Antialias
            };

            using var shaper = new SkiaSharp.HarfBuzz.SKShaper(fallback);
            var shaped = shaper.Shape(text, font);

            var builder = new SKTextBlobBuilder();
            var run = builder.AllocatePositionedRun(font, shaped.Codepoints.Length);

            for (int i = 0; i < shaped.Codepoints.Length; i++)
            {
                // After shaping, Codepoints holds glyph indices in the chosen typeface, not
                // Unicode values, which is why they go straight into the run's glyph array.
                run.Glyphs[i] = (ushort)shaped.Codepoints[i];
                run.Positions[i] = shaped.Points[i];
            }

            var blob = builder.Build();
            return (blob, shaped.Width);
        }

        /// <summary>
        /// Builds a small stand-alone SVG preview of a style. The top third holds the title
        /// "January", and the bottom two thirds hold a 2×2 grid: a header row (Sunday, Monday) and
        /// a day row (1, 2). Each cell is width/2 wide and height/3 tall. The left column uses the
        /// rest-day styles and the right column the weekday styles. Unlike GenerateImage, elements
        /// are added to the document as each cell is drawn, so within a cell the border lines come
        /// before the background and the text.
        /// </summary>
        public static SvgElement GetStylePreview(FlexyMonthStyle style, double width, double height)
        {
            var svg = new SvgDocument
            {
                Width = (float)width,
                Height = (float)height
            };

            // Half-transparent white backdrop added first, so every later element draws over it.
            svg.Children.Add(new SvgRectangle
            {
                X = 0,
                Y = 0,
                Width = new SvgUnit(SvgUnitType.Percentage, (float)width),
                Height = new SvgUnit(SvgUnitType.Percentage, (float)height),
                Opacity = 0.5f,
                Fill = new SvgColourServer(ColorTranslator.FromHtml("#ffffff"))
            });

            // The sample text is always this fixed English month name, whatever the instance
            // Locale; this static method has no locale.
            string sampleMonth = "January";
            if (style.Title.CharacterCasing?.Equals("Upper", StringComparison.OrdinalIgnoreCase) == true)
            {
                sampleMonth = sampleMonth.ToUpper();
            }

            // The title takes one third of the height. Cells use the same height and start below
            // the title, so the title plus two rows fill exactly three equal bands.
            var titleHeight = height / 3;
            var titleFont = style.Title.FontFamily;
            // The 1.2 scale factor shrinks the largest fitting size so the text keeps some padding
            // inside the band.
            var titleFontSize = FindFittingBaseFontSize(sampleMonth, titleFont, width, titleHeight, scaleFactor: 1.2f);
            var titleSize = GetTextBoundingRect(sampleMonth, titleFontSize, titleFont);

            // Colour strings follow one rule used throughout this class: a leading '#' is parsed
            // by ColorTranslator.FromHtml, anything else by Color.FromName, and an empty or null
            // value keeps black.
            var titleForeground = ColorTranslator.FromHtml("#000000");
            if (!string.IsNullOrEmpty(style.Title.Foreground))
            {
                if (style.Title.Foreground.StartsWith("#"))
                {
                    titleForeground = ColorTranslator.FromHtml(style.Title.Foreground);
                }
                else
                {
                    titleForeground = Color.FromName(style.Title.Foreground);
                }
            }

            // The text is centred horizontally on the band. The Y value is the baseline: half the
            // spare height above the line box plus the ascent. For example, a band of 40, a line
            // height of 30 and an ascent of 24 give 5 + 24 = 29.
            var previewTitle = new SvgText
            {
                Font = titleFont,
                FontSize = (float)titleFontSize,
                X = new SvgUnitCollection { new SvgUnit((float)(width / 2)) },
                Y = new SvgUnitCollection { new SvgUnit((float)(((titleHeight - titleSize.Height) / 2) + titleSize.YOffset)) },
                TextAnchor = SvgTextAnchor.Middle,
                Text = sampleMonth,
                Fill = (new SvgColourServer(titleForeground))
            };

            svg.Children.Add(previewTitle);

            var cellWidth = width / 2;
            var cellHeight = titleHeight;
            var offsetY = titleHeight;

            var rows = new List<List<string>>()
            {
                new()
                {
                    "Sunday",
                    "Monday"
                },
                new()
                {
                    "1",
                    "2"
                }
            };

            for (int y = 0; y < rows.Count; y++)
            {
                var row = rows[y];

                for (int x = 0; x < row.Count; x++)
                {
                    // Picks the style by row and column: header row gives rest-day header or
                    // weekday header, day row gives rest day or weekday.
                    var styleSelection = x == 0 ? style.WeeklyRestDayHeader : style.WeekdayHeader;

                    if (y > 0)
                    {
                        styleSelection = x == 0 ? style.WeeklyRestDay : style.Weekday;
                    }

                    // Height is a text multiplier parsed with the invariant culture, so a value
                    // such as "0.8" must use a dot. A null or non-numeric value throws.
                    var heightScale = float.Parse(styleSelection.Height, System.Globalization.CultureInfo.InvariantCulture);
                    var dayText = row[x];

                    // Day cells are sized for the two-digit sample "30", so every number in the
                    // preview gets the same font size.
                    var sample = "30";

                    if (y == 0)
                    {
                        // One letter is used when Letters is empty or the background is rounded;
                        // otherwise Letters is parsed as a count. For example, Letters "3" cuts
                        // "Sunday" to "Sun" and sizes the font for "WWW". A name shorter than the
                        // count is kept whole.
                        var lettersNumber = string.IsNullOrEmpty(styleSelection.Letters) || styleSelection.RoundedBackground ? 1 : int.Parse(styleSelection.Letters);
                        dayText = row[x].Length >= lettersNumber ? row[x].Substring(0, lettersNumber) : row[x];
                        sample = "";
                        for (int i = 0; i < lettersNumber; i++)
                        {
                            sample += "W";
                        }
                    }

                    var fontSize = FindFittingBaseFontSize(
                        sample,
                        styleSelection.FontFamily,
                        cellWidth,
                        cellHeight,
                        scaleFactor: 1.2f);
                    // Measured at the fitted size before the height scale is applied. The Y
                    // formula below multiplies these metrics by the same scale to match.
                    var fontSizeTextSize = GetTextBoundingRect(dayText, fontSize, styleSelection.FontFamily);

                    // If the style reports any rounded background, every cell's text shrinks to
                    // 80% so it fits inside the circles. For example, Height "1.0" becomes 0.8 and
                    // a fitted size of 50 becomes 40.
                    var heightFactor = style.HasAnyRoundedBackground() ? 0.8f : 1f;
                    heightScale = heightScale * heightFactor;
                    fontSize = fontSize * heightScale;

                    var cellX = x * cellWidth;
                    var cellY = offsetY + (y * cellHeight);
                    var centerX = cellX + cellWidth / 2;
                    var centerY = cellY + cellHeight / 2;

                    if (!string.IsNullOrEmpty(styleSelection.BorderThickness))
                    {
                        float borderThicknessLeft = 0,
                            borderThicknessRight = 0,
                            borderThicknessTop = 0,
                            borderThicknessBottom = 0;

                        // Every configured thickness is doubled. One value sets all four sides.
                        // Two values give the first to left and top and the second to right and
                        // bottom, so "1,2" yields 2 and 4. Any other count reads four entries, so
                        // three entries make the fourth index read throw.
                        var sampleCoefficient = 2;

                        var borderThicknessNumbers = styleSelection.BorderThickness.Split(",", StringSplitOptions.RemoveEmptyEntries);
                        if (borderThicknessNumbers.Count() == 1)
                        {
                            var number = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                            borderThicknessBottom = number;
                            borderThicknessTop = number;
                            borderThicknessRight = number;
                            borderThicknessLeft = number;
                        }
                        else if (borderThicknessNumbers.Count() == 2)
                        {
                            borderThicknessLeft = borderThicknessTop = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                            borderThicknessRight = borderThicknessBottom = sampleCoefficient * float.Parse(borderThicknessNumbers[1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            borderThicknessLeft = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                            borderThicknessRight = sampleCoefficient * float.Parse(borderThicknessNumbers[1], System.Globalization.CultureInfo.InvariantCulture);
                            borderThicknessTop = sampleCoefficient * float.Parse(borderThicknessNumbers[2], System.Globalization.CultureInfo.InvariantCulture);
                            borderThicknessBottom = sampleCoefficient * float.Parse(borderThicknessNumbers[3], System.Globalization.CultureInfo.InvariantCulture);
                        }

                        var borderColor = ColorTranslator.FromHtml("#000000");
                        if (!string.IsNullOrEmpty(styleSelection.BorderBrush))
                        {
                            if (styleSelection.BorderBrush.StartsWith("#"))
                            {
                                borderColor = ColorTranslator.FromHtml(styleSelection.BorderBrush);
                            }
                            else
                            {
                                borderColor = Color.FromName(styleSelection.BorderBrush);
                            }
                        }

                        // Only sides with a positive thickness produce a line, so "0" or "0,0"
                        // parses but draws no border.
                        if (borderThicknessLeft > 0)
                        {
                            svg.Children.Add(GetBorderLine(
                                x1: (float)cellX,
                                x2: (float)cellX,
                                y1: (float)cellY,
                                y2: (float)(cellY + cellHeight),
                                thickness: borderThicknessLeft,
                                color: borderColor));
                        }

                        if (borderThicknessRight > 0)
                        {
                            svg.Children.Add(GetBorderLine(
                                x1: (float)cellX,
                                x2: (float)(cellX + cellWidth),
                                y1: (float)cellY,
                                y2: (float)cellY,
                                thickness: borderThicknessRight,
                                color: borderColor));
                        }

                        if (borderThicknessTop > 0)
                        {
                            svg.Children.Add(GetBorderLine(
                                x1: (float)(cellX + cellWidth),
                                x2: (float)(cellX + cellWidth),
                                y1: (float)cellY,
                                y2: (float)(cellY + cellHeight),
                                thickness: borderThicknessTop,
                                color: borderColor));
                        }

                        if (borderThicknessBottom > 0)
                        {
                            svg.Children.Add(GetBorderLine(
                                x1: (float)cellX,
                                x2: (float)(cellX + cellWidth),
                                y1: (float)(cellY + cellHeight),
                                y2: (float)(cellY + cellHeight),
                                thickness: borderThicknessBottom,
                                color: borderColor));
                        }
                    }

                    // With no Background the fill stays transparent, so the backdrop shows
                    // through.
                    var backgroundColor = Color.Transparent;
                    if (!string.IsNullOrEmpty(styleSelection.Background))
                    {
                        if (styleSelection.Background.StartsWith("#"))
                        {
                            backgroundColor = ColorTranslator.FromHtml(styleSelection.Background);
                        }
                        else
                        {
                            backgroundColor = Color.FromName(styleSelection.Background);
                        }
                    }

                    // A rounded background is a circle centred in the cell, with a diameter equal
                    // to the larger of the measured text width and line height. Otherwise the
                    // whole cell is filled with a rectangle.
                    if (styleSelection.RoundedBackground)
                    {
                        var diameter = Math.Max(fontSizeTextSize.Width, fontSizeTextSize.Height);
                        svg.Children.Add(new SvgCircle
                        {
                            CenterX = new SvgUnit((float)centerX),
                            CenterY = new SvgUnit((float)centerY),
                            Radius = new SvgUnit((float)(diameter / 2)),
                            Fill = new SvgColourServer(backgroundColor),
                        });
                    }
                    else
                    {
                        svg.Children.Add(new SvgRectangle
                        {
                            X = new SvgUnit((float)cellX),
                            Y = new SvgUnit((float)cellY),
                            Width = new SvgUnit((float)cellWidth),
                            Height = new SvgUnit((float)cellHeight),
                            Fill = new SvgColourServer(backgroundColor)
                        });
                    }

                    var foregroundColor = ColorTranslator.FromHtml("#000000");
                    if (!string.IsNullOrEmpty(styleSelection.Foreground))
                    {
                        if (styleSelection.Foreground.StartsWith("#"))
                        {
                            foregroundColor = ColorTranslator.FromHtml(styleSelection.Foreground);
                        }
                        else
                        {
                            foregroundColor = Color.FromName(styleSelection.Foreground);
                        }
                    }

                    // The baseline puts the scaled line box in the middle of the cell. For
                    // example, centerY 60, line height 30, ascent 24 and scale 0.8 give 60 − 12 +
                    // 19.2 = 67.2.
                    svg.Children.Add(
                        new SvgText
                        {
                            X = new SvgUnitCollection() { new SvgUnit((float)centerX) },
                            Y = new SvgUnitCollection() { new SvgUnit((float)(centerY - (fontSizeTextSize.Height * heightScale / 2) + fontSizeTextSize.YOffset * heightScale)) },
                            Text = dayText,
                            FontFamily = styleSelection.FontFamily,
                            FontSize = (float)fontSize,
                            TextAnchor = SvgTextAnchor.Middle,
                            Fill = (new SvgColourServer(foregroundColor)),
                        });
                }
            }

            return svg;
        }

        /// <summary>
        /// Builds the full SVG in memory, converts it to PNG through Svg.Skia, and writes it to the
        /// given file with a white background. The work is synchronous and an already-completed
        /// task is returned. If SKSvg.Load returns null, no file is written and no error is raised.
        /// </summary>
        public override Task GenerateImage(FileInfo file)
        {
            var svg = new SvgDocument
            {
                Width = (float)this.Width,
                Height = (float)this.Height
            };

            svg.Children.Add(new SvgRectangle
            {
                X = 0,
                Y = 0,
                Width = new SvgUnit(SvgUnitType.Percentage, (float)this.Width),
                Height = new SvgUnit(SvgUnitType.Percentage, (float)this.Height),
                Opacity = 0.5f,
                Fill = new SvgColourServer(ColorTranslator.FromHtml("#ffffff"))
            });

            // Elements are collected instead of added directly so they can be layered after every
            // cell is drawn: all backgrounds, then all borders, then all texts. A later cell's
            // background therefore cannot cover an earlier cell's text or borders.
            List<SvgElement> texts = new();
            List<SvgElement> missingBackgrounds = new();
            List<SvgElement> borders = new();

            // The grid layout never scales the title font, because its Title.Height already scales
            // the band below. The other layouts keep a fixed band and scale the font instead.
            var titleHeightScale = -1f;

            if (this.Type == FlexyMonthType.Grid)
            {
                titleHeightScale = 1f;
            }
            else
            {
                titleHeightScale = float.Parse(Style.Title.Height, System.Globalization.CultureInfo.InvariantCulture);
            }

            // Height of the title band, measured from the top of the content area. For example,
            // with an internalHeight of 800: Horizontal gives 266.7, Vertical gives 40, and Grid
            // with Title.Height "1.5" gives 800/8 × 1.5 = 150. Every layout therefore needs
            // Title.Height to parse.
            double normalHeight = (this.Type switch
            {
                FlexyMonthType.Horizontal => this.internalHeight / 3,
                FlexyMonthType.Vertical => this.internalHeight * 0.05f,
                _ => (this.internalHeight / 8) * float.Parse(Style.Title.Height, System.Globalization.CultureInfo.InvariantCulture)
            });

            // The locale switch below only matches exact codes; a regional code such as "ar-EG"
            // keeps the style's title family.
            var headerFont = Style.Title.FontFamily;

            switch (Locale)
            {
                case "ar":
                    headerFont = "Noto Sans Arabic";
                    break;
                case "he":
                    headerFont = "Noto Sans Hebrew";
                    break;
                case "hi":
                    headerFont = "Noto Sans Devanagari";
                    break;
                case "ja":
                    headerFont = "Noto Sans JP";
                    break;
                case "zh-Hans":
                    headerFont = "Noto Sans SC";
                    break;
                case "zh-Hant":
                    headerFont = "Noto Sans TC";
                    break;
                case "ko":
                    headerFont = "Noto Sans KR";
                    break;
                case "ta":
                    headerFont = "Noto Sans Tamil";
                    break;
            }

            // The year is written with invariant digits, so only the month name follows the
            // locale.
            var monthName = GetMonthName(this.Month, this.Locale, false);
            var monthYear = this.Year.ToString(System.Globalization.CultureInfo.InvariantCulture);

            string titleText;
            // For locales starting with "ar" or "he", each run of ASCII digits is reversed before
            // being joined to the name. For example, "1234" becomes "4321".
            if (IsRtlLocale(Locale))
            {
                string reversedYear = ReverseAsciiDigits(monthYear);
                titleText = monthName + " " + reversedYear;
            }
            else
            {
                titleText = monthName + " " + monthYear;
            }
            // ToUpper without arguments uses the current thread culture, not Locale.
            if (Style.Title.CharacterCasing?.Equals("Upper", StringComparison.OrdinalIgnoreCase) == true)
            {
                titleText = titleText.ToUpper();
            }

            if (Style.Title.CharacterCasing?.Equals("Upper", StringComparison.OrdinalIgnoreCase) == true)
            {
                titleText = titleText.ToUpper();
            }

            // The font is fitted to the locale's longest month name plus the year, not to the
            // current title, so every month of a locale gets the same title size. For example, a
            // sample 500 wide and 117 high at size 100, in a band 800 × 100, scales by min(1.6,
            // 0.855) and with the 1.5 factor gives 57.
            var longestMonthWidthCoefficient = this.Type == FlexyMonthType.Grid ? 1f : 1.5f;
            double titleFontSize = FindFittingBaseFontSize(
                $"{GetLongestMonth()} {Year}",
                headerFont,
                this.internalWidth,
                normalHeight,
                longestMonthWidthCoefficient);

            // These metrics are only used to place the SVG text fallback. They are taken before
            // titleHeightScale is applied.
            var titleSize = GetTextBoundingRect(titleText, titleFontSize, headerFont);
            var fontSize = titleFontSize * titleHeightScale;

            var titleForeground = ColorTranslator.FromHtml("#000000");
            if (!string.IsNullOrEmpty(Style.Title.Foreground))
            {
                if (Style.Title.Foreground.StartsWith("#"))
                {
                    titleForeground = ColorTranslator.FromHtml(Style.Title.Foreground);
                }
                else
                {
                    titleForeground = Color.FromName(Style.Title.Foreground);
                }
            }

            // If headerFont is registered in Fonts, the title is drawn by Skia into a PNG the size
            // of the band and embedded as a data URI at the top-left of the content area.
            // Otherwise it becomes SVG text, centred on the band, and the font is resolved later
            // during rasterization.
            var fontUrl = Fonts.FirstOrDefault(f => f.FamilyName == headerFont)?.Url;
            if (fontUrl != null)
            {
                var base64 = GenerateTextImageBase64(
                    text: titleText,
                    fontPath: fontUrl,
                    fontSize: (float)fontSize,
                    width: (int)Math.Ceiling(this.internalWidth),
                    height: (int)Math.Ceiling(normalHeight),
                    color: new SkiaSharp.SKColor(
                        titleForeground.R,
                        titleForeground.G,
                        titleForeground.B,
                        titleForeground.A));

                texts.Add(new SvgImage()
                {
                    Width = new SvgUnit((float)(this.internalWidth)),
                    Height = new SvgUnit((float)(normalHeight)),
                    X = new SvgUnit((float)(this.offsetX)),
                    Y = new SvgUnit((float)(this.offsetY)),
                    Href = "data:image/png;base64," + base64
                });
            }
            else
            {
                texts.Add(
                    new SvgText
                    {
                        Font = headerFont,
                        FontSize = (float)fontSize,
                        X = new SvgUnitCollection() { new SvgUnit((float)(this.offsetX + this.internalWidth / 2)) },
                        Y = new SvgUnitCollection() { new SvgUnit((float)(this.offsetY + (((normalHeight - titleSize.Height) / 2) + titleSize.YOffset))) },
                        TextAnchor = SvgTextAnchor.Middle,
                        Text = titleText,
                        Fill = (new SvgColourServer(titleForeground))
                    });
            }

            // A Type value outside the three listed draws the title only.
            switch (Type)
            {
                case FlexyMonthType.Grid:
                    RenderGridLayout(svg, texts, missingBackgrounds, borders, normalHeight);
                    break;

                case FlexyMonthType.Horizontal:
                    RenderHorizontalLayout(svg, texts, missingBackgrounds, borders, normalHeight);
                    break;

                case FlexyMonthType.Vertical:
                    RenderVerticalLayout(svg, texts, missingBackgrounds, borders, normalHeight);
                    break;
            }

            // The layer order is backgrounds, borders, texts; see the lists declared above.
            missingBackgrounds.ForEach(b =>
            {
                svg.Children.Add(b);
            });
            borders.ForEach(b =>
            {
                svg.Children.Add(b);
            });
            texts.ForEach(t =>
            {
                svg.Children.Add(t);
            });

            // The document is serialized to XML and reloaded by Svg.Skia, then saved as PNG at
            // quality 100 and scale 1 on both axes.
            var xml = svg.GetXML();
            using var svgStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml));

            using (var skSvg = new SKSvg())
            {
                var loaded = skSvg.Load(svgStream);

                if (loaded != null)
                {
                    skSvg.Save(file.FullName, SKColors.White, SKEncodedImageFormat.Png, 100, 1f, 1f);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Yields the instance settings that the render reads, in a fixed order. The static Fonts
        /// list is not part of it.
        /// </summary>
        protected override IEnumerable<object> GetCachedFileNameParts()
        {
            yield return Type;
            yield return Width;
            yield return Height;
            yield return Locale;
            yield return Month;
            yield return Year;
            yield return Style;
            yield return PublicHolidays;
        }

        /// <summary>
        /// Checks the text one UTF-16 unit at a time against the primary typeface at size 12. At
        /// the first character without a glyph (glyph id 0), it asks the font manager for a
        /// typeface that has that code point and uses it for the whole string. If every character
        /// is covered, or the manager finds nothing, it returns the primary typeface. A lone
        /// surrogate unit makes ConvertToUtf32 throw, so the text is expected to stay within the
        /// Basic Multilingual Plane.
        /// </summary>
        private static SKTypeface FindFallbackTypefaceForWholeText(string text, SKTypeface primary, SKFontManager manager)
        {
            var charsToCheck = text;

            for (int c = 0; c < charsToCheck.Length; c++)
            {
                var ch = charsToCheck[c];

                using var testFont = new SKFont(primary, 12);
                var codepoint = char.ConvertToUtf32(ch.ToString(), 0);
                Span<ushort> glyph = stackalloc ushort[1];
                testFont.GetGlyphs(new ReadOnlySpan<int>(new[] { codepoint }), glyph);

                if (glyph[0] == 0)
                {
                    // This char won't render with primary typeface => replace whole font for all text
                    var fallback = manager.MatchCharacter(codepoint);
                    return fallback ?? primary;
                }
            }

            return primary;
        }

        /// <summary>
        /// Measures the text at baseFontSize, scales it so both the width and the line height fit,
        /// keeps the tighter of the two scales, divides by scaleFactor, and never returns less than
        /// 5. For example, a sample 400 × 120 at size 100 in a 200 × 90 box gives min(0.5, 0.75) ×
        /// 100 / 1.2 ≈ 41.7. Empty text measures zero wide, so scaleX becomes infinity and only the
        /// height limits the size.
        /// </summary>
        private static float FindFittingBaseFontSize(
            string text,
            string fontName,
            double maxWidth,
            double maxHeight,
            float scaleFactor = 1f,
            float baseFontSize = 100f)
        {
            var sample = GetTextBoundingRect(text, baseFontSize, fontName);

            float scaleX = (float)(maxWidth / sample.Width);
            float scaleY = (float)(maxHeight / sample.Height);

            float scale = Math.Min(scaleX, scaleY);
            return Math.Max((baseFontSize * scale) / scaleFactor, 5f);
        }

        /// <summary>
        /// Draws the text onto a transparent surface of the given pixel size and returns the
        /// encoded PNG as base64, without the data URI prefix that callers add. It centres the text
        /// horizontally using the shaped width. The baseline centres the ascent-plus-descent box:
        /// for a height of 100, ascent 40 and descent 10, y = 50 + 25 − 10 = 65. Metrics come from
        /// the file's own typeface even when the blob used a fallback.
        /// </summary>
        private static string GenerateTextImageBase64(string text, string fontPath, float fontSize, int width, int height, SKColor color)
        {
            using var surface = SKSurface.Create(new SKImageInfo(width, height));
            var canvas = surface.Canvas;
            canvas.Clear(SKColors.Transparent);
            var textBlob = FlexyMonth.BuildTextBlobWithFallback(text, fontSize, fontPath);
            using var font = new SKFont(SKTypeface.FromFile(fontPath), fontSize);
            var metrics = font.Metrics;
            var ascent = -metrics.Ascent;  // Ascent is negative, so negate it
            var descent = metrics.Descent;

            var textHeight = ascent + descent;

            var textBounds = textBlob.TextBlob.Bounds;
            var textWidth = textBlob.TextWidth;

            var x = (width - textWidth) / 2;
            var y = (height / 2f) + (textHeight / 2) - descent;

            canvas.DrawText(textBlob.TextBlob, x, y, new SKPaint { Color = color, IsAntialias = true });

            using var snapshot = surface.Snapshot();
            using var imageData = snapshot.Encode(SKEncodedImageFormat.Png, 100);

            return Convert.ToBase64String(imageData.ToArray());
        }

        /// <summary>
        /// One straight stroked segment between the two points, with the given width and colour.
        /// </summary>
        private static SvgLine GetBorderLine(float x1, float x2, float y1, float y2, float thickness, Color color)
        {
            return new SvgLine()
            {
                StartX = x1,
                EndX = x2,
                StartY = y1,
                EndY = y2,
                Stroke = new SvgColourServer(color),
                StrokeWidth = thickness
            };
        }

        /// <summary>
        /// Resolves the typeface from the Fonts file when the family is registered, otherwise by
        /// system family name. It then applies the whole-text fallback and shapes the string. Width
        /// is the shaped advance width. Height is |ascent − descent + leading| with the negative
        /// Skia ascent, so ascent −80, descent 20 and leading 0 give 100. YOffset is the ascent
        /// magnitude, the distance from the top of the line box down to the baseline.
        /// </summary>
        private static TextSize GetTextBoundingRect(string text, double fontSize, string fontName)
        {
            TextSize textSize = new TextSize();

            var customFont = Fonts.FirstOrDefault(f => f.FamilyName == fontName);

            // Try loading by custom URL or font file path if it exists,
            // otherwise fallback to getting by family name normally
            SKTypeface baseTypeface = customFont != null
                ? SKTypeface.FromFile(customFont.Url)
                : SKTypeface.FromFamilyName(fontName);

            var typeface = FindFallbackTypefaceForWholeText(text, baseTypeface, SKFontManager.Default);

            using var font = new SKFont(typeface, (float)fontSize)
            {
                Edging = SkiaSharp.SKFontEdging.Antialias
            };

            using (var shaper = new SkiaSharp.HarfBuzz.SKShaper(typeface))
            {
                var shaped = shaper.Shape(text, font);

                var metrics = font.Metrics;
                var height = Math.Abs(metrics.Ascent - metrics.Descent + metrics.Leading);

                textSize.Width = shaped.Width;
                textSize.Height = height;
                textSize.YOffset = -metrics.Ascent;

                return textSize;
            }
        }

        /// <summary>
        /// A case-insensitive prefix test. Null or empty returns false, and any code beginning with
        /// "ar" or "he" counts as right-to-left.
        /// </summary>
        private static bool IsRtlLocale(string locale)
        {
            if (string.IsNullOrEmpty(locale))
            {
                return false;
            }

            locale = locale.ToLowerInvariant();
            return locale.StartsWith("ar") || locale.StartsWith("he");
        }

        /// <summary>
        /// Single-character form of the fallback test: it returns the primary typeface if it has a
        /// glyph for c, otherwise the manager's match for that code point, or the primary typeface
        /// when no match exists.
        /// </summary>
        private static SKTypeface MatchTypeface(char c, SKTypeface primary, SKFontManager manager)
        {
            using var testFont = new SKFont(primary, 12);
            var codepoint = char.ConvertToUtf32(c.ToString(), 0);
            Span<ushort> glyph = stackalloc ushort[1];
            testFont.GetGlyphs(new ReadOnlySpan<int>(new[] { codepoint }), glyph);

            if (glyph[0] != 0) return primary;

            var fallback = manager.MatchCharacter(codepoint);
            return fallback ?? primary;
        }

        /// <summary>
        /// Reverses each maximal run of ASCII digits in place and leaves every other character
        /// where it is. For example, "ab12c345" becomes "ab21c543".
        /// </summary>
        private static string ReverseAsciiDigits(string text)
        {
            var chars = text.ToCharArray();
            int start = -1;

            // The loop runs one step past the end, where the index check fails, so a digit run
            // that reaches the end of the string is still closed and reversed.
            for (int i = 0; i <= chars.Length; i++)
            {
                if (i < chars.Length && chars[i] >= '0' && chars[i] <= '9')
                {
                    if (start == -1)
                    {
                        start = i;
                    }
                }
                else if (start != -1)
                {
                    Array.Reverse(chars, start, i - start);
                    start = -1;
                }
            }

            return new string(chars);
        }

        /// <summary>
        /// Draws one day number at (col, row) of the day area below the title. Its background,
        /// optional borders and text go into the three shared lists, which the caller layers later.
        /// Borders are only drawn in the grid layout.
        /// </summary>
        private void DrawDayCell(
            DateTime day,
            int col,
            int row,
            double cellWidth,
            double cellHeight,
            double headerHeight,
            List<SvgElement> texts,
            List<SvgElement> backgrounds,
            List<SvgElement> borders)
        {
            // Determine style
            FlexyMonthStyle.Style styleSelection = Style.Weekday;
            // The style is chosen by priority: a day outside Month first, then Sunday, then a
            // listed holiday, otherwise a weekday. A holiday that falls on a Sunday therefore
            // keeps the rest-day style.
            if (day.Month != Month)
            {
                styleSelection = Style.OtherMonthDay;
            }
            else if (day.DayOfWeek == DayOfWeek.Sunday)
            {
                styleSelection = Style.WeeklyRestDay;
            }
            else if (PublicHolidays.Contains(day.Day))
            {
                styleSelection = Style.PublicHoliday;
            }

            // The cell uses the style's own family. The locale font switch only applies to the
            // title and the headers.
            var font = styleSelection.FontFamily;
            var heightScale = float.Parse(styleSelection.Height, System.Globalization.CultureInfo.InvariantCulture);
            var sample = "30";

            var fontSize = FindFittingBaseFontSize(
                sample,
                font,
                cellWidth,
                cellHeight,
                scaleFactor: 1.2f);
                
            // Sizing and the circle both use the sample "30", not the real day, so every number
            // and every circle in a layout has the same size.
            var size = GetTextBoundingRect(sample, fontSize, font);

            var relativeHeight = Style.HasAnyRoundedBackground() ? 0.8f : 1f;
            heightScale = heightScale * relativeHeight;

            fontSize = fontSize * heightScale;

            // Calculate cell position
            double x = this.offsetX + col * cellWidth;
            // Rows start below the title band; the grid passes row + 1 so its header row occupies
            // row 0.
            double y = this.offsetY + headerHeight + row * cellHeight;
            double centerX = x + cellWidth / 2;
            double centerY = y + cellHeight / 2;

            if (Type == FlexyMonthType.Grid &&
                    !string.IsNullOrEmpty(styleSelection.BorderThickness))
            {
                float borderThicknessLeft = 0,
                    borderThicknessRight = 0,
                    borderThicknessTop = 0,
                    borderThicknessBottom = 0;

                // Same thickness rules as the preview: each value is doubled, and one, two or four
                // comma-separated entries are read.
                var sampleCoefficient = 2;

                var borderThicknessNumbers = styleSelection.BorderThickness.Split(",", StringSplitOptions.RemoveEmptyEntries);
                if (borderThicknessNumbers.Count() == 1)
                {
                    var number = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessBottom = number;
                    borderThicknessTop = number;
                    borderThicknessRight = number;
                    borderThicknessLeft = number;
                }
                else if (borderThicknessNumbers.Count() == 2)
                {
                    borderThicknessLeft = borderThicknessTop = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessRight = borderThicknessBottom = sampleCoefficient * float.Parse(borderThicknessNumbers[1], System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    borderThicknessLeft = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessRight = sampleCoefficient * float.Parse(borderThicknessNumbers[1], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessTop = sampleCoefficient * float.Parse(borderThicknessNumbers[2], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessBottom = sampleCoefficient * float.Parse(borderThicknessNumbers[3], System.Globalization.CultureInfo.InvariantCulture);
                }

                var borderColor = ColorTranslator.FromHtml("#000000");
                if (!string.IsNullOrEmpty(styleSelection.BorderBrush))
                {
                    if (styleSelection.BorderBrush.StartsWith("#"))
                    {
                        borderColor = ColorTranslator.FromHtml(styleSelection.BorderBrush);
                    }
                    else
                    {
                        borderColor = Color.FromName(styleSelection.BorderBrush);
                    }
                }

                if (borderThicknessLeft > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)x,
                        x2: (float)x,
                        y1: (float)y,
                        y2: (float)(y + cellHeight),
                        thickness: borderThicknessLeft,
                        color: borderColor));
                }

                if (borderThicknessRight > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)x,
                        x2: (float)(x + cellWidth),
                        y1: (float)y,
                        y2: (float)y,
                        thickness: borderThicknessRight,
                        color: borderColor));
                }

                if (borderThicknessTop > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)(x + cellWidth),
                        x2: (float)(x + cellWidth),
                        y1: (float)y,
                        y2: (float)(y + cellHeight),
                        thickness: borderThicknessTop,
                        color: borderColor));
                }

                if (borderThicknessBottom > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)x,
                        x2: (float)(x + cellWidth),
                        y1: (float)(y + cellHeight),
                        y2: (float)(y + cellHeight),
                        thickness: borderThicknessBottom,
                        color: borderColor));
                }
            }

            // 1. Draw background (block or rounded)

            var backgroundColor = Color.Transparent;
            if (!string.IsNullOrEmpty(styleSelection.Background))
            {
                if(styleSelection.Background.StartsWith("#"))
                {
                    backgroundColor = ColorTranslator.FromHtml(styleSelection.Background);
                }
                else
                {
                    backgroundColor = Color.FromName(styleSelection.Background);
                }
            }

            if (styleSelection.RoundedBackground)
            {
                var diameter = Math.Max(size.Width, size.Height);
                backgrounds.Add(new SvgCircle
                {
                    CenterX = (float)centerX,
                    CenterY = (float)centerY,
                    Radius = (float)diameter / 2,
                    Fill = new SvgColourServer(backgroundColor)
                });
            }
            else
            {
                // This rectangle's fill is parsed from Background directly, falling back to white
                // only when it is null; it does not use backgroundColor from above.
                backgrounds.Add(new SvgRectangle
                {
                    X = (float)x,
                    Y = (float)y,
                    Width = (float)cellWidth,
                    Height = (float)cellHeight,
                    Fill = new SvgColourServer(ColorTranslator.FromHtml(styleSelection.Background ?? "#ffffff"))
                });
            }

            // 2. Draw day number
            var foregroundColor = ColorTranslator.FromHtml("#000000");
            if (!string.IsNullOrEmpty(styleSelection.Foreground))
            {
                if (styleSelection.Foreground.StartsWith("#"))
                {
                    foregroundColor = ColorTranslator.FromHtml(styleSelection.Foreground);
                }
                else
                {
                    foregroundColor = Color.FromName(styleSelection.Foreground);
                }
            }

            // The number is formatted with default integer formatting, so days use ASCII digits in
            // every locale.
            texts.Add(new SvgText
            {
                X = new SvgUnitCollection() { new SvgUnit((float)centerX) },
                Y = new SvgUnitCollection() { new SvgUnit((float)(centerY - (size.Height * heightScale / 2) + size.YOffset * heightScale)) },
                Text = day.Day.ToString(),
                FontFamily = font,
                FontSize = fontSize,
                TextAnchor = SvgTextAnchor.Middle,
                Fill = (new SvgColourServer(foregroundColor))
            });
        }

        /// <summary>
        /// Draws one weekday label at (col, row) of the day area into the shared lists. The grid
        /// calls it once per column; the row and column layouts call it for every day.
        /// </summary>
        private void DrawDayHeader(
            DayOfWeek dayOfWeek,
            int col,
            int row,
            double cellWidth,
            double cellHeight,
            double headerHeight,
            List<SvgElement> texts,
            List<SvgElement> backgrounds,
            List<SvgElement> borders)
        {
            // Determine style
            FlexyMonthStyle.Style styleSelection = dayOfWeek == DayOfWeek.Sunday
                ? Style.WeeklyRestDayHeader
                : Style.WeekdayHeader;

            // A null or empty Letters means one letter. The horizontal layout and rounded
            // backgrounds always force one letter, whatever Letters says.
            var lettersNumber = string.IsNullOrEmpty(styleSelection.Letters) ? 1 : int.Parse(styleSelection.Letters);

            if (Type == FlexyMonthType.Horizontal || styleSelection.RoundedBackground)
            {
                lettersNumber = 1;
            }

            // More than one letter selects the table's Short form, otherwise the Letter form. The
            // table is rebuilt from scratch on every call.
            var dow = lettersNumber > 1 ? GetDayNamesByCulture(Locale)[dayOfWeek].Short : GetDayNamesByCulture(Locale)[dayOfWeek].Letter;

            var dayText = dow;
            var font = styleSelection.FontFamily;

            // Same exact-code font swap as the title, so headers in those scripts use a family
            // with matching glyphs.
            switch (Locale)
            {
                case "ar":
                    font = "Noto Sans Arabic";
                    break;
                case "he":
                    font = "Noto Sans Hebrew";
                    break;
                case "hi":
                    font = "Noto Sans Devanagari";
                    break;
                case "ja":
                    font = "Noto Sans JP";
                    break;
                case "zh-Hans":
                    font = "Noto Sans SC";
                    break;
                case "zh-Hant":
                    font = "Noto Sans TC";
                    break;
                case "ko":
                    font = "Noto Sans KR";
                    break;
                case "ta":
                    font = "Noto Sans Tamil";
                    break;
            }

            var heightScale = float.Parse(styleSelection.Height, System.Globalization.CultureInfo.InvariantCulture);

            // The font is fitted to the widest label of the chosen form across all seven days,
            // measured at size 10, so every header shares one size. The label actually drawn is
            // still this day's dow.
            if (lettersNumber == 1)
            {
                dayText = GetDayNamesByCulture(Locale).Select(d => d.Value.Letter).MaxBy(s => s.Length);
                dayText = GetDayNamesByCulture(Locale).Select(d => d.Value.Letter).MaxBy(s => GetTextBoundingRect(s, 10, font).Width);
            }
            else
            {
                dayText = GetDayNamesByCulture(Locale).Select(d => d.Value.Short).MaxBy(s => GetTextBoundingRect(s, 10, font).Width);
            }

            var availableWidth = cellWidth;
            var availableHeight = cellHeight;
            // With a rounded background, the text is fitted into a square of the cell height so it
            // sits inside the circle.
            if (styleSelection.RoundedBackground)
            {
                availableWidth = availableHeight;
            }

            var fontSize = FindFittingBaseFontSize(
                dayText,
                font,
                availableWidth,
                availableHeight,
                scaleFactor: 1.2f);

            // The drawn label's metrics place the SVG text. The widest label's metrics set the
            // circle, so all header circles match.
            var size = GetTextBoundingRect(dow, fontSize, font);

            var maxCharSizeText = GetTextBoundingRect(dayText, fontSize, font);

            var relativeHeight = Style.HasAnyRoundedBackground() ? 0.8f : 1f;
            heightScale = heightScale * relativeHeight;

            fontSize = fontSize * heightScale;

            // Calculate cell position
            double x = this.offsetX + col * cellWidth;
            double y = this.offsetY + headerHeight + row * cellHeight;
            double centerX = x + cellWidth / 2;
            double centerY = y + cellHeight / 2;

            if (Type == FlexyMonthType.Grid &&
                    !string.IsNullOrEmpty(styleSelection.BorderThickness))
            {
                float borderThicknessLeft = 0,
                    borderThicknessRight = 0,
                    borderThicknessTop = 0,
                    borderThicknessBottom = 0;

                var sampleCoefficient = 2;

                var borderThicknessNumbers = styleSelection.BorderThickness.Split(",", StringSplitOptions.RemoveEmptyEntries);
                if (borderThicknessNumbers.Count() == 1)
                {
                    var number = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessBottom = number;
                    borderThicknessTop = number;
                    borderThicknessRight = number;
                    borderThicknessLeft = number;
                }
                else if (borderThicknessNumbers.Count() == 2)
                {
                    borderThicknessLeft = borderThicknessTop = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessRight = borderThicknessBottom = sampleCoefficient * float.Parse(borderThicknessNumbers[1], System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    borderThicknessLeft = sampleCoefficient * float.Parse(borderThicknessNumbers[0], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessRight = sampleCoefficient * float.Parse(borderThicknessNumbers[1], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessTop = sampleCoefficient * float.Parse(borderThicknessNumbers[2], System.Globalization.CultureInfo.InvariantCulture);
                    borderThicknessBottom = sampleCoefficient * float.Parse(borderThicknessNumbers[3], System.Globalization.CultureInfo.InvariantCulture);
                }

                var borderColor = ColorTranslator.FromHtml("#000000");
                if (!string.IsNullOrEmpty(styleSelection.BorderBrush))
                {
                    if (styleSelection.BorderBrush.StartsWith("#"))
                    {
                        borderColor = ColorTranslator.FromHtml(styleSelection.BorderBrush);
                    }
                    else
                    {
                        borderColor = Color.FromName(styleSelection.BorderBrush);
                    }
                }

                if (borderThicknessLeft > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)x,
                        x2: (float)x,
                        y1: (float)y,
                        y2: (float)(y + cellHeight),
                        thickness: borderThicknessLeft,
                        color: borderColor));
                }

                if (borderThicknessRight > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)x,
                        x2: (float)(x + cellWidth),
                        y1: (float)y,
                        y2: (float)y,
                        thickness: borderThicknessRight,
                        color: borderColor));
                }

                if (borderThicknessTop > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)(x + cellWidth),
                        x2: (float)(x + cellWidth),
                        y1: (float)y,
                        y2: (float)(y + cellHeight),
                        thickness: borderThicknessTop,
                        color: borderColor));
                }

                if (borderThicknessBottom > 0)
                {
                    borders.Add(GetBorderLine(
                        x1: (float)x,
                        x2: (float)(x + cellWidth),
                        y1: (float)(y + cellHeight),
                        y2: (float)(y + cellHeight),
                        thickness: borderThicknessBottom,
                        color: borderColor));
                }
            }

            // 1. Draw background (block or rounded)

            var backgroundColor = Color.Transparent;
            if (!string.IsNullOrEmpty(styleSelection.Background))
            {
                if(styleSelection.Background.StartsWith("#"))
                {
                    backgroundColor = ColorTranslator.FromHtml(styleSelection.Background);
                }
                else
                {
                    backgroundColor = Color.FromName(styleSelection.Background);
                }
            }

            // The circle diameter is the larger of the widest label's width and its line height,
            // both at the unscaled size.
            if (styleSelection.RoundedBackground)
            {
                var diameter = Math.Max(maxCharSizeText.Width, maxCharSizeText.Height);
                backgrounds.Add(new SvgCircle
                {
                    CenterX = (float)centerX,
                    CenterY = (float)centerY,
                    Radius = (float)(diameter / 2),
                    Fill = new SvgColourServer(backgroundColor)
                });
            }
            else
            {
                backgrounds.Add(new SvgRectangle
                {
                    X = (float)x,
                    Y = (float)y,
                    Width = (float)cellWidth,
                    Height = (float)cellHeight,
                    Fill = new SvgColourServer(backgroundColor)
                });
            }

            // 2. Draw day letters
            var foregroundColor = ColorTranslator.FromHtml("#000000");
            if (!string.IsNullOrEmpty(styleSelection.Foreground))
            {
                if (styleSelection.Foreground.StartsWith("#"))
                {
                    foregroundColor = ColorTranslator.FromHtml(styleSelection.Foreground);
                }
                else
                {
                    foregroundColor = Color.FromName(styleSelection.Foreground);
                }
            }

            // For a registered family, the label is rendered at the scaled size into a PNG the
            // size of the cell and placed at the cell's top-left. GenerateImageBase64 centres it
            // inside the image.
            var previewFontUrl = Fonts.FirstOrDefault(f => f.FamilyName == font)?.Url;
            if (previewFontUrl != null)
            {
                var base64 = GenerateTextImageBase64(
                    text: dow,
                    fontPath: previewFontUrl,
                    fontSize: fontSize,
                    width: (int)Math.Ceiling(cellWidth),
                    height: (int)Math.Ceiling(cellHeight),
                    color: new SkiaSharp.SKColor(
                        foregroundColor.R,
                        foregroundColor.G,
                        foregroundColor.B,
                        foregroundColor.A));

                texts.Add(new SvgImage()
                {
                    Width = new SvgUnit((float)(cellWidth)),
                    Height = new SvgUnit((float)(cellHeight)),
                    X = new SvgUnit((float)(x)),
                    Y = new SvgUnit((float)(y)),
                    Href = "data:image/png;base64," + base64
                });
            }
            else
            {
                texts.Add(
                    new SvgText
                    {
                        X = new SvgUnitCollection() { new SvgUnit((float)centerX) },
                        Y = new SvgUnitCollection() { new SvgUnit((float)(centerY - (size.Height * heightScale / 2) + size.YOffset * heightScale)) },
                        Text = dow,
                        FontFamily = font,
                        FontSize = fontSize,
                        TextAnchor = SvgTextAnchor.Middle,
                        Fill = (new SvgColourServer(foregroundColor))
                    });
            }
        }

        /// <summary>
        /// Returns full, short and one-letter names for every DayOfWeek. Cultures starting with
        /// "zh", "ar" or "he", and exactly "ta", use the literal tables below. Other cultures
        /// derive them from CultureInfo. The CultureInfo is created first, so the culture name must
        /// resolve even when a table is used.
        /// </summary>
        private Dictionary<DayOfWeek, (string Full, string Short, string Letter)> GetDayNamesByCulture(string culture)
        {
            var cultureInfo = new CultureInfo(culture);
            var dict = new Dictionary<DayOfWeek, (string, string, string)>();

            if (culture.StartsWith("zh"))
            {
                dict[DayOfWeek.Monday] = ("一", "一", "一");
                dict[DayOfWeek.Tuesday] = ("二", "二", "二");
                dict[DayOfWeek.Wednesday] = ("三", "三", "三");
                dict[DayOfWeek.Thursday] = ("四", "四", "四");
                dict[DayOfWeek.Friday] = ("五", "五", "五");
                dict[DayOfWeek.Saturday] = ("六", "六", "六");
                dict[DayOfWeek.Sunday] = ("日", "日", "日");
            }
            else if (culture == "ta")
            {
                dict[DayOfWeek.Monday] = ("திங்கள்", "திங்", "தி");
                dict[DayOfWeek.Tuesday] = ("செவ்வாய்", "செவ்", "செ");
                dict[DayOfWeek.Wednesday] = ("புதன்", "புத", "பு");
                dict[DayOfWeek.Thursday] = ("வியாழன்", "வியா", "வி");
                dict[DayOfWeek.Friday] = ("வெள்ளி", "வெள்", "வெ");
                dict[DayOfWeek.Saturday] = ("சனி", "சனி", "ச");
                dict[DayOfWeek.Sunday] = ("ஞாயிறு", "ஞாயி", "ஞ");
            }
            else if (culture.StartsWith("ar"))
            {
                dict[DayOfWeek.Monday] = ("الاثنين", "اثن", "إ");
                dict[DayOfWeek.Tuesday] = ("الثلاثاء", "ثلث", "ث");
                dict[DayOfWeek.Wednesday] = ("الأربعاء", "أرب", "أ");
                dict[DayOfWeek.Thursday] = ("الخميس", "خمي", "خ");
                dict[DayOfWeek.Friday] = ("الجمعة", "جمع", "ج");
                dict[DayOfWeek.Saturday] = ("السبت", "سبت", "س");
                dict[DayOfWeek.Sunday] = ("الأحد", "أحد", "أ");
            }
            else if (culture.StartsWith("he"))
            {
                dict[DayOfWeek.Monday] = ("יום שני", "ב׳", "ב׳");
                dict[DayOfWeek.Tuesday] = ("יום שלישי", "ג׳", "ג׳");
                dict[DayOfWeek.Wednesday] = ("יום רביעי", "ד׳", "ד׳");
                dict[DayOfWeek.Thursday] = ("יום חמישי", "ה׳", "ה׳");
                dict[DayOfWeek.Friday] = ("יום שישי", "ו׳", "ו׳");
                dict[DayOfWeek.Saturday] = ("שבת", "ש׳", "ש׳");
                dict[DayOfWeek.Sunday] = ("יום ראשון", "א׳", "א׳");
            }
            else
            {
                // Stepping one day at a time from a fixed start for seven iterations fills each
                // DayOfWeek key exactly once.
                var today = new DateTime(2000, 01, 01);
                for (int i = 0; i < 7; i++)
                {
                    // The derived Short form is the first three characters (one for "ja"
                    // prefixes), and Letter is the first character of the title-cased full name.
                    // Every full name must therefore be at least three characters long outside
                    // "ja".
                    var full = cultureInfo.TextInfo.ToTitleCase(today.ToString("dddd", cultureInfo));

                    if (culture.StartsWith("ja"))
                    {
                        dict[today.DayOfWeek] = (full, full.Substring(0, 1), full.Substring(0, 1));
                    }
                    else
                    {
                        dict[today.DayOfWeek] = (full, full.Substring(0, 3), full.Substring(0, 1));
                    }

                    today = today.AddDays(1);
                }
            }

            return dict;
        }

        /// <summary>
        /// Compares by character count, not rendered width, and keeps the earlier month on a tie
        /// because the test is strictly greater. The result only feeds the title size fit.
        /// </summary>
        private string GetLongestMonth()
        {
            string sample = string.Empty;

            for (int month = 1; month < 13; month++)
            {
                var result = GetMonthName(month, this.Locale, false);

                if (result.Length > sample.Length)
                {
                    sample = result;
                }
            }

            return sample;
        }

        /// <summary>
        /// "ta" uses the literal table below; other cultures use the culture's month names. The
        /// abbreviated form strips periods and upper-cases with the current culture; the full form
        /// is title-cased with the target culture's TextInfo.
        /// </summary>
        private string GetMonthName(int month, string culture, bool abbreviated = false)
        {
            var cultureInfo = new CultureInfo(culture);

            if (culture == "ta")
            {
                var months = new Dictionary<int, string>
                {
                    { 1, "ஜனவரி" }, { 2, "பிப்ரவரி" }, { 3, "மார்ச்" },
                    { 4, "ஏப்ரல்" }, { 5, "மே" }, { 6, "ஜூன்" },
                    { 7, "ஜூலை" }, { 8, "ஆகஸ்டு" }, { 9, "செப்டம்பர்" },
                    { 10, "அக்டோபர்" }, { 11, "நவம்பர்" }, { 12, "டிசம்பர்" }
                };
                return months[month];
            }

            if (abbreviated)
            {
                return cultureInfo.DateTimeFormat.GetAbbreviatedMonthName(month).Replace(".", "").ToUpper();
            }

            return cultureInfo.TextInfo.ToTitleCase(cultureInfo.DateTimeFormat.GetMonthName(month));
        }

        /// <summary>
        /// Lays out 7 columns and 6 week rows plus the header row, so the height left under the
        /// title is split into 7 equal rows. Days start on the Monday on or before the 1st, so a
        /// month starting on a Wednesday begins two days earlier. 42 consecutive days are drawn,
        /// and adjacent-month days pick up the OtherMonthDay style.
        /// </summary>
        private void RenderGridLayout(SvgDocument doc, List<SvgElement> texts, List<SvgElement> backgrounds, List<SvgElement> borders, double headerHeight)
        {
            int columns = 7;
            int rows = 6;
            // For example, an internalHeight of 800 with a 100 title band gives cells 700 / 7 =
            // 100 tall.
            double cellHeight = (this.internalHeight - headerHeight) / (rows + 1);
            double cellWidth = this.internalWidth / columns;

            var firstDay = new DateTime(this.Year, this.Month, 1);
            var currentDay = firstDay;
            while (currentDay.DayOfWeek != DayOfWeek.Monday)
            {
                currentDay = currentDay.AddDays(-1);
            }

            var startDay = currentDay;

            int row = 0;
            int col = 0;
            for (int i = 0; i < columns * rows; i++)
            {
                DrawDayCell(startDay, col, row + 1, cellWidth, cellHeight, headerHeight, texts, backgrounds, borders);
                col++;
                if (col == columns)
                {
                    col = 0;
                    row++;
                }
                startDay = startDay.AddDays(1);
            }

            // The headers reuse the Monday start, so the labels run Monday to Sunday. They are
            // added after the cells, which puts them later in each shared list.
            startDay = currentDay;
            for (int i = 0; i < columns; i++)
            {
                DrawDayHeader(startDay.DayOfWeek, i, 0, cellWidth, cellHeight, headerHeight, texts, backgrounds, borders);
                startDay = startDay.AddDays(1);
            }
        }

        /// <summary>
        /// One column per day of the month, with the weekday label in row 0 and the number in row
        /// 1. The space under the title is split into two rows. For example, 800 wide over 31 days
        /// gives cells about 25.8 wide.
        /// </summary>
        private void RenderHorizontalLayout(SvgDocument doc, List<SvgElement> texts, List<SvgElement> backgrounds, List<SvgElement> borders, double headerHeight)
        {
            int days = DateTime.DaysInMonth(Year, Month);
            double cellHeight = (this.internalHeight - headerHeight) / 2;
            double cellWidth = this.internalWidth / days;

            var currentDay = new DateTime(Year, Month, 1);

            for (int i = 0; i < days; i++)
            {
                DrawDayHeader(currentDay.DayOfWeek, i, 0, cellWidth, cellHeight, headerHeight, texts, backgrounds, borders);
                DrawDayCell(currentDay, i, 1, cellWidth, cellHeight, headerHeight, texts, backgrounds, borders);
                currentDay = currentDay.AddDays(1);
            }
        }

        /// <summary>
        /// One row per day, with the weekday label in column 0 and the number in column 1. The
        /// width is split in half and the height under the title is split by the number of days.
        /// </summary>
        private void RenderVerticalLayout(SvgDocument doc, List<SvgElement> texts, List<SvgElement> backgrounds, List<SvgElement> borders, double headerHeight)
        {
            int days = DateTime.DaysInMonth(Year, Month);
            double cellHeight = (this.internalHeight - headerHeight) / days;
            double cellWidth = this.internalWidth / 2;

            var currentDay = new DateTime(Year, Month, 1);

            for (int i = 0; i < days; i++)
            {
                DrawDayHeader(currentDay.DayOfWeek, 0, i, cellWidth, cellHeight, headerHeight, texts, backgrounds, borders);
                DrawDayCell(currentDay, 1, i, cellWidth, cellHeight, headerHeight, texts, backgrounds, borders);
                currentDay = currentDay.AddDays(1);
            }
        }

        /// <summary>
        /// The drawable height excludes the fixed margin at top and bottom, so a Height of 860
        /// leaves 800.
        /// </summary>
        private double internalHeight => this.Height - (margin * 2);

        private double internalWidth => this.Width - (margin * 2);

        /// <summary>
        /// A fixed margin in SVG user units on every side, independent of the canvas size.
        /// </summary>
        private double margin => 30;

        private double marginPercentage => 0.01;

        /// <summary>
        /// The content area starts one margin in from the left and top; every layout position adds
        /// these offsets.
        /// </summary>
        private double offsetX => this.margin;

        private double offsetY => this.margin;
    }
}
