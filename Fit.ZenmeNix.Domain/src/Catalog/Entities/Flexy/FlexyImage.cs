/*
 * A page item that shows a picture inside its frame, with the crop held as Scale, XOffset and
 * YOffset relative to the source pixel size. Fit, Fill, SetCropValues and CopyFrom set that crop
 * state, and GetFileCropRatio maps source pixels to page units. GetSvgElement turns both into SVG:
 * user images are laid out at full rendered size inside a nested SVG whose viewBox selects the
 * visible window, while other sources are drawn straight into the frame. AcceptDrop and Swap move
 * the picture between images of the same source while each frame keeps its own crop.
 */
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Newtonsoft.Json;
using Svg;
using Svg.Transforms;
using System.Drawing;
using ImageMagick;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Represents a flexy page image.
/// </summary>
public class FlexyImage : FlexyPageItem {
    public FlexyImageCorrection Correction { get; set; } = new();
    /// <summary>
    /// Rendered files, keyed by a size that the render methods compare with the larger scaled frame
    /// side to pick one.
    /// </summary>
    [JsonIgnore] public Dictionary<int, FileInfo> Files { get; } = new();
    [JsonIgnore] public bool IsLoading { get; set; }
    [JsonIgnore] public FileInfo? OriginalFile { get; set; }
    public FlexyImageSource Source { get; init; }
    public uint SourceHeight { get; set; }
    public string? SourceId { get; set; }
    public uint SourceWidth { get; set; }
    /// <summary>
    /// The image scales to fit or to fill the Page Container. Can be either
    /// Uniform or UniformToFill
    /// </summary>
    public FlexyImageStretch Stretch { get; set; }
    /// <summary>
    /// Zoom factor: the visible window is Width / Scale by Height / Scale in rendered image units,
    /// so 1 shows a frame-sized window and 0.5 shows twice as much.
    /// </summary>
    public double Scale { get; set; } = 1d;
    /// <summary>
    /// Include makes Json.NET write these even when they are 0, which a left- or top-aligned crop
    /// produces; if the value were left out, deserialization would keep the 0.5 initializer
    /// instead.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double XOffset { get; set; } = 0.5d;
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double YOffset { get; set; } = 0.5d;

    public override bool AcceptDrop(FlexyAcceptDropArgs args) {
        // Only images of the same source exchange content. When the drop comes from the applicable
        // object, Swap runs with isApplyOnly set, so this image takes the dragged picture and the
        // dragged image keeps its own.
        if (args.DragSource is FlexyImage flexyImage && flexyImage.Source == this.Source) {
            Swap(flexyImage, args.FromApplicableObject);

            // A content drag from elsewhere still swaps, but reports false.
            if (args.DragSourceType == FlexyDragSourceType.Content && !args.FromApplicableObject) {
                return false;
            }

            return true;
        }

        return false;
    }

    public override void ClearContent() {
        // Only the picture identity and rendered files are cleared; source size, correction and
        // crop values stay as they were.
        this.SourceId = string.Empty;
        this.Files.Clear();
    }

    public void CopyFrom(FlexyImage source) {
        // Nothing is copied when the source has no picture. Here Fit or Fill matters only for
        // setting Stretch, because Scale and both offsets are overwritten with the source's values
        // right after.
        if (source.SourceId.HasContent()) {
            this.SourceId = source.SourceId;
            this.SourceWidth = source.SourceWidth;
            this.SourceHeight = source.SourceHeight;

            if (source.Stretch == FlexyImageStretch.Uniform) {
                this.Fit();
            }
            else {
                this.Fill();
            }

            this.Correction = source.Correction;
            this.Angle = source.Angle;
            this.XOffset = source.XOffset;
            this.YOffset = source.YOffset;
            this.Scale = source.Scale;
        }
    }

    /// <summary>
    /// Scale 1 with centred offsets shows a frame-sized window from the middle of the image at its
    /// covering size, so the frame is filled and the overflow is cropped.
    /// </summary>
    public void Fill() {
        this.Stretch = FlexyImageStretch.UniformToFill;
        this.Scale = 1d;
        this.XOffset = 0.5d;
        this.YOffset = 0.5d;
    }

