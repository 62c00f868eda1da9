/*
 * Turns lists of print requests into rendered pages and sends them to an Ixvono SDK printer, using
 * the option tables in IxvonoSystemOptions to choose media sizes, layouts, slitter and crease
 * settings and overcoat finishes. Print takes the leading images that share duplex mode, media
 * size, overcoat and DPI. It then groups them under duplex rules, rewind rules or a plain
 * fallback, composes each page with ImageMagick and configures the printer before sending it.
 * Every printed image is tagged with an expected CounterP value kept in a static per-serial-number
 * dictionary, which VerifyPrinterRestart can reset. Status reads go through GetStatus, which logs
 * each result and replaces a repeat of the previous one with "*".
 */
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;
using ImageMagick;
using Newtonsoft.Json;
using NLog;
using System.Globalization;
using static Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSystemOptions;

namespace Fit.ZenmeNix.Base.Printing.Ixvono
{
    public class IxvonoPrinter(IxvonoSdkPrinter sdkPrinter, IxvonoSystemOptions options)
    {
        /// <summary>
        /// Result entry for one submitted image: its Id and the value the expected-counter
        /// dictionary had when the sheet carrying it was sent.
        /// </summary>
        public class PrintedImage
        {
            public long ExpectedCounterP { get; init; }
            public string? Id { get; init; }
        }

        public class PrintImage
        {
            /// <summary>
            /// Shared placeholder with no Compose delegate, used to pad duplex sides and to leave
            /// cells or pages white.
            /// </summary>
            public static readonly PrintImage Blank = new();
            /// <summary>
            /// Produces the image file on demand; Print awaits it only when the image is laid out
            /// on a page.
            /// </summary>
            public Func<Task<FileInfo>>? Compose { get; init; }
            public string? CreaseLines { get; init; }
            public int Dpi { get; init; }
            public bool Duplex { get; init; }
            public string? DuplexFlipMode { get; init; }
            public string? Id { get; init; }
            public bool IsBlank => this.Compose is null;
            public string? MediaSize { get; init; }
            public string? OvercoatFinish { get; init; }
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last status line written by GetStatus, shared by all instances and guarded by the lock
        /// on logger.
        /// </summary>
        private static string lastLog = string.Empty;

        private IxvonoSdkPrinter printer = sdkPrinter;

        private IxvonoSystemOptions systemOptions = options;

        /// <summary>
        /// Fallback for Model and MediaSize when no option entry matches.
        /// </summary>
        private const string ERROR = "ERROR";

        /// <summary>
        /// This is static and keyed by serial number, so every IxvonoPrinter instance for the same
        /// device shares one expected counter within this process.
        /// </summary>
        private static Dictionary<string, long> latestExpectedCounterP = [];

        /// <summary>
        /// Read from the SDK on first use; Refresh replaces this field so the next access queries
        /// the printer again.
        /// </summary>
        private Lazy<IxvonoSdkPrinterBaseInfo> baseInfo = new Lazy<IxvonoSdkPrinterBaseInfo>(sdkPrinter.GetBaseInfo);

        /// <summary>
        /// Also read on first use, but Refresh does not replace it, so it keeps its first value for
        /// the life of the instance.
        /// </summary>
        private Lazy<IxvonoSdkPrinterExtendedInfo> extendedInfo = new Lazy<IxvonoSdkPrinterExtendedInfo>(sdkPrinter.GetExtendedInfo);
        public string FirmwVersion => this.baseInfo.Value.FirmwVersion;

        public decimal FirmwVersionNumber => ParseFirmwareVersion(this.FirmwVersion);

        public bool IsAvailable => this.GetStatus().Activity != StatusActivity.Error;

        public bool IsDS80D => this.Model.SafeEquals("DS80D", StringComparison.OrdinalIgnoreCase);

        public bool IsPrinting => this.GetStatus().Activity == StatusActivity.Printing;

