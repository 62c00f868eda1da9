/*
 * Describes a photo frame that is a PNG with a transparent opening, and turns it into a page
 * layout. Prepare scans the frame's alpha channel for the opening's bounding box and writes it to
 * Data.json, along with smaller PNG previews in the same directory. GetLayout reads that JSON once
 * and caches it, so Prepare must have run before any sizing, matching, asset or Apply call. Apply
 * then scales the frame's pixel coordinates into the page's layout area, placing a user photo slot
 * under the opening and the frame image across the whole area.
 */
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using ImageMagick;
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

public record FrameProductPageLayout(string Id, FileInfo FrameFile, DirectoryInfo Directory) : ProductPageLayout(Id)
{
    /// <summary>
    /// Full image size and the bounding box of the transparent opening, all in pixels of the frame
    /// PNG.
    /// </summary>
    public record DataObject(int Width, int Height, int FrameX, int FrameY, int FrameWidth, int FrameHeight);

    /// <summary>
    /// Filled lazily by GetLayout from Data.json and never refreshed afterwards.
    /// </summary>
    private DataObject cache;

    /// <summary>
    /// Scans pixels row by row in RGBA order, four bytes each, so the alpha byte sits at offset 3.
    /// Any pixel whose alpha is below the threshold widens the bounding box.
    /// </summary>
    public static DataObject GetImagePositionInsideFrame(string path, int isNotTransparencyAlpha = 255)
    {
        using var image = new MagickImage(path);
        var imgWidth = (int)image.Width;
        var imgHeight = (int)image.Height;
        var minX = imgWidth;
        var minY = imgHeight;
        var maxX = 0;
        var maxY = 0;
        var colors = image.GetPixels().ToByteArray(PixelMapping.RGBA)!;
        var i = 0;
        for (var y = 0; y < imgHeight; y++)
        {
            for (var x = 0; x < imgWidth; x++)
            {
                if (colors[i + 3] < isNotTransparencyAlpha)
                {
                    if (x < minX) minX = x;
                    if (x > maxX) maxX = x;
                    if (y < minY) minY = y;
                    if (y > maxY) maxY = y;
                }

                i += 4;
            }
        }

        // With no qualifying pixel, or a box only one row or column thick, the whole image is
        // treated as the opening.
        if (minX >= maxX || minY >= maxY)
        {
            return new DataObject((int)image.Width, (int)image.Height, 0, 0, (int)image.Width, (int)image.Height);
        }

        return new DataObject((int)image.Width, (int)image.Height, minX, minY, maxX - minX, maxY - minY);
    }

    public bool HasToPrepare()
    {
        var configPath = Directory.GetChildFile("Data.json");

        return !configPath.SafeExists();
    }

    /// <summary>
    /// Приводит frame из PNG в форму, которая поддерживается FlexyPage.
    /// </summary>
    public void Prepare()
    {
        var configPath = Directory.GetChildFile("Data.json");
        // Data.json is written last, so its presence marks a finished preparation, and an
        // interrupted run is redone.
        if (configPath.SafeExists()) return;

        var data = GetImagePositionInsideFrame(FrameFile.FullName, 255);

        var imageInfo = new MagickImageInfo();
        imageInfo.Read(FrameFile.FullName);

        // Only sizes smaller than the frame in at least one dimension are generated, smallest
        // first. For a 700x500 frame this gives 200 and 600; for a 150x150 frame it gives none.
        foreach (var targetSize in new[] { 1000, 600, 200 }.Where(x => x < imageInfo.Width || x < imageInfo.Height)
                     .OrderBy(x => x))
        {
            var file = Directory.GetChildFile($"{targetSize}.png");
            if (file.SafeExists()) continue;

            // generate frame preview
            using var image = new MagickImage();
            image.Read(FrameFile.FullName);
            // Scales the frame down to fit inside a targetSize square.
            image.Thumbnail((uint)targetSize, (uint)targetSize);
            image.Write(file.FullName);
        }

        FileUtils.WriteObjectAsJson(configPath, data);
    }

