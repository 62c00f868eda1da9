/*
 * Renders a stored page template for an order into a PNG under the order's "Generated" folder and
 * returns that file. Each image on the page gets a physical file first: dynamic images are
 * generated into temporary files, user images are normalised and resized from the order folder,
 * and catalog images point at the first file of a matching asset. The page is then written as an
 * SVG that links to those files by path and rasterised with Skia. If a colour profile file exists,
 * the PNG is finally converted to that profile.
 */
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using ImageMagick;
using SkiaSharp;
using Svg.Skia;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class FlexyPageComposer
{
    private readonly IDatabaseContext databaseContext;

    public FlexyPageComposer(IDatabaseContext databaseContext)
    {
        this.databaseContext = databaseContext;
    }

    public async Task<FileInfo> Compose(CatalogData catalog, string orderId, string flexyPageFileName, FileInfo colorProfileFile)
    {
        // Temporary files made here stay alive until the method returns, which is after the SVG
        // has been rasterised; the SVG left on disk still links to them after they are removed.
        using var tmp = new TemporaryContext();

        var orderDir = databaseContext.OrdersDirectory.GetChildDirectory(orderId, true);
        var outDir = orderDir.GetChildDirectory("Generated", true);
        var templateFile = orderDir.GetChildFile(flexyPageFileName);

        // The PNG and the SVG share the template's base name, so composing the same template again
        // overwrites both.
        var outputFile = outDir.GetChildFile(templateFile.Name).WithChangedExtension(".png");
        var svgFile = outDir.GetChildFile(templateFile.Name).WithChangedExtension(".svg");

        var flexyPageFileContent = await File.ReadAllTextAsync(templateFile.FullName);
        var fPage = FlexyPage.Deserialize(flexyPageFileContent);

        // Asset id to file lookup built from every option in the catalog: only the first file of
        // each asset is kept, and a later asset with the same id replaces an earlier one.
        var assets = new Dictionary<string, FileInfo>();
        foreach (var productOptionType in catalog.ProductOptions.Values)
        {
            foreach (var productOption in productOptionType.Values)
            {
                foreach (var productAsset in productOption.GetAssets())
                {
                    assets[productAsset.Id] = productAsset.Files[0];
                }
            }
        }

        // Dynamic images are generated before any image is resolved, so the resolving loop and the
        // SVG can reference their files.
        foreach (var fImage in fPage.GetAllFlexyPageItems().OfType<FlexyDynamicImage>())
        {
            var finalFile = tmp.GetFile();
            await fImage.GenerateImage(finalFile);
            fImage.OriginalFile = finalFile;
        }

        foreach (var fImage in fPage.GetAllFlexyImages())
        {
            if (fImage.Source == FlexyImageSource.User)
            {
                if (fImage.SourceId.HasContent())
                {
                    // Matches the order file whose name without extension equals the source id
                    // ignoring case, so "abc" finds "ABC.jpg"; Single throws when no file or more
                    // than one file matches.
                    var finalFile = orderDir.GetFiles().Single(x => Path.GetFileNameWithoutExtension(x.FullName).SafeEquals(fImage.SourceId, StringComparison.OrdinalIgnoreCase));

                    var fileData = new MagickImageInfo();
                    fileData.Read(finalFile.FullName);

                    using var magickImage = new MagickImage();
                    await magickImage.ReadAsync(finalFile.FullName);

                    // Converted to sRGB, turned upright from its orientation metadata and stripped
                    // of metadata before any correction or resize.
                    magickImage.TransformColorSpace(ColorProfile.SRGB);
                    magickImage.AutoOrient();
                    magickImage.Strip();

                    if (fImage.Correction != FlexyImageCorrection.Default)
                    {
                        magickImage.Modify(fImage.Correction.ToImageModifications().ToArray());
                    }

                    var desiredImageSize = new Size(fImage.Width * fImage.Scale, fImage.Height * fImage.Scale);
                    var inputImageSize = new Size(magickImage.Width, magickImage.Height);
                    var newImageSize = desiredImageSize.Outer(inputImageSize, false);

                    // Only shrinks: an image already within the computed size in both dimensions
                    // is never enlarged.
                    if (magickImage.Width > newImageSize.Width || magickImage.Height > newImageSize.Height)
                    {
                        magickImage.Resize((uint)newImageSize.Width, (uint)newImageSize.Height, FilterType.LanczosRadius);
                    }

                    // Written beside the source file, named after the item's unique id, as a
                    // 32-bit PNG; the source file is left unchanged.
                    var modifiedFile = finalFile.Directory.GetChildFile(fImage.UniqueId).WithChangedExtension(".png");

                    await magickImage.WriteAsync(modifiedFile.FullName, MagickFormat.Png32);
                    finalFile = modifiedFile;

                    fImage.OriginalFile = finalFile;
                }
            }
            else
            {
                // Catalog images must have an asset with this id; a missing id makes the
                // dictionary lookup throw.
                fImage.OriginalFile = assets[fImage.SourceId];
            }
        }

        // Links point to the physical files resolved above, so the SVG must be rendered while
        // those files still exist.
        var svg = fPage.GetSvgDocument(new GetSvgDocumentOptions(fPage.Width, fPage.Height)
        {
            UseOriginalFiles = true,
            HrefPhysicalFiles = true,
        });

        svg.Write(svgFile.FullName);

        using (var skSvg = new SKSvg())
        {
            var picture = skSvg.Load(svgFile.FullName);
            // When Skia cannot load the SVG, no PNG is written, yet the output path is still
            // returned.
            if (picture != null)
            {
                // Transparent areas are filled with white before encoding at quality 100.
                skSvg.Save(outputFile.FullName, SKColors.White, SKEncodedImageFormat.Png, 100);
            }
        }

        if (colorProfileFile != null && colorProfileFile.SafeExists())
        {
            var colorProfile = new ColorProfile(colorProfileFile.FullName);

            using var magickImage = new MagickImage(outputFile);

            // Tagging the image as sRGB first gives ImageMagick a source profile, so setting the
            // target profile converts the pixels instead of only labelling them.
            magickImage.SetProfile(ColorProfile.SRGB);
            magickImage.SetProfile(colorProfile);
            await magickImage.WriteAsync(outputFile);
        }

        return outputFile;
    }
}