        public bool IsPrintRetrySupported
        {
            get
            {
                if (this.IsDS80D) return false;

                // Status codes for which retry is reported as supported; any other code gives
                // false.
                var UnavailableStatuses = new string[] { "STATUS_USUALLY_PAPER_END", "STATUS_USUALLY_RIBBON_END", "STATUS_SETTING_COVER_OPEN", "STATUS_SETTING_SCRAPBOX_ERR" };
                var status = this.GetStatus();
                if (UnavailableStatuses.Contains(status.Code)) return true;

                return false;
            }
        }

        public string Media => this.baseInfo.Value.Media;

        /// <summary>
        /// Picks the first media class whose lot-number prefix begins the printer's lot number, or
        /// "Normal" when neither side has content or none matches.
        /// </summary>
        public string MediaClass => this.systemOptions.MediaClasses.FirstOrDefault(x => x.MediaLotNo.HasContent() && this.MediaLotNo.HasContent() && this.MediaLotNo.StartsWith(x.MediaLotNo!))?.Id ?? "Normal";

        public long MediaCounter => this.baseInfo.Value.MediaCounter;

        public string MediaLotNo => this.baseInfo.Value.MediaLotNo;

        /// <summary>
        /// Maps the loaded media reported by the printer to a configured size Id, comparing
        /// case-insensitively.
        /// </summary>
        public string MediaSize => this.systemOptions.MediaSizes.FirstOrDefault(x => x.Media.SafeEquals(this.baseInfo.Value.Media, StringComparison.OrdinalIgnoreCase))?.Id ?? ERROR;

        /// <summary>
        /// Resolved once at construction from the SDK DeviceID, unlike the baseInfo properties,
        /// which Refresh can reload.
        /// </summary>
        public string Model { get; } = options.Models.FirstOrDefault(x => x.DeviceID == sdkPrinter.DeviceID)?.Id ?? ERROR;

        public string SerialNo => this.baseInfo.Value.SerialNo;

        public static decimal ParseFirmwareVersion(string firmware)
        {
            try
            {
                // Replaces runs of 2, 3, … spaces with one space so Split can take the second
                // token; e.g. "FW  1.23a" becomes "FW 1.23a", giving "1.23a".
                for (int x = 2; x < firmware.Length; x++)
                {
                    firmware = firmware.Replace(new string(' ', x), " ");
                }
                var versionStr = firmware.Split(' ')[1];
                string sanitisedVersionStr = string.Empty;
                // Keeps only digits and dots: "1.23a" becomes "1.23", which parses to 1.23, while
                // "V1.2.3" becomes "1.2.3", fails TryParse and yields 999.
                foreach (var c in versionStr)
                {
                    if (char.IsDigit(c) || c == '.')
                    {
                        sanitisedVersionStr += c;
                    }
                }

                // en-US culture makes '.' the decimal separator whatever the machine culture is.
                if (decimal.TryParse(sanitisedVersionStr, NumberStyles.Any, new CultureInfo("en-US"), out decimal version))
                {
                    return version;
                }
                else
                {
                    return 999;
                }
            }
            catch
            {
                // A missing second token or any other exception also yields 999.
                return 999;
            }
        }

        public long GetCounterP()
        {
            return this.printer.GetPrintingInfo().CounterP;
        }

        public ExtensionStatus GetExtensionStatus()
        {
            return this.systemOptions.GetExtensionStatus(this.extendedInfo.Value.ExtensionStatus);
        }

        public Status GetStatus()
        {
            var status = this.printer.GetStatus();
            // Maps the raw SDK status to this code's Status via the options table.
            var result = this.systemOptions.GetStatus(status);

            // The lock serialises access to the static lastLog across instances and threads.
            lock (logger)
            {
                string resultText = JsonConvert.SerializeObject(result);
                string msg = $"{status} => {resultText}";
                // An unchanged status/result pair is logged only as "*", so polling loops such as
                // WaitForFreeBuffer do not repeat the full text.
                if (lastLog != msg)
                {
                    logger.Info(msg);
                }
                else
                {
                    logger.Info("*");
                }
                lastLog = msg;
            }

            return result;
        }