    /// <summary>
    /// For non-user sources only Stretch and the offsets change; Scale is left as it was.
    /// </summary>
    public void Fit() {
        this.Stretch = FlexyImageStretch.Uniform;
        double contRatio = 1d;

        if (this.Source == FlexyImageSource.User) {
            var imgRatio = (double)this.SourceWidth / (double)this.SourceHeight;
            // When the container is relatively wider than the image, the image is scaled to the
            // container width, and Scale becomes the height shortfall; e.g. a 200 x 100 container
            // with a 1000 x 1000 image gives 0.2 units per pixel, an image height of 200 and Scale
            // 0.5. A zero SourceHeight makes imgRatio infinite or NaN.
            if (this.Width / this.Height >= imgRatio) {
                contRatio = this.Width / this.SourceWidth; ;
                var imgHeight = this.SourceHeight * contRatio;

                this.Scale = this.Height / imgHeight;
            }
            else {
                contRatio = this.Height / this.SourceHeight; ;
                var imgWidth = this.SourceWidth * contRatio;

                this.Scale = this.Width / imgWidth;
            }
        }

        this.XOffset = 0.5d;
        this.YOffset = 0.5d;
    }

    /// <summary>
    /// Draws the whole image at its rendered size from the origin. The file is picked from the
    /// frame size times requestedScale and Scale, because a zoomed window needs more pixels.
    /// </summary>
    public SvgImage GetCropSvgElement(GetSvgDocumentOptions options, double requestedScale = 1) {
        var ratio = this.GetFileCropRatio();

        var container = new SvgImage() {
            X = new SvgUnit(SvgUnitType.User, 0f),
            Y = new SvgUnit(SvgUnitType.User, 0f),
            Width = new SvgUnit(SvgUnitType.User, (float)(this.SourceWidth * ratio)),
            Height = new SvgUnit(SvgUnitType.User, (float)(this.SourceHeight * ratio))
        };

        var scaledWidth = this.Width * requestedScale * this.Scale;
        var scaledHeight = this.Height * requestedScale * this.Scale;
        var imgFile = options.UseOriginalFiles ? this.OriginalFile : this.Files.OrderBy(x => Math.Abs(x.Key - Math.Max(scaledWidth, scaledHeight))).FirstOrDefault().Value;
        if (imgFile == null) {
            return container;
        }

        if (options.HrefPhysicalFiles) {
            container.Href = imgFile.FullName;
        }
        else {
            var imgFileRelativePath = Uri.EscapeDataString(imgFile.FullName);
            container.Href = $"/api/files/{imgFileRelativePath}";
        }

        return container;
    }

    /// <summary>
    /// Returns how large the image is relative to a width by height box, measured on the side that
    /// limits it. An image of 200 x 100 against a 400 x 400 box is relatively wider, giving 200 /
    /// 400 = 0.5. By default the image size is the frame; for a crop with Scale at least 1 it is
    /// the full rendered source.
    /// </summary>
    public double GetPageContainerRatio(double width, double height, bool isCrop = false) {
        double imgW = this.Width;
        double imgH = this.Height;
        // Calculatie correctie ratio op basis van het originele bestand
        if (isCrop && this.Scale >= 1) {
            var ratio = this.GetFileCropRatio();

            imgW = this.SourceWidth * ratio;
            imgH = this.SourceHeight * ratio;
        }

        double contRatio = 1d;
        var imgRatio = imgW / imgH;
        var contRatio2 = width / height;
        if (imgRatio >= contRatio2) {
            // Afbeelding is breder.
            contRatio = imgW / width;
        }
        else {
            // Afbeelding is smaller.
            contRatio = imgH / height;
        }

        return contRatio;
    }

