using Fit.Base.Utils;
using ImageMagick;

namespace Fit.ZenmeNix.Application.OrderCreator;

/// <summary>
/// The files the editor shows for images it makes itself: the format of a photo's corrected
/// copies, and the sized copies of a rendered image.
/// </summary>
internal static class Images
{
    /// <summary>
    /// The extension of the corrected copies written next to a photo's renditions.
    /// </summary>
    public const string IntermediateFormat = ".jpg";

    /// <summary>
    /// The longest side, in pixels, of each copy written for a rendered image.
    /// </summary>
    private static readonly uint[] Sizes = [1500, 1000, 500, 200];

    /// <summary>
    /// Writes the file shrunk to each size as "name-size" beside it (never enlarged) and enters
    /// each copy in files under its size.
    /// </summary>
    public static async Task ProcessCorrectionAndStore(FileInfo file, IDictionary<int, FileInfo> files)
    {
        using var image = new MagickImage();
        await image.ReadAsync(file);
        image.Strip();

        foreach (var size in Sizes)
        {
            if (image.Width > size || image.Height > size)
                image.Thumbnail(size, size);

            var sizedFile = file.Directory!.GetChildFile($"{file.NameWithoutExtension()}-{size}{file.Extension}");
            await image.WriteAsync(sizedFile);
            files[(int)size] = sizedFile;
        }
    }
}
