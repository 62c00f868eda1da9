/*
 * Abstract base for page items whose picture is produced by code rather than picked by the user. A
 * subclass supplies the parts that identify its output and writes the image file. This base turns
 * those parts into a cache file name and renders the produced files into SVG. Files are chosen by
 * size at render time, and until any exist the editor shows a grey placeholder.
 */
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Newtonsoft.Json;
using Svg;
using System.Drawing;
using System.Text;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Represents a flexy page dynamic image.
/// </summary>
public abstract class FlexyDynamicImage : FlexyPageItem {
    [JsonIgnore] public Dictionary<int, FileInfo> Files { get; } = new();
    [JsonIgnore] public FileInfo? OriginalFile { get; set; }
    [JsonIgnore] public Dictionary<Channels, ImagePageSize> ChannelPageSizes { get; } = new();

    /// <summary>
    /// Each part is serialized to JSON on its own line, with null as an empty line, so equal parts
    /// give equal text and thus the same hashed name with a .png extension; changing any part
    /// changes the name.
    /// </summary>
    public string GetCachedFileName() {
        var sb = new StringBuilder();
        foreach (var part in this.GetCachedFileNameParts()) {
            var serializedPart = part != null ? JsonConvert.SerializeObject(part) : string.Empty;
            sb.AppendLine(serializedPart);
        }

        return Path.ChangeExtension(sb.ToString().Hash().ToString(), ".png");
    }

    public abstract Task GenerateImage(FileInfo file);

    public override SvgElement? GetSvgElement(GetSvgDocumentOptions options, double requestedScale) {
        // Only the editor gets the half-transparent grey box while no files exist; outside it an
        // empty Files falls through and yields an SvgImage without an Href.
        if (Files.Count == 0 && options.IsEditorMode) {
            var containerRect = new SvgRectangle() {
                X = new SvgUnit(SvgUnitType.User, (float)X),
                Y = new SvgUnit(SvgUnitType.User, (float)Y),
                Width = new SvgUnit(SvgUnitType.User, (float)Width),
                Height = new SvgUnit(SvgUnitType.User, (float)Height),
                Fill = new SvgColourServer(Color.Gray),
                FillOpacity = 0.5f
            };

            return containerRect;
        }

        var container = new SvgImage() {
            X = new SvgUnit(SvgUnitType.User, (float)X),
            Y = new SvgUnit(SvgUnitType.User, (float)Y),
            Width = new SvgUnit(SvgUnitType.User, (float)Width),
            Height = new SvgUnit(SvgUnitType.User, (float)Height),
            AspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.none, false),
            Opacity = options.IsCropEditor ? 1 : (float)this.Opacity
        };

        var scaledWidth = this.Width * requestedScale;
        var scaledHeight = this.Height * requestedScale;
        // Picks the file whose key is nearest the larger scaled side: a 100 x 50 frame at scale 2
        // gives 200, so of keys 128, 256 and 512 the 256 file wins (distance 56 against 72). On an
        // empty dictionary the default pair has a null Value.
        var imgFile = options.UseOriginalFiles ? this.OriginalFile : this.Files.OrderBy(x => Math.Abs(x.Key - Math.Max(scaledWidth, scaledHeight))).FirstOrDefault().Value;
        if (imgFile == null) {
            return container;
        }

        // Physical paths are used as they are; otherwise the full path is escaped into a single
        // segment of the files API route.
        if (options.HrefPhysicalFiles) {
            container.Href = imgFile.FullName;
        }
        else {
            var imgFileRelativePath = Uri.EscapeDataString(imgFile.FullName);
            container.Href = $"/api/files/{imgFileRelativePath}";
        }

        if (options.IsEditorMode) {
            container.ID = $"item-{this.UniqueId}";
        }

        container.CustomAttributes.Add("data-allowed-drop-types", "flexy-page-drop-area");
        container.CustomAttributes.Add("flexy-item-id", this.UniqueId);

        return container;
    }

    public override ISvgProvider GetSvgProvider() => new FileInfoSvgProvider(this.Files);

    protected abstract IEnumerable<object?> GetCachedFileNameParts();
}

/// <summary>
/// An output channel a dynamic image can be rendered for.
/// </summary>
public enum Channels {
    Undefined
}

/// <summary>
/// The pixel size of a dynamic image's page in one channel.
/// </summary>
public record ImagePageSize(uint Width, uint Height);