        public List<string> GetSupportedMediaSizes()
        {
            // Item1 of each supported pair is the size Id; duplicates are removed.
            return this.systemOptions.GetSupportedMediaSizes(this.Model, this.MediaSize).Select(x => x.Item1).Distinct().ToList();
        }

        public List<string> GetSupportedOvercoatFinishes()
        {
            return this.systemOptions.OvercoatFinishes.Select(x => x.Id).Distinct().ToList();
        }

        /// <summary>
        /// Sends at most one run of compatible images per call and returns entries only for images
        /// actually sent, so the caller can tell which remain.
        /// </summary>
        public async Task<List<PrintedImage>> Print(List<PrintImage> images)
        {
            var result = new List<PrintedImage>();
            if (images.Count == 0) return result;
            // A CounterP of zero is the same condition VerifyPrinterRestart checks before
            // resetting the counter to 100; nothing prints until that happens.
            if (GetCounterP() == 0) return result;
            if (!CanContinuePrinting()) return result;

            var printGroups = new List<(string MediaSize, PrintImage Template, List<PrintImage> ImageSet)>();

            var template = images.First();
            // First throws if the template's media size has no entry in the options.
            var mediaSize = this.systemOptions.MediaSizes.First(x => x.Id.SafeEquals(template.MediaSize, StringComparison.OrdinalIgnoreCase));
            // Exactly 300 DPI keeps rule and slitter sizes as configured; any other DPI doubles
            // them.
            int resolutionMultiply = (template.Dpi == 300) ? 1 : 2;
            // Slitter is scaled by 300 pixels per unit and the multiplier, e.g. a Slitter of 2.0
            // at 600 DPI gives 2 × 600 = 1200 pixels.
            int slitterInPixels = Convert.ToInt32(mediaSize.Slitter * (300 * resolutionMultiply));

            // Leading images that match the first image in duplex mode, media size, overcoat and
            // DPI; the template always matches itself, so this list is never empty.
            List<PrintImage> manyToTakeImages = images.TakeWhile(x => CanExistsInSameSet(template, x)).ToList();

            if (template.Duplex)
            {
                // A duplex sheet needs space for both sides, so at least two free buffer slots are
                // required.
                if (this.printer.GetPrintingInfo().FreeBuffer < 2) return result;

                // Rules apply when the model matches, the installed size list is empty or contains
                // the loaded size, and the rule's size equals the requested one; larger Prints
                // values are tried first.
                var duplexRules = this.systemOptions.DuplexRules
                    .Where(x => x.ContainsModel(this.Model) && (x.InstalledMediaSizes.IsNullOrEmpty() || x.ContainsInstalledMediaSize(this.MediaSize)) && x.MediaSize.SafeEquals(template.MediaSize, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.Prints);
                foreach (var duplexRule in duplexRules)
                {
                    int imagesPerSet = mediaSize.Rows * mediaSize.Columns;
                    // For Prints p and n images per side, the counts tried run from 2n(p−1)+1 up
                    // to 2np, largest first; with n = 1 and p = 2 that is 4 then 3, and with p = 1
                    // it is 2 then 1.
                    int minImagesCount = ((duplexRule.Prints - 1) * 2 * imagesPerSet) + 1;
                    int maxImagesCount = (duplexRule.Prints * 2 * imagesPerSet) - minImagesCount + 1;

                    foreach (int i in Enumerable.Range(minImagesCount, maxImagesCount).Reverse())
                    {
                        List<PrintImage> thisRuleSet = [.. manyToTakeImages.Take(i)];
                        // Only the first count for which enough images exist produces groups; the
                        // printGroups.Count check blocks every later rule and count.
                        if (thisRuleSet.Count == i && printGroups.Count == 0)
                        {
                            // Even positions become fronts and odd positions backs, as found by
                            // IndexOf: for five images, 0, 2, 4 are fronts and 1, 3 are backs.
                            var fronts = thisRuleSet.Where(x => thisRuleSet.IndexOf(x) % 2 == 0).ToList();
                            var backs = thisRuleSet.Where(x => thisRuleSet.IndexOf(x) % 2 == 1).ToList();

                            var frontMediaSize = this.systemOptions.MediaSizes.First(x => x.Id.SafeEquals(duplexRule.FrontMediaSize, StringComparison.OrdinalIgnoreCase));
                            var rearMediaSize = this.systemOptions.MediaSizes.First(x => x.Id.SafeEquals(duplexRule.RearMediaSize, StringComparison.OrdinalIgnoreCase));

                            // The front group is added first and the rear second; the print loop
                            // relies on this order when it toggles isFront.
                            printGroups.Add((frontMediaSize.Id, template, mediaSize.SwapFrontRear ? backs : fronts));
                            printGroups.Add((rearMediaSize.Id, template, mediaSize.SwapFrontRear ? fronts : backs));

                            if (mediaSize.ReverseOrderFront)
                            {
                                // List.Reverse here reverses that group's image list in place, and
                                // the tuple shares the same list.
                                printGroups.FirstOrDefault(x => x.MediaSize == frontMediaSize.Id).ImageSet.Reverse();
                            }
                            if (mediaSize.ReverseOrderRear)
                            {
                                printGroups.FirstOrDefault(x => x.MediaSize == rearMediaSize.Id).ImageSet.Reverse();
                            }
                        }
                    }
                }

                // Pads shorter sides with Blank so both sides hold equal counts; with three
                // images, fronts hold 2 and backs 1, so backs get one Blank.
                var maxImagesGroups = printGroups.Count == 0 ? 0 : printGroups.Max(x => x.ImageSet.Count);
                var itemsToFillWithBlank = printGroups.Where(x => x.ImageSet.Count != maxImagesGroups);
                if (itemsToFillWithBlank.Any())
                {
                    foreach (var toFill in itemsToFillWithBlank)
                    {
                        for (int i = 0; i < (maxImagesGroups - toFill.ImageSet.Count); i++)
                        {
                            toFill.ImageSet.Add(PrintImage.Blank);
                        }
                    }
                }
            }

            if (printGroups.Count == 0)
            {
                var rewindRules = this.systemOptions.RewindRules
                    .Where(x => x.ContainsModel(this.Model) && x.ContainsInstalledMediaSize(this.MediaSize) && x.MediaSize == template.MediaSize)
                    .OrderByDescending(x => x.Prints)
                    .ToList();

                // CounterH decides which rewind rules fit the printer's current print count.
                int totalPrints = (int)this.printer.GetPrintingInfo().CounterH;
                foreach (var rewindRule in rewindRules)
                {
                    // Rules for more than two prints always qualify; others only when CounterH
                    // divides evenly, e.g. Prints 2 qualifies at CounterH 8 but not at 7.
                    if (rewindRule.Prints > 2 || totalPrints % rewindRule.Prints == 0)
                    {
                        int prints = rewindRule.Prints;
                        var thisRuleSet = manyToTakeImages.Take(prints).ToList();
                        // As with duplex rules, only the first rule with enough images creates a
                        // group, and it prints under the rule's MediaSizeToSet.
                        if (thisRuleSet.Count == prints && printGroups.Count == 0)
                        {
                            var ordered = thisRuleSet.Take(rewindRule.Prints).ToList();
                            printGroups.Add((rewindRule.MediaSizeToSet, template, ordered));
                        }
                    }
                }
            }

            if (printGroups.Count == 0)
            {
                // Fallback when no rule applied: all compatible images go out under the requested
                // media size.
                printGroups.Add((template.MediaSize, template, manyToTakeImages));
            }

            // isFront toggles once per duplex group, so the first duplex group is the front and
            // the second the back; for simplex it stays false.
            bool isFront = false;
            List<bool> isPrintImageVerticalList = [];
            foreach (var group in printGroups)
            {
                var groupTemplate = group.Template;
                if (groupTemplate.Duplex)
                {
                    isFront = !isFront;
                }
                if (isFront)
                {
                    // Each front starts a new orientation list, so a back is compared only with
                    // the front it pairs with.
                    isPrintImageVerticalList.Clear();
                }
                var groupMediaSize = this.systemOptions.MediaSizes.First(x => x.Id == group.MediaSize);

                ushort? slitterPosition = null;
                // With no slitter and two columns, the cut goes at mid-width times 100; a Width of
                // 6 gives 300.
                if ((slitterInPixels == 0) && (mediaSize.Columns == 2))
                {
                    double centerOfPage = mediaSize.Width / 2.0;
                    slitterPosition = Convert.ToUInt16(centerOfPage * 100);
                }
                else if (slitterInPixels > 0)
                {
                    // Converts slitter pixels back to units times 100; 1200 pixels at 600 DPI
                    // gives 1200 / 600 × 100 = 200.
                    slitterPosition = Convert.ToUInt16(((double)slitterInPixels / (double)(300 * resolutionMultiply)) * 100);
                }

                IxvonoSdkPrinterConfiguration.CreaseLinesArgs? commonCreaseLines = null;
                // A crease string on the image overrides the media size's default.
                var thisCreaseLinesString = template.CreaseLines.OrDefault(mediaSize.CreaseLines);
                if (thisCreaseLinesString.HasContent())
                {
                    (ushort numOfCreaseLine, ushort numOfPerPos, ushort pitchOfPerPos, ushort[] posOfCreaseLine) = ParseCreaseLinesString(thisCreaseLinesString!);
                    commonCreaseLines = new IxvonoSdkPrinterConfiguration.CreaseLinesArgs
                    {
                        NumOfCreaseLine = numOfCreaseLine,
                        NumOfPerPos = numOfPerPos,
                        PitchOfPerPos = pitchOfPerPos,
                        PosOfCreaseLine = posOfCreaseLine,
                    };
                }

                // Slitter and crease settings are sent with simplex sheets and with the front of a
                // duplex sheet; its back goes without them.
                var printerConfiguration = new IxvonoSdkPrinterConfiguration
                {
                    MediaSize = groupMediaSize.SetMediaSize,
                    SlitterPosition = isFront || !groupTemplate.Duplex ? slitterPosition : default,
                    CreaseLines = isFront || !groupTemplate.Duplex ? commonCreaseLines : null,
                    OvercoatFinish = this.systemOptions.OvercoatFinishes.First(x => x.Id == groupTemplate.OvercoatFinish).SetOvercoatFinish,
                    Resolution = groupTemplate.Dpi,
                    RetryControl = 0,
                };
                // Status and buffer are checked again before each group is configured, and
                // printing stops with the results so far.
                if (!CanContinuePrinting()) return result;

                this.printer.ConfigurePrinter(printerConfiguration);

                // Page pixel size comes from the first rule for this media size and model;
                // pageWidth and pageHeight below read it directly.
                var rule = this.systemOptions.Rules.Where(x => x.MediaSize.SafeEquals(groupMediaSize.Id, StringComparison.OrdinalIgnoreCase) && x.ContainsModel(this.Model)).FirstOrDefault();
                // A group of images is cut into pages of Rows × Columns; an empty group still
                // yields one empty chunk, which prints a white page and adds no entries.
                foreach (var printImagesSet in group.ImageSet.Chunk(groupTemplate.Duplex ? mediaSize.Columns * mediaSize.Rows : mediaSize.Columns * mediaSize.Rows).DefaultIfEmpty([]))
                {
                    if (groupTemplate.Duplex)
                    {
                        // Duplex waits until the buffer frees up, while simplex stops at once when
                        // it is full.
                        if (WaitForFreeBuffer() < 0) return result;
                    }
                    else
                    {
                        if (this.printer.GetPrintingInfo().FreeBuffer == 0) return result;
                    }

                    // Rule sizes are in 300-DPI pixels, so other DPI values double them.
                    int pageWidth = rule.Width * resolutionMultiply;
                    int pageHeight = rule.Height * resolutionMultiply;
                    MagickImage? magickImage = null;
                    try
                    {
                        // A single image on a 1×1 layout with no slitter is loaded at its own size
                        // with no fit to a cell.
                        if ((printImagesSet.Length == 1) && (slitterInPixels == 0) && (mediaSize.Columns == 1) && (mediaSize.Rows == 1))
                        {
                            var printImage = printImagesSet.Single();
                            if (!printImage.IsBlank)
                            {
                                var image = await printImage.Compose!.Invoke();
                                magickImage = new MagickImage(image);
                                if (mediaSize.Rotation != 0)
                                {
                                    // A media rotation replaces the duplex flip check on this
                                    // path.
                                    magickImage.Distort(DistortMethod.ScaleRotateTranslate, 1.0, mediaSize.Rotation);
                                }
                                else if (template.Duplex)
                                {
                                    if (isFront)
                                    {
                                        // Fronts record whether they are vertical or near-square
                                        // so the matching back can decide on a flip.
                                        isPrintImageVerticalList.Add(IsVerticalOrSquareWithTolerance(magickImage.Width, magickImage.Height));
                                    }
                                    else
                                    {
                                        var isBackVertical = IsVerticalOrSquareWithTolerance(magickImage.Width, magickImage.Height);
                                        // On this path the back always compares with the front's
                                        // first entry.
                                        var isFrontVertical = isPrintImageVerticalList.ElementAtOrDefault(0);
                                        var areBothSideVertical = isBackVertical && isBackVertical == isFrontVertical;
                                        if (HasToFlip(template.DuplexFlipMode!, areBothSideVertical))
                                        {
                                            magickImage.Rotate(180);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A Blank single image becomes a white page of the rule size.
                                magickImage = new MagickImage(MagickColors.White, (uint)pageWidth, (uint)pageHeight);
                            }
                        }
                        else
                        {
                            // The canvas keeps the rule size even when the grid width is narrowed
                            // below.
                            magickImage = new MagickImage(MagickColors.White, (uint)pageWidth, (uint)pageHeight);

                            if ((slitterInPixels != 0) && (mediaSize.Columns == 1))
                            {
                                // With a slitter on one column, the grid spans only the slitter
                                // width plus 48 pixels per resolution step, e.g. 1200 + 96 = 1296
                                // at 600 DPI.
                                pageWidth = slitterInPixels + (48 * resolutionMultiply);
                            }

                            // Per-column rotation angles separated by ";", parsed with the current
                            // culture.
                            var columnsRotation = mediaSize.ColumnsRotation.Split(";", StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x)).ToList();
                            var cells = new Rect(0, 0, pageWidth, pageHeight).CreateGrid(mediaSize.Rows, mediaSize.Columns, 0, 0, 0, 0).ToList();
                            if (groupTemplate.Duplex && cells.Count > 1)
                            {
                                // Duplex pages fill cells in reverse order.
                                cells.Reverse();
                            }
                            int printImageIndex = 0;
                            int column = 0;
                            // Zip stops at the shorter sequence, so a partial chunk leaves its
                            // last cells white.
                            foreach ((Rect cell, PrintImage printImage) in cells.Zip(printImagesSet))
                            {
                                // Blank images skip the cell without advancing printImageIndex or
                                // column.
                                if (printImage.IsBlank) continue;
                                using (MagickImage tmp = new())
                                {
                                    var image = await printImage.Compose!();
                                    tmp.Read(image);

                                    if (groupTemplate.Duplex)
                                    {
                                        if (isFront)
                                        {
                                            // The front test here has no tolerance, while the back
                                            // uses IsVerticalOrSquareWithTolerance.
                                            isPrintImageVerticalList.Add(tmp.Height >= tmp.Width);
                                        }
                                        else
                                        {
                                            var isBackVertical = IsVerticalOrSquareWithTolerance(tmp.Width, tmp.Height);
                                            // The back is matched to the front image recorded at
                                            // the same index on the front page.
                                            var isFrontVertical = isPrintImageVerticalList.ElementAtOrDefault(printImageIndex);
                                            var areBothSideVertical = isBackVertical && isBackVertical == isFrontVertical;
                                            if (HasToFlip(template.DuplexFlipMode!, areBothSideVertical))
                                            {
                                                tmp.Rotate(180);
                                            }
                                        }
                                    }
                                    if (mediaSize.Rotation != 0)
                                    {
                                        tmp.Distort(DistortMethod.ScaleRotateTranslate, 1, mediaSize.Rotation);
                                    }

                                    if (columnsRotation.Count > 0)
                                    {
                                        // Columns beyond the list get a rotation of 0.
                                        var rotation = columnsRotation.ElementAtOrDefault(column);
                                        tmp.Rotate(rotation);
                                    }

                                    uint newWidth = (uint)cell.Width;
                                    uint newHeight = (uint)cell.Height;

                                    // Rotate
                                    if ((tmp.Width > tmp.Height) != (newWidth > newHeight))
                                    {
                                        tmp.Rotate((isFront ? 270 : 90));
                                    }
                                    // Resize fits within the cell keeping the aspect ratio; Extent
                                    // then pads or crops to the exact cell size before compositing
                                    // at the cell's top-left.
                                    tmp.Resize(newWidth, newHeight);
                                    tmp.Extent(newWidth, newHeight);
                                    magickImage.Composite(tmp, Gravity.Northwest, (int)cell.X, (int)cell.Y);

                                    printImageIndex++;
                                    column = (column + 1) % mediaSize.Columns;
                                }
                            }
                        }

                        // Every page is mirrored left to right before sending.
                        magickImage.Flop();

                        // Rotate
                        if ((magickImage.Width > magickImage.Height) != (rule.Width > rule.Height))
                        {
                            magickImage.Rotate((isFront ? 270 : 90));
                        }
                        if (groupTemplate.Dpi == 600)
                        {
                            // At 600 DPI only the width is forced back to the rule width and the
                            // height is kept, e.g. 2000×3000 becomes 1000×3000.
                            magickImage.Resize(new MagickGeometry((uint)rule.Width, magickImage.Height) { IgnoreAspectRatio = true });
                        }

                        // One more check right before sending; a failure here leaves this page
                        // unprinted and absent from the result.
                        if (!CanContinuePrinting()) return result;

                        var lastExpectedCounterP = GetCounterP();
                        logger.Info($"CounterP: {lastExpectedCounterP}");

                        // The first print for a serial number in this process seeds the shared
                        // counter from the printer's CounterP.
                        if (!latestExpectedCounterP.ContainsKey(this.SerialNo))
                        {
                            latestExpectedCounterP[this.SerialNo] = lastExpectedCounterP;
                            logger.Info($"LatestExpectedCounterP (Init): {latestExpectedCounterP[this.SerialNo]}");
                        }
                        // One increment per sheet: each simplex page and each duplex front count,
                        // backs do not. From CounterP 100, the first simplex page gives 101.
                        if (groupTemplate.Duplex)
                        {
                            if (isFront)
                            {
                                latestExpectedCounterP[this.SerialNo]++;
                            }
                        }
                        else
                        {
                            latestExpectedCounterP[this.SerialNo]++;
                        }

                        // A configuration carrying only the overcoat finish is sent before every
                        // page.
                        this.printer.ConfigurePrinter(new IxvonoSdkPrinterConfiguration
                        {
                            OvercoatFinish = this.systemOptions.OvercoatFinishes.First(x => x.Id == groupTemplate.OvercoatFinish).SetOvercoatFinish,
                        });
                        this.printer.Print(magickImage);
                    }
                    finally
                    {
                        // The page image is freed even when composing or sending throws.
                        magickImage?.Dispose();
                    }

                    // Every image on the sheet gets the same counter value, including Blank
                    // padding, whose Id is null.
                    foreach (var printImage in printImagesSet)
                    {
                        var printedImage = new PrintedImage
                        {
                            ExpectedCounterP = latestExpectedCounterP[this.SerialNo],
                            Id = printImage.Id,
                        };

                        logger.Info("PrintedImage: " + JsonConvert.SerializeObject(printedImage));

                        result.Add(printedImage);
                    }
                }
            }

            return result;
        }

        public void Refresh()
        {
            // The next baseInfo access reloads serial number, media and firmware from the printer.
            this.baseInfo = new Lazy<IxvonoSdkPrinterBaseInfo>(this.printer.GetBaseInfo);
        }

        public void UpdateFirmware(FileInfo firmwareFile, List<FileInfo>? colorDataFiles)
        {
            // The firmware file is read as text, while colour data files are read as bytes and
            // labelled by file name.
            var updateData = new IxvonoFirmwareUpdateData
            {
                FirmwareData = File.ReadAllText(firmwareFile.FullName),
            };
            if (colorDataFiles != null)
            {
                foreach (var file in colorDataFiles)
                {
                    updateData.ColorDataList.Add(new IxvonoFirmwareUpdateColorData()
                    {
                        Version = file.Name,
                        Data = File.ReadAllBytes(file.FullName),
                    });
                }
            }
            this.printer.UpdateFirmware(updateData);
        }

        public void VerifyPrinterRestart(bool force = false)
        {
            // When forced or when CounterP reads zero, CounterP is set to 100 and the shared
            // expected counter follows, so later prints count up from 100.
            if (force || (this.GetCounterP() == 0))
            {
                long newCounterP = 100;
                this.printer.SetCounterP(newCounterP);
                latestExpectedCounterP[this.SerialNo] = newCounterP;
                logger.Info($"LatestExpectedCounterP (VerifyPrinterRestart, {force}): {latestExpectedCounterP[this.SerialNo]}");
            }
        }

        /// <summary>
        /// The four fields compared decide which leading images Print sends together; string fields
        /// are compared case-sensitively.
        /// </summary>
        private static bool CanExistsInSameSet(PrintImage a, PrintImage b)
        {
            if (b.Duplex != a.Duplex) return false;
            if (b.MediaSize != a.MediaSize) return false;
            if (b.OvercoatFinish != a.OvercoatFinish) return false;
            if (a.Dpi != b.Dpi) return false;

            return true;
        }

        private static bool HasToFlip(string duplexFlipMode, bool areBothSidesVertical)
        {
            // "VA" always flips the back, "HA" never does, and any other value, null included,
            // flips only when both sides are vertical.
            bool result = duplexFlipMode switch
            {
                "VA" => true,
                "HA" => false,
                _ => areBothSidesVertical,
            };
            return result;
        }

        private static bool IsVerticalOrSquareWithTolerance(uint width, uint height)
        {
            // Vertical, or within 13 pixels of square: 1000 wide by 1013 high and 1013 wide by
            // 1000 high both pass, 1014 by 1000 does not.
            bool result = height >= width || Math.Max(width, height) - Math.Min(width, height) <= 13;
            return result;
        }

        private bool CanContinuePrinting()
        {
            // Printing stops on an error status or a full buffer.
            if (GetStatus().Activity == StatusActivity.Error) return false;
            if (this.printer.GetPrintingInfo().FreeBuffer == 0) return false;

            return true;
        }

        /// <summary>
        /// Polls once a second and blocks the calling thread; it returns the free slot count, or -1
        /// as soon as the status is an error.
        /// </summary>
        private long WaitForFreeBuffer()
        {
            while (true)
            {
                var status = GetStatus();
                if (status.Activity == StatusActivity.Error) return -1;

                var freeBuffer = this.printer.GetPrintingInfo().FreeBuffer;
                if (freeBuffer > 0) return freeBuffer;

                Thread.Sleep(1000);
            }
        }
    }
}
