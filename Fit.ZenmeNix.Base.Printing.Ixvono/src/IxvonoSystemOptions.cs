/*
 * Holds configuration tables for media sizes, rules, models and status codes, and answers lookups
 * over them. Load runs after the lists are filled. It appends copies of base media sizes and their
 * rules for each derived size, can switch every size to its print-command media code, and builds
 * the status map that GetStatus reads. GetSheetDetails and GetSupportedMediaSizes match Rules by
 * model and media size Id, and GetSuggestedQuantityMultiply uses RewindRules. GetSheetDetails and
 * GetSuggestedQuantityMultiply throw if the requested media size Id is not in MediaSizes.
 */
using Fit.Base.Geometry;
using Fit.Base.Utils;
using DeepCloner = Force.DeepCloner;

namespace Fit.ZenmeNix.Base.Printing.Ixvono;

public class IxvonoSystemOptions
{
    private IReadOnlyDictionary<string, int>? extensionStatusValues;
    /// <summary>
    /// Maps each status Code to its bit value; it stays null until Load calls LoadStatusValues, so
    /// GetStatus must not run before Load.
    /// </summary>
    private IReadOnlyDictionary<string, long>? statusValues;

    public List<DerivedMediaSize> DerivedMediaSizes { get; set; }
    public List<DuplexRule> DuplexRules { get; set; }
    public List<ExtensionStatus> ExtensionStatuses { get; set; }
    public List<MediaClass> MediaClasses { get; set; }
    public List<MediaSize> MediaSizes { get; set; }
    public List<Model> Models { get; set; }
    public List<OvercoatFinish> OvercoatFinishes { get; set; }
    public List<RewindRule> RewindRules { get; set; }
    public List<Rule> Rules { get; set; }
    public List<Status> Statuses { get; set; }