    public override List<Size> GetItemSizes() => [new((double)GetLayout().FrameWidth, (double)GetLayout().FrameHeight)];

    public override (int min, int max) GetMinMaxUserImages() => (1, 1);

    public override Size GetSize()
    {
        var data = GetLayout();
        return new Size(data.Width, data.Height);
    }

    public override bool CanApply(Size layoutSize)
    {
        var data = GetLayout();
        // Matches on aspect ratio only. A 1000x1500 frame (0.667) accepts a 400x580 area (0.690),
        // since the difference is 0.023, which is under 0.05.
        var layoutSizeRatio = layoutSize.Width / layoutSize.Height;
        var fpSizeRatio = (double)data.Width / data.Height;

        return Math.Abs(layoutSizeRatio - fpSizeRatio) < 0.05f;
    }

    /// <summary>
    /// Throws if Data.json does not exist yet, because File.ReadAllText finds no file.
    /// </summary>
    private DataObject GetLayout() =>
        cache ??=
            JsonSerializer.Deserialize<DataObject>(File.ReadAllText(Directory.GetChildFile("Data.json").FullName))!;

    public override IEnumerable<ProductAsset> GetAssets()
    {
        // Runs when enumeration starts, so an unprepared layout fails here and later calls reuse
        // the cache.
        GetLayout();

        // Key 0 is the full-size frame. The numbered previews are keyed by their target size, and
        // a file named 0.png would replace key 0.
        var assets = new Dictionary<int, FileInfo>
        {
            [0] = FrameFile
        };

        foreach (var file in Directory.GetFiles("*.png"))
        {
            if (int.TryParse(file.NameWithoutExtension(), out var size))
            {
                assets[size] = file;
            }
        }

        yield return new ProductAsset(Id, assets.ToImmutableDictionary());
    }

    /// <summary>
    /// Вписывает фрейм в страницу.
    /// </summary>
    public override void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context)
    {
        // Clears items left by a previous layout, so that reapplying does not stack frames.
        flexyPage.Items.RemoveAll(x => x.IsLayoutSpecific);

        var layoutArea = flexyPage.LayoutArea;
        var data = GetLayout();

        var maxValue = data.Width;
        var maxValue2 = data.Height;

        // The user photo slot covers only the opening and cannot be moved or resized.
        flexyPage.Items.Add(new FlexyImage
        {
            IsLayoutSpecific = true,
            CanMoveAndResize = false,
            X = layoutArea.X + ProportionF(layoutArea.Width, maxValue, data.FrameX),
            Y = layoutArea.Y + ProportionF(layoutArea.Height, maxValue2, data.FrameY),
            Width = ProportionF(layoutArea.Width, maxValue, data.FrameWidth),
            Height = ProportionF(layoutArea.Height, maxValue2, data.FrameHeight),
            Stretch = FlexyImageStretch.UniformToFill,
        });

        // The frame spans the entire layout area and is excluded from hit testing.
        flexyPage.Items.Add(new FlexyImage
        {
            IsLayoutSpecific = true,
            IsHitTestVisible = false,

            Source = FlexyImageSource.Asset,
            SourceId = Id,

            X = layoutArea.X + ProportionF(layoutArea.Width, maxValue, 0),
            Y = layoutArea.Y + ProportionF(layoutArea.Height, maxValue2, 0),
            Width = ProportionF(layoutArea.Width, maxValue, data.Width),
            Height = ProportionF(layoutArea.Height, maxValue2, data.Height),
            Stretch = FlexyImageStretch.Fill,
        });
    }

    /// <summary>
    /// Maps a frame pixel value onto the page. For example, 200 px of a 1000 px frame on a 500-unit
    /// area gives 100.
    /// </summary>
    internal static double ProportionF(double pageSize, double maxValue, double thisValue) =>
        thisValue * pageSize / maxValue;
}