    public override SvgElement? GetSvgElement(GetSvgDocumentOptions options, double requestedScale) {
        // In the editor, a picture whose files are not yet present gets a half-transparent grey
        // box. Outside the editor, an image without a SourceId is drawn as a transparent box of
        // the frame's size.
        if (options.IsEditorMode) { // Editor mode, show empty box around image container
            if (this.SourceId.HasContent() && this.Files.Count == 0) {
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

        }
        else {
            if (StringUtils.IsNullOrEmpty(this.SourceId)) {
                var containerRect = new SvgRectangle() {
                    X = new SvgUnit(SvgUnitType.User, (float)X),
                    Y = new SvgUnit(SvgUnitType.User, (float)Y),
                    Width = new SvgUnit(SvgUnitType.User, (float)Width),
                    Height = new SvgUnit(SvgUnitType.User, (float)Height),
                    Fill = new SvgColourServer(Color.Transparent)
                };

                return containerRect;
            }
        }

        SvgElement? element = null;
        double width = this.Width;
        double height = this.Height;
        double x = this.X;
        double y = this.Y;

        // User images are cropped: the picture is laid out at its full rendered size inside an SVG
        // fragment the size of the frame, and the fragment's viewBox picks the visible window.
        if (this.Source == FlexyImageSource.User) {
            if (string.IsNullOrEmpty(this.SourceId)) {
                // An empty user frame in the editor is a light box with a black outline, carrying
                // the item id so it can be targeted; otherwise nothing is drawn.
                if (options.IsEditorMode) {
                    var containerRect = new SvgRectangle() {
                        X = new SvgUnit(SvgUnitType.User, (float)X),
                        Y = new SvgUnit(SvgUnitType.User, (float)Y),
                        Width = new SvgUnit(SvgUnitType.User, (float)Width),
                        Height = new SvgUnit(SvgUnitType.User, (float)Height),
                        Fill = new SvgColourServer(ColorTranslator.FromHtml("#eeeeee")),
                        Stroke = new SvgColourServer(ColorTranslator.FromHtml("#000000")),
                        StrokeWidth = new SvgUnit(SvgUnitType.User, 1f),
                        ID = $"item-{this.UniqueId}"
                    };

                    containerRect.CustomAttributes.Add("flexy-item-id", this.UniqueId);

                    return containerRect;
                }

                return null;
            }

            var container = new SvgFragment() {
                X = new SvgUnit(SvgUnitType.User, (float)X),
                Y = new SvgUnit(SvgUnitType.User, (float)Y),
                Width = new SvgUnit(SvgUnitType.User, (float)this.Width),
                Height = new SvgUnit(SvgUnitType.User, (float)this.Height)
            };

            var ratio = this.GetFileCropRatio();
            var viewBoxWidth = this.Width / this.Scale;
            var viewBoxHeight = this.Height / this.Scale;
            var fullRenderWidth = this.SourceWidth * ratio;
            var fullRenderHeight = this.SourceHeight * ratio;
            // The offset sets where the window sits in the free range: 0 aligns the left or top
            // edge, 1 the right or bottom, and 0.5 centres. For a 200 x 100 frame, a 1000 x 1000
            // image and Scale 0.5, the ratio is 0.2, the full image is 200 x 200 and the window
            // 400 x 200. cropValueX is then (200 - 400) * 0.5 = -100, so the whole image shows
            // centred with a margin on both sides.
            var cropValueX = (fullRenderWidth - this.Width / this.Scale) * this.XOffset;
            var cropValueY = (fullRenderHeight - this.Height / this.Scale) * this.YOffset;

            container.ViewBox = new SvgViewBox((float)(cropValueX), (float)(cropValueY), (float)(viewBoxWidth), (float)(viewBoxHeight));

            width = this.SourceWidth * ratio;
            height = this.SourceHeight * ratio;
            x = 0;
            y = 0;

            element = container;
        }

        // UniformToFill uses xMidYMid with slice, so a non-user image covers the frame and is
        // clipped. Otherwise none stretches the image to the given box, which for user images
        // already has the source's proportions.
        var imgContainer = new SvgImage() {
            X = new SvgUnit(SvgUnitType.User, (float)x),
            Y = new SvgUnit(SvgUnitType.User, (float)y),
            Width = new SvgUnit(SvgUnitType.User, (float)width),
            Height = new SvgUnit(SvgUnitType.User, (float)height),
            AspectRatio = new SvgAspectRatio(this.Stretch == FlexyImageStretch.UniformToFill ? SvgPreserveAspectRatio.xMidYMid : SvgPreserveAspectRatio.none, this.Stretch == FlexyImageStretch.UniformToFill),
            Opacity = options.IsCropEditor ? 1 : (float)this.Opacity
        };

        var scaledWidth = this.Width * requestedScale * this.Scale;
        var scaledHeight = this.Height * requestedScale * this.Scale;
        var imgFile = options.UseOriginalFiles ? this.OriginalFile : this.Files.OrderBy(x => Math.Abs(x.Key - Math.Max(scaledWidth, scaledHeight))).FirstOrDefault().Value;
        if (imgFile == null) {
            return imgContainer;
        }

        // Embedding inlines the file bytes of user images as a base64 PNG data URI; otherwise the
        // href is the physical path or the escaped path under the files API route.
        if (options.Embedded && this.Source == FlexyImageSource.User) {
            var base64 = Convert.ToBase64String(File.ReadAllBytes(imgFile.FullName));
            imgContainer.Href = $"data:image/png;base64,{base64}";
        }
        else {
            if (options.HrefPhysicalFiles) {
                imgContainer.Href = imgFile.FullName;
            }
            else {
                var imgFileRelativePath = Uri.EscapeDataString(imgFile.FullName);
                imgContainer.Href = $"/api/files/{imgFileRelativePath}";
            }
        }

        // For user images the picture becomes the fragment's child so the viewBox crops it; for
        // other sources the picture itself is the element.
        if (element is SvgFragment svgFragment) {
            svgFragment.Children.Add(imgContainer);
        }
        else {
            element = imgContainer;
        }

        if (options.IsEditorMode) {
            element!.ID = $"item-{this.UniqueId}";
        }

        var result = element!;
        // Rotation is applied only outside the editor, around the frame's centre in page
        // units.
        if (!options.IsEditorMode) {
            var containerGroup = new SvgGroup();
            containerGroup.Transforms = new SvgTransformCollection {
                new SvgRotate((float)this.Angle, (float)(this.X + this.Width / 2d), (float)(this.Y + this.Height / 2d))
            };
            result = containerGroup;
            result.Children.Add(element);
        }

        // Background and Empty sources get no attributes here. User images accept image drops as
        // well as page drops and are marked as user images. Every image that reaches this point
        // also exports its offsets, source size, Scale and item id.
        if (this.Source != FlexyImageSource.Background && this.Source != FlexyImageSource.Empty && options.IsEditorMode) {
            if (this.Source == FlexyImageSource.User) {
                result.CustomAttributes.Add("data-allowed-drop-types", "flexy-page-drop-area flexy-image-drop-area");
                result.CustomAttributes.Add("user-image", "true");
            }
            else {
                result.CustomAttributes.Add("data-allowed-drop-types", "flexy-page-drop-area");
            }

            result.CustomAttributes.Add("x-offset", this.XOffset.CssNumberString());
            result.CustomAttributes.Add("y-offset", this.YOffset.CssNumberString());
            result.CustomAttributes.Add("original-width", this.SourceWidth.CssNumberString());
            result.CustomAttributes.Add("original-height", this.SourceHeight.CssNumberString());
            result.CustomAttributes.Add("crop-scale", this.Scale.CssNumberString());
            result.CustomAttributes.Add("flexy-item-id", this.UniqueId);
        }

        return result;
    }

    public override ISvgProvider GetSvgProvider() => new FileInfoSvgProvider(Files);

    /// <summary>
    /// This is the inverse of the viewBox maths in GetSvgElement, with rect in rendered image
    /// units. Scale makes the window as wide as rect, and each offset places rect.X or rect.Y
    /// within the free range, or 0 when there is none. The window height follows from Scale and the
    /// frame height. For a 200 x 100 frame over a 200 x 200 rendered image, rect X 50, Y 20 and
    /// width 100 give Scale 2, a 100 x 50 window, XOffset 50 / 100 = 0.5 and YOffset 20 / 150 ≈
    /// 0.13.
    /// </summary>
    public void SetCropValues(BoundingRect rect) {
        var ratio = this.GetFileCropRatio();
        var imgWidth = this.SourceWidth * ratio;
        var imgHeight = this.SourceHeight * ratio;

        this.Scale = this.Width / rect.Width;

        if (imgWidth - (this.Width / this.Scale) == 0) {
            this.XOffset = 0;
        }
        else {
            this.XOffset = rect.X / (imgWidth - (this.Width / this.Scale));
        }

        if (imgHeight - (this.Height / this.Scale) == 0) {
            this.YOffset = 0;
        }
        else {
            this.YOffset = rect.Y / (imgHeight - (this.Height / this.Scale));
        }
    }

    /// <summary>
    /// Only the picture identity, its pixel size and its correction are exchanged; Scale, offsets,
    /// Stretch and Angle stay with each frame. The tuple snapshot is taken first because this
    /// image's values are overwritten before they are handed to other. With isApplyOnly, other is
    /// left unchanged.
    /// </summary>
    public void Swap(FlexyImage other, bool isApplyOnly = false) {
        var srcProps = (this.SourceId, this.SourceWidth, this.SourceHeight, this.Correction);
        this.SourceId = other.SourceId;
        this.SourceWidth = other.SourceWidth;
        this.SourceHeight = other.SourceHeight;
        this.Correction = other.Correction;

        if (!isApplyOnly) {
            other.SourceId = srcProps.SourceId;
            other.SourceWidth = srcProps.SourceWidth;
            other.SourceHeight = srcProps.SourceHeight;
            other.Correction = srcProps.Correction;
        }
    }

    /// <summary>
    /// Page units per source pixel when the image just covers the frame on its limiting side;
    /// non-user sources keep 1.
    /// </summary>
    private double GetFileCropRatio() {
        // Calculate correction ratio based on original file
        double ratio = 1;
        if (this.Source == FlexyImageSource.User) {
            double width = this.Width;
            double height = this.Height;
            double imgRatio = (double)this.SourceWidth / this.SourceHeight;
            // A frame that is relatively wider than the image matches widths, otherwise heights,
            // so the rendered image covers the frame. A 200 x 100 frame with a 1000 x 1000 source
            // gives 0.2 and a 200 x 200 rendered image.
            if (width / height >= imgRatio) {
                ratio = width / this.SourceWidth;
            }
            else {
                ratio = height / this.SourceHeight;
            }
        }

        return ratio;
    }
}