    /// <summary>
    /// Parses a crease string of three ';'-separated fields: ':'-separated positions, an integer
    /// count and a spacing, where decimals may use ',' or '.'. Only positions above zero are kept,
    /// and positions and spacing are scaled by ten and rounded to ushort. For "12,5:0:30;2;4,5" the
    /// result is count 2, second field 2, spacing 45 and positions [125, 300]. Fewer than three
    /// fields throws IndexOutOfRangeException, and values outside the ushort range throw
    /// OverflowException.
    /// </summary>
    public static (ushort NumberOfCreaseLines, ushort CreaseOffset, ushort CreaseLineSpacing, ushort[] CreaseLinePositions) ParseCreaseLinesString(string? creaseLinesString)
    {
        if (creaseLinesString.IsNullOrEmpty())
        {
            // A null or empty string means no crease lines, which GetSheetDetails turns into an
            // empty position list.
            return (0, 0, 0, Array.Empty<ushort>());
        }
        var array = creaseLinesString!.Split(';');
        var array2 = array[0].Split(':', StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        var num = int.Parse(array[1]);
        var num2 = double.Parse(array[2].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        return ((ushort)array2.Count(x => x > 0.0), Convert.ToUInt16(num), Convert.ToUInt16(num2 * 10.0), array2.Where(x => x > 0.0).Select(x => Convert.ToUInt16(x * 10.0)).ToArray());
    }

    public ExtensionStatus GetExtensionStatus(uint extensionStatus)
    {
        // Falls back to the first configured entry when no Value matches; an empty
        // ExtensionStatuses list makes First throw.
        return this.ExtensionStatuses.FirstOrDefault(x => x.Value == extensionStatus) ?? this.ExtensionStatuses.First();
    }

    /// <summary>
    /// Returns null when no Rule lists modelId for exactly mediaSizeId. That comparison is ordinal,
    /// unlike the case-insensitive MediaSizes lookup, which throws through First if the Id is
    /// absent.
    /// </summary>
    public (int Columns, int Rows, int ByteCount, double XResolution, double YResolution, double[] CreaseLinePositions)? GetSheetDetails(string modelId, string mediaSizeId, int resolution, string? customCreaseLines)
    {
        // Scale factor: 300 gives 1 and every other resolution gives 2, so rule sizes and the dot
        // rate (300 * num) double.
        var num = ((resolution == 300) ? 1 : 2);
        var mediaSize = MediaSizes.First(x => x.Id.SafeEquals(mediaSizeId, StringComparison.OrdinalIgnoreCase));
        foreach (var rule in Rules)
        {
            if (rule.ContainsModel(modelId) && rule.MediaSize == mediaSizeId)
            {
                var num2 = rule.Width * num;
                var num3 = rule.Height * num;
                var num4 = Convert.ToInt32(mediaSize.Slitter * (double)(300 * num));
                // A non-zero slitter on a single-column size replaces the rule width with the
                // slitter value times the dot rate, plus 48 dots per scale step. At 600, slitter
                // 4.0 gives 2400, and the width becomes 2400 + 96 = 2496.
                if (num4 != 0 && mediaSize.Columns == 1)
                {
                    num2 = num4 + 48 * num;
                }
                // The custom crease string goes to OrDefault with the media size's own CreaseLines
                // as the fallback. The parsed second field is used below as the number of repeats
                // for each position.
                var (item, item2, item3, item4) = ParseCreaseLinesString(customCreaseLines.OrDefault(mediaSize.CreaseLines));
                var list = new List<double>();
                if (item > 0)
                {
                    foreach (var b in item4)
                    {
                        for (var j = 0; j < item2; j++)
                        {
                            // CreaseOffsetAdjustment is treated as millimetres and converted to
                            // dots (25.4 mm per inch); every line gets the same offset.
                            var item5 = mediaSize.CreaseOffsetAdjustment * (double)(300 * num) / 25.4;
                            // Positions in tenths of a millimetre become dots by value * dpi /
                            // 254, using integer division that drops the fraction; each repeat j
                            // shifts by j spacings. At 300 dpi, position 125 gives 37500 / 254 =
                            // 147, and repeat j = 1 with spacing 45 adds 13500 / 254 = 53, giving
                            // 200.
                            var num5 = b * (300 * num) / 254 + j * item3 * (300 * num) / 254;
                            list.Add(item5 + num5);
                        }
                    }
                }
                // Sheet width and height are split evenly across the layout's columns and rows.
                var byteCount = num2 / mediaSize.Columns;
                var rows = num3 / mediaSize.Rows;
                return (byteCount, rows, rows, resolution, resolution, list.ToArray());
            }
        }
        return null;
    }

    /// <summary>
    /// Resolves a raw status value in two passes: first an exact match, then the best of all codes
    /// whose bits are fully contained in the value. Either pass returns only entries that have a
    /// BaseCode.
    /// </summary>
    public Status GetStatus(long status)
    {
        var list = new List<Status>();
        foreach (var pair in this.statusValues)
        {
            if (pair.Value == status)
            {
                // Exact pass: the first map entry equal to status wins if its Code belongs to a
                // Status with a BaseCode, so map order decides between codes with equal values.
                var exact = this.Statuses.Where(x => x.BaseCode.HasContent()).FirstOrDefault(x => x.Code.SafeEquals(pair.Key, StringComparison.OrdinalIgnoreCase));
                if (exact != null)
                {
                    return exact;
                }
            }
        }
        foreach (var pair in this.statusValues)
        {
            // Subset pass: a code matches when all its bits are set in status, so a code with
            // value 0 matches every status. With A = 0x1 and B = 0x4, status 0x5 has no exact
            // match but collects both A and B.
            if ((pair.Value & status) == pair.Value)
            {
                var status2 = this.Statuses.FirstOrDefault(x => x.Code.SafeEquals(pair.Key, StringComparison.OrdinalIgnoreCase));
                if (status2 != null && !status2.BaseCode.IsNullOrEmpty())
                {
                    list.Add(status2);
                }
            }
        }
        if (list.Any())
        {
            // Error entries sort first, then Printing, then all others, with Code breaking ties.
            // An error bit therefore outranks a printing bit in the same value.
            return list.OrderBy(delegate (Status x)
            {
                return x.Activity switch
                {
                    StatusActivity.Printing => 1,
                    StatusActivity.Error => 0,
                    _ => 2,
                };
            }).ThenBy(x => x.Code).First();
        }
        // When neither pass matches, the result is the STATUS_SYSTEM_ERR01 entry, or null if that
        // entry is not configured.
        return this.Statuses.FirstOrDefault(x => x.Code.SafeEquals("STATUS_SYSTEM_ERR01", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Multiplies the largest Prints among RewindRules matching the model, installed size and media
    /// size by the size's cell count (Rows * Columns). With rows 2, columns 1 and a maximum of 3 it
    /// returns 6; with no matching rule it returns 1. An unknown mediaSizeId throws
    /// NullReferenceException.
    /// </summary>
    public int GetSuggestedQuantityMultiply(string modelId, string mediaSizeId, string installedMediaSizeId)
    {
        var mediaSize = this.MediaSizes.FirstOrDefault(x => x.Id.SafeEquals(mediaSizeId, StringComparison.OrdinalIgnoreCase));
        var num = mediaSize.Rows * mediaSize.Columns;
        var enumerable = from x in this.RewindRules
                         where x.ContainsModel(modelId) && x.ContainsInstalledMediaSize(installedMediaSizeId) && x.MediaSize.SafeEquals(mediaSizeId, StringComparison.OrdinalIgnoreCase)
                         select x;
        if (enumerable != null && enumerable.Any())
        {
            return enumerable.Max(x => x.Prints) * num;
        }
        return 1;
    }

    /// <summary>
    /// Lists the rule media sizes that fit within the installed size mediaSizeId, for rules naming
    /// modelId. The Id match here is exact and case-sensitive, and an Id not in MediaSizes yields
    /// an empty list.
    /// </summary>
    public List<(string MediaSizeToSet, int Columns, int Rows, int Prints)> GetSupportedMediaSizes(string modelId, string mediaSizeId)
    {
        var list = new List<(string MediaSizeToSet, int Columns, int Rows, int Prints)>();
        var mediaSize = MediaSizes.FirstOrDefault(x => x.Id == mediaSizeId);
        foreach (var rule in Rules)
        {
            if (!rule.ContainsModel(modelId) || mediaSize == null)
            {
                continue;
            }
            var derivedMediaSize = DerivedMediaSizes.FirstOrDefault(x => x.Id == rule.MediaSize);
            // A derived size that lists installed sizes is offered only when mediaSizeId is among
            // them; a derived size with no list, or a rule size that is not derived, passes this
            // filter.
            if (derivedMediaSize != null && derivedMediaSize.InstalledMediaSizes.HasContent() && !derivedMediaSize.ContainsInstalledMediaSize(mediaSizeId))
            {
                continue;
            }
            // First throws if a Rule names a media size that is missing from MediaSizes.
            var mediaSize2 = MediaSizes.First(x => x.Id == rule.MediaSize);
            // Both width and length must be no larger than those of the installed size.
            if (mediaSize2.Width <= mediaSize.Width && mediaSize2.Length <= mediaSize.Length)
            {
                list.Add((rule.MediaSize, rule.Width, rule.Height, rule.Height));
            }
        }
        return list;
    }

    /// <summary>
    /// Derived sizes are copied first, so the print-command switch below also covers the copies.
    /// With usePrintCommand, SetMediaSize on every size is overwritten by SetMediaSizePrintCommand,
    /// and the status map is built from ValuePrintCommand. Each call appends another set of derived
    /// copies.
    /// </summary>
    public void Load(bool usePrintCommand)
    {
        this.CopyDerivedMediaSizes();
        if (usePrintCommand)
        {
            foreach (var mediaSize in this.MediaSizes)
            {
                mediaSize.SetMediaSize = mediaSize.SetMediaSizePrintCommand;
            }
        }
        this.LoadStatusValues(usePrintCommand);
    }

    private void CopyDerivedMediaSizes()
    {
        foreach (var dMediaSize in this.DerivedMediaSizes)
        {
            // ToList takes a snapshot of the matches before appending, because adding to the list
            // being enumerated would throw InvalidOperationException. Since MediaSizes grows
            // during the loop, a later derived entry can use an earlier derived Id as its base.
            foreach (var item in this.MediaSizes.Where(x => x.Id.SafeEquals(dMediaSize.MediaSize, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                // The deep clone leaves the base entry unchanged. Width, Length, Media, the
                // SetMediaSize codes and other fields not set below keep the base values.
                var mediaSize = DeepCloner.DeepClonerExtensions.DeepClone(item);
                mediaSize.Id = dMediaSize.Id;
                mediaSize.Rows = dMediaSize.Rows;
                mediaSize.Columns = dMediaSize.Columns;
                mediaSize.CreaseLines = dMediaSize.CreaseLines;
                mediaSize.Slitter = dMediaSize.Slitter;
                mediaSize.ProductFormat = dMediaSize.ProductFormat;
                mediaSize.SwapFrontRear = dMediaSize.SwapFrontRear;
                mediaSize.Rotation = dMediaSize.Rotation;
                mediaSize.ColumnsRotation = dMediaSize.ColumnsRotation;
                mediaSize.ReverseOrderFront = dMediaSize.ReverseOrderFront;
                mediaSize.ReverseOrderRear = dMediaSize.ReverseOrderRear;
                mediaSize.InstalledMediaSizes = dMediaSize.InstalledMediaSizes;
                mediaSize.CreaseOffsetAdjustment = dMediaSize.CreaseOffsetAdjustment;
                this.MediaSizes.Add(mediaSize);
            }
            // Rules, duplex rules and rewind rules for the base size are cloned the same way with
            // MediaSize set to the derived Id, so lookups by the derived Id find them.
            foreach (var item2 in this.Rules.Where(x => x.MediaSize.SafeEquals(dMediaSize.MediaSize, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                var rule = DeepCloner.DeepClonerExtensions.DeepClone(item2);
                rule.MediaSize = dMediaSize.Id;
                this.Rules.Add(rule);
            }
            foreach (var item3 in this.DuplexRules.Where(x => x.MediaSize.SafeEquals(dMediaSize.MediaSize, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                var duplexRule = DeepCloner.DeepClonerExtensions.DeepClone(item3);
                duplexRule.MediaSize = dMediaSize.Id;
                this.DuplexRules.Add(duplexRule);
            }
            foreach (var item4 in this.RewindRules.Where(x => x.MediaSize.SafeEquals(dMediaSize.MediaSize, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                var rewindRule = DeepCloner.DeepClonerExtensions.DeepClone(item4);
                rewindRule.MediaSize = dMediaSize.Id;
                this.RewindRules.Add(rewindRule);
            }
        }
    }

    private void LoadStatusValues(bool usePrintCommand)
    {
        var dictionary = new Dictionary<string, long>();
        foreach (var status in this.Statuses)
        {
            if (status.Code.IsNullOrEmpty())
            {
                continue;
            }
            if (usePrintCommand)
            {
                // In print-command mode only statuses with a BaseCode and a non-negative
                // ValuePrintCommand enter the map, and they take that value unchanged.
                if (status.ValuePrintCommand >= 0 && status.BaseCode.HasContent())
                {
                    dictionary[status.Code] = status.ValuePrintCommand;
                }
            }
            else if (status.Value.HasContent())
            {
                // Value is parsed as hexadecimal. A status with a BaseCode ORs in its base's
                // value, so the base must appear earlier in Statuses or the lookup throws
                // KeyNotFoundException. A base with Value "10" gives 0x10, and a child with Value
                // "1" gives 0x11.
                var num = Convert.ToInt64(status.Value, 16);
                if (status.BaseCode.HasContent())
                {
                    dictionary[status.Code] = dictionary[status.BaseCode] | num;
                }
                else
                {
                    dictionary[status.Code] = num;
                }
            }
            else
            {
                // With no Value, the status takes its base's value unchanged, which again needs
                // the base earlier in the list. A repeated Code overwrites the earlier entry.
                dictionary[status.Code] = dictionary[status.BaseCode];
            }
        }
        this.statusValues = dictionary.AsReadOnly();
    }

    /// <summary>
    /// Describes a media size built from the base size named by MediaSize; CopyDerivedMediaSizes
    /// copies these layout fields onto a clone of each base entry under Id.
    /// </summary>
    public class DerivedMediaSize
    {
        public string CreaseLines { get; set; }

        public double CreaseOffsetAdjustment { get; set; }

        public int Columns { get; set; } = 1;


        public string ColumnsRotation { get; set; } = string.Empty;


        public string Id { get; set; }

        public string InstalledMediaSizes { get; set; }

        public string MediaSize { get; set; }

        public string ProductFormat { get; set; }

        public bool ReverseOrderFront { get; set; }

        public bool ReverseOrderRear { get; set; }

        public double Rotation { get; set; }

        public int Rows { get; set; } = 1;


        public double Slitter { get; set; }

        public bool SwapFrontRear { get; set; }

        /// <summary>
        /// Splits InstalledMediaSizes on ',' through SplitAndPurge and checks whether
        /// installedMediaSize is one of the entries.
        /// </summary>
        public bool ContainsInstalledMediaSize(string installedMediaSize)
        {
            return StringUtils.SplitAndPurge(this.InstalledMediaSizes, ',').Contains(installedMediaSize);
        }
    }

    public class DuplexRule
    {
        public string FrontMediaSize { get; set; }

        public string InstalledMediaSizes { get; set; }

        public string MediaSize { get; set; }

        public string Models { get; set; }

        public int Prints { get; set; }

        public string RearMediaSize { get; set; }

        public bool ContainsInstalledMediaSize(string installedMediaSize)
        {
            return StringUtils.SplitAndPurge(this.InstalledMediaSizes, ',').Contains(installedMediaSize);
        }

        public bool ContainsModel(string model)
        {
            return StringUtils.SplitAndPurge(this.Models, ',').Contains(model);
        }
    }

    public class ExtensionStatus
    {
        public string Description { get; set; }

        public uint Value { get; set; }
    }

    public class MediaClass
    {
        public string Id { get; set; }

        public string MediaLotNo { get; set; }

    }

    public class MediaSize
    {
        public string CreaseLines { get; set; }

        public double CreaseOffsetAdjustment { get; set; }

        public int Columns { get; set; } = 1;


        public string Id { get; set; }

        public string ColumnsRotation { get; set; } = string.Empty;


        public string InstalledMediaSizes { get; set; }

        public double Length { get; set; }

        public string Media { get; set; }

        public int Rows { get; set; } = 1;


        public int PrintsPerSheet { get; set; }

        public string ProductFormat { get; set; }

        public string ProductFormatInInches { get; set; }

        public bool ReverseOrderFront { get; set; }

        public bool ReverseOrderRear { get; set; }

        public double Rotation { get; set; }

        /// <summary>
        /// Replaced by SetMediaSizePrintCommand when Load runs with usePrintCommand.
        /// </summary>
        public int SetMediaSize { get; set; }

        public int SetMediaSizePrintCommand { get; set; }

        public double Slitter { get; set; }

        public bool SwapFrontRear { get; set; }

        public double Width { get; set; }

        public bool ContainsInstalledMediaSize(string installedMediaSize)
        {
            return StringUtils.SplitAndPurge(this.InstalledMediaSizes, ',').Contains(installedMediaSize);
        }
    }

    public class Model
    {
        public bool CreaseLines { get; set; }

        public int DeviceID { get; set; }

        public bool Duplex { get; set; }

        public string Id { get; set; }

        public bool Slitter { get; set; }

        public double TransmissionDataWidth { get; set; }

    }

    public class OvercoatFinish
    {
        public string Id { get; set; }

        public string ProductPaper { get; set; }

        public uint SetOvercoatFinish { get; set; }

    }

    public class RewindRule
    {
        public string InstalledMediaSizes { get; set; }

        public string MediaSize { get; set; }

        public string MediaSizeToSet { get; set; }

        public string Models { get; set; }

        public int Prints { get; set; }

        public bool ContainsInstalledMediaSize(string installedMediaSize)
        {
            return StringUtils.SplitAndPurge(this.InstalledMediaSizes, ',').Contains(installedMediaSize);
        }

        public bool ContainsModel(string model)
        {
            return StringUtils.SplitAndPurge(this.Models, ',').Contains(model);
        }
    }

    public class Rule
    {
        public int Height { get; set; }

        public string MediaSize { get; set; }

        public string Models { get; set; }

        public string TransmissionDataArea { get; set; }

        /// <summary>
        /// Splits TransmissionDataArea on ',' and passes its first four entries, parsed with the
        /// current culture, to Rect in order; fewer than four entries throws.
        /// </summary>
        public Rect TransmissionDataAreaRect => new Rect(double.Parse(StringUtils.SplitAndPurge(this.TransmissionDataArea, ',')[0]), double.Parse(StringUtils.SplitAndPurge(this.TransmissionDataArea, ',')[1]), double.Parse(StringUtils.SplitAndPurge(this.TransmissionDataArea, ',')[2]), double.Parse(StringUtils.SplitAndPurge(this.TransmissionDataArea, ',')[3]));

        public int Width { get; set; }

        /// <summary>
        /// Models is a comma-separated list; GetSheetDetails and GetSupportedMediaSizes filter
        /// rules through this check.
        /// </summary>
        public bool ContainsModel(string model)
        {
            return StringUtils.SplitAndPurge(Models, ',').Contains(model);
        }
    }

    public class Status
    {
        public string ActivityType { get; set; }

        /// <summary>
        /// Only the exact codes "E" and "P" map to Error and Printing; any other value, including
        /// null, maps to Idle.
        /// </summary>
        public StatusActivity Activity => this.ActivityType switch
        {
            "E" => StatusActivity.Error,
            "P" => StatusActivity.Printing,
            _ => StatusActivity.Idle,
        };

        public string BaseCode { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string Value { get; set; }

        public long ValuePrintCommand { get; set; }
    }

    /// <summary>
    /// GetStatus ranks these through its own switch, not by their numeric values.
    /// </summary>
    public enum StatusActivity
    {
        Idle,
        Printing,
        Error
    }
}
