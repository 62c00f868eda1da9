/*
 * Turns one source image into the files an order needs, all written into the order directory under
 * names prefixed with the loader's Id. Callers drive a fixed four-step pipeline through
 * ExecuteStep: read size, EXIF date and orientation, extract a small icon, then write downscaled
 * copies from 400 down to 100 pixels and from 1500 down to 500 pixels. Each step returns a new
 * MediaFile copy, which must be passed into the next call. Store separately copies the untouched
 * source once, through the subclass's DoStore. Subclasses supply the source through
 * GetOriginalSourceFile, and executedOperations remembers finished steps so repeated calls skip
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ExifLibrary;
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain;
using ImageMagick;
using ImageMagick.Formats;
using ExifTag = ExifLibrary.ExifTag;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public abstract class MediaFileLoader : MediaEntryLoader
    {
        /// <summary>
        /// Target folder for every file this loader writes; names are prefixed with Id, so loaders
        /// sharing the folder stay apart as long as their Ids differ.
        /// </summary>
        private readonly DirectoryInfo orderDirectory;
        /// <summary>
        /// Used for its extension on the stored copy and as the default SortableName.
        /// </summary>
        private readonly string        fileName;

        /// <summary>
        /// Indexes into GetSteps that already ran on this instance; ExecuteStep consults it so each
        /// step runs at most once per loader.
        /// </summary>
        private readonly HashSet<int> executedOperations;

        protected MediaFileLoader(DirectoryInfo orderDirectory, string fileName)
        {
            this.orderDirectory = orderDirectory;
            this.fileName = fileName;

            this.executedOperations = new HashSet<int>();
        }

        public virtual string SortableName => fileName;

        /// <summary>
        /// Enumerates the pipeline without running it; with the four steps in GetSteps this returns
        /// 4, so valid step indexes are 0 to 3.
        /// </summary>
        public int CountLoadingSteps()
        {
            return GetSteps().Count();
        }

        /// <summary>
        /// Override point; the base version completes immediately without touching destination.
        /// </summary>
        public virtual Task Download(FileInfo destination)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs every step from 0 up to step that has not run yet, threading the MediaFile through
        /// them in order. Skipped steps contribute nothing, so the caller must pass the result of
        /// the previous call: after ExecuteStep(a, 1) has run metadata and icon, ExecuteStep(b, 3)
        /// runs only the two Reduce steps on b. A step above 3 runs the missing earlier steps and
        /// then throws ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public async Task<MediaFile> ExecuteStep(MediaFile mediaFile, int step)
        {
            var pipeline = GetSteps().ToList();
            var result = mediaFile;

            for (int i = 0; i <= step; i++)
            {
                if (!executedOperations.Contains(i))
                {
                    result = await pipeline[i](result);
                    // Recorded only after the await succeeds, so a step that throws runs again on
                    // the next call.
                    executedOperations.Add(i);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the untouched source to Id plus "_Stored" plus the source extension, once: if
        /// that file is already present DoStore is skipped and repeated calls reuse the first copy.
        /// The returned MediaFile differs only in OriginalFile.
        /// </summary>
        public async Task<MediaFile> Store(MediaFile mediaFile)
        {
            var originalFile = orderDirectory.GetChildFile($"{Id}_Stored{Path.GetExtension(fileName)}");

            if (!originalFile.SafeExists()) { await DoStore(originalFile); }

            var copiedContent = mediaFile with { OriginalFile = originalFile };
            return copiedContent;
        }

        /// <summary>
        /// The base version writes nothing; subclasses copy their source into file.
        /// </summary>
        protected virtual Task DoStore(FileInfo file) { return Task.CompletedTask; }

        /// <summary>
        /// Pipeline steps need an override that returns a file, because they dereference the result
        /// with the null-forgiving operator and no check.
        /// </summary>
        protected virtual FileInfo? GetOriginalSourceFile() { return null; }

        /// <summary>
        /// Normalises an image into an opaque, upright sRGB JPEG at outputFile.
        /// </summary>
        private async Task Convert(FileInfo inputFile, FileInfo outputFile)
        {
            using var image = new MagickImage();
            await image.ReadAsync(inputFile);

            // Remove transparency by choosing white as background color
            if (image.HasAlpha)
            {
                image.Alpha(AlphaOption.Remove);
                image.BackgroundColor = MagickColors.White;
            }

            // Rotate the image based on its orientation
            image.AutoOrient();

            // Correct color space to standardized default color space sRGB
            image.TransformColorSpace(ColorProfile.SRGB);

            // Store as JPG
            await image.WriteAsync(outputFile, new JpegWriteDefines { DctMethod = JpegDctMethod.Fast });
        }

        /// <summary>
        /// Builds a solid placeholder icon in the average colour of the brighter sampled pixels of
        /// inputFile. An empty input file writes nothing. The output dimensions come from Size(200,
        /// 200).Inner applied to the original's width and height, not the thumbnail's.
        /// </summary>
        private async Task CreateAverageColorIcon(FileInfo inputFile, uint width, uint height, FileInfo outputFile)
        {
            if (inputFile.Length == 0) { return; }

            using var inputImage = new MagickImage(inputFile.FullName);

            // Samples a grid of roughly ten by ten points: a 160 by 120 image gets steps 16 and
            // 12, visiting x 0 to 144 and y 0 to 108, which is 100 pixels; an image 10 pixels wide
            // or less is sampled at every column.
            var stepSizeWidth  = (uint)(inputImage.Width > 10 ? inputImage.Width / 10 : 1);
            var stepSizeHeight = (uint)(inputImage.Height > 10 ? inputImage.Height / 10 : 1);

            var averageRed   = 0;
            var averageGreen = 0;
            var averageBlue  = 0;
            var counter      = 0;

            var pixels = inputImage.GetPixels();

            for (var x = 0; x < inputImage.Width; x += (int)stepSizeWidth)
            {
                for (var y = 0; y < inputImage.Height; y += (int)stepSizeHeight)
                {
                    var pixel = pixels[x, y];
                    var red   = pixel.GetChannel(0);
                    var green = pixel.GetChannel(1);
                    var blue  = pixel.GetChannel(2);

                    // When at least one channel
                    if (red > 127 || green > 127 || blue > 127)
                    {
                        averageRed   += red;
                        averageGreen += green;
                        averageBlue  += blue;
                        counter      += 1;
                    }
                }
            }

            // If no pixel was bright enough, all sums are zero and the divisor 1 avoids a division
            // by zero, which gives black.
            if (counter == 0) { counter = 1; }

            var averageColor = MagickColor.FromRgb(System.Convert.ToByte(averageRed / counter), System.Convert.ToByte(averageGreen / counter), System.Convert.ToByte(averageBlue / counter));

            var newSize      = new Size(200, 200).Inner(new Size(width, height));
            var resizeWidth  = (uint)(inputImage.Width > 10 ? inputImage.Width / 10 : 1);
            var resizeHeight = (uint)(inputImage.Height > 10 ? inputImage.Height / 10 : 1);
            resizeWidth  = (uint)newSize.Width;
            resizeHeight = (uint)newSize.Height;
            // A white canvas colourised at 100 percent becomes a uniform fill of averageColor.
            using var outputImage = new MagickImage(MagickColors.White, resizeWidth, resizeHeight);
            outputImage.Colorize(averageColor, new Percentage(100));
            await outputImage.WriteAsync(outputFile.FullName);
        }

        /// <summary>
        /// The position of each step here is the index that ExecuteStep and CountLoadingSteps use;
        /// metadata and icon come first, then the small previews, then the large ones.
        /// </summary>
        private IEnumerable<Func<MediaFile, Task<MediaFile>>> GetSteps()
        {
            yield return ReadMetaData;
            yield return CreateIcon;
            // Writes 400, 300, 200 and 100 pixel versions; the next step writes 1500, 1250, 1000,
            // 750 and 500.
            yield return mf => Reduce(mf, 400, 100, 100);
            yield return mf => Reduce(mf, 1500, 500, 250);
        }

        private Task<MediaFile> ReadMetaData(MediaFile mf)
        {
            var originalFile = GetOriginalSourceFile()!;
            // Gives the dimensions as stored in the file, not yet corrected for EXIF orientation.
            var iinfo = new MagickImageInfo(originalFile.FullName);

            var width  = iinfo.Width;
            var height = iinfo.Height;
            mf = mf with { Width = width, Height = height };

            // Only JPEGs are inspected for EXIF; other formats keep their stored size and get no
            // TakenDate.
            if (iinfo.Format != MagickFormat.Jpeg) { return Task.FromResult(mf); }

            DateTime? dateAndTaken = null;
            var image = ImageFile.FromFile(originalFile.FullName);
            var prop = image.Properties.Get<ExifDateTime>(ExifTag.DateTimeDigitized);

            if (prop != null)
            {
                dateAndTaken = (DateTime)prop;
                mf = mf with { TakenDate = dateAndTaken };
            }

            var orientationProp = image.Properties.Get(ExifTag.Orientation);

            if (orientationProp != null)
            {
                // Maps EXIF orientation codes to rotation degrees; any other code, including the
                // mirrored ones, counts as 0.
                var orientation = (ushort)orientationProp.Value switch
                                  {
                                      6 => 90,
                                      8 => 270,
                                      3 => 180,
                                      _ => 0
                                  };

                // A quarter turn swaps the axes: a 4000 by 3000 JPEG tagged 6 is reported as 3000
                // by 4000, while 180 degrees keeps 4000 by 3000.
                var switchDimensions = orientation % 180 > 0;

                if (switchDimensions)
                {
                    (width, height) = (iinfo.Height, iinfo.Width);
                }
            }

            mf = mf with { Width = width, Height = height };
            return Task.FromResult(mf);
        }

        /// <summary>
        /// Repeats the metadata read to get oriented dimensions, then turns the embedded EXIF
        /// thumbnail into the entry under key 200 in Files. Non-JPEGs and images without a
        /// thumbnail get no icon, and any failure while writing it is swallowed so the pipeline
        /// continues.
        /// </summary>
        private async Task<MediaFile> CreateIcon(MediaFile mf)
        {
            var originalFile = GetOriginalSourceFile()!;
            var iinfo = new MagickImageInfo(originalFile.FullName);

            var width  = iinfo.Width;
            var height = iinfo.Height;
            mf = mf with { Width = width, Height = height };

            if (iinfo.Format != MagickFormat.Jpeg) { return mf; }

            DateTime? dateAndTaken = null;
            var image = ImageFile.FromFile(originalFile.FullName);
            var prop = image.Properties.Get<ExifDateTime>(ExifTag.DateTimeDigitized);

            if (prop != null)
            {
                dateAndTaken = (DateTime)prop;
                mf = mf with { TakenDate = dateAndTaken };
            }

            var orientationProp = image.Properties.Get(ExifTag.Orientation);

            if (orientationProp != null)
            {
                var orientation = (ushort)orientationProp.Value switch
                                  {
                                      6 => 90,
                                      8 => 270,
                                      3 => 180,
                                      _ => 0
                                  };

                if (orientation % 180 > 0)
                {
                    (width, height) = (iinfo.Height, iinfo.Width);
                }
            }

            try
            {
                if (image.Thumbnail != null)
                {
                    var thumbFile = orderDirectory.GetChildFile($"{Id}_Thumb.jpg");
                    var acThumbFile = orderDirectory.GetChildFile($"{Id}_ThumbAc.jpg");
                    using var thumbnail = new MagickImage(image.Thumbnail);

                    await thumbnail.WriteAsync(thumbFile.FullName);

                    // The thumbnail is used only if its aspect ratio is within 0.05 of the
                    // oriented original: a 4000 by 3000 original (1.333) with a 160 by 120
                    // thumbnail (1.333) passes, while a 160 by 160 thumbnail (1.0) falls back to
                    // an average colour icon.
                    var ratioOriginal = (float)width / height;
                    var ratioThumb    = (float)thumbnail.Width / thumbnail.Height;
                    var useOriginal   = Math.Abs(ratioOriginal - ratioThumb) < 0.05;

                    if (!useOriginal /* thumbnail distorted, use average color*/)
                    {
                        try
                        {
                            await CreateAverageColorIcon(thumbFile, width, height, acThumbFile);
                            thumbFile   = acThumbFile;
                            useOriginal = true;
                        }
                        catch
                        {
                            // If building the placeholder fails, no icon is set.
                            useOriginal = false;
                        }
                    }

                    // Key 200 holds the icon, next to the pixel-size keys that the Reduce steps
                    // add.
                    if (useOriginal) { mf = mf with { Files = mf.Files.SetItem(200, thumbFile) }; }
                }
            }
            catch
            {
                /** ignored */
            }

            mf = mf with { Width = width, Height = height };
            return mf;
        }

        /// <summary>
        /// Writes successively smaller copies from maxSize down to minSize in stepSize decrements,
        /// adding each to Files under its size. An exception is stored in LoadingException and
        /// returned instead of thrown, and entries added before the failure are kept.
        /// </summary>
        private async Task<MediaFile> Reduce(MediaFile mf, uint maxSize, uint minSize, uint stepSize)
        {
            try
            {
                var originalFile = GetOriginalSourceFile()!;
                using var image = new MagickImage();
                var geometry = new MagickGeometry(maxSize, maxSize);
                var iinfo = new MagickImageInfo();
                iinfo.Read(originalFile.FullName);

                MagickReadSettings? readSettings = null;

                if (iinfo.Format == MagickFormat.Jpeg)
                {
                    // For JPEGs the size hint lets the decoder load a reduced image near maxSize
                    // instead of decoding full resolution; the fast DCT trades some accuracy for
                    // speed.
                    readSettings = new MagickReadSettings(new JpegReadDefines { DctMethod = JpegDctMethod.Fast, Size = geometry });
                }

                await image.ReadAsync(originalFile.FullName, readSettings);
                var extension = ".jpg";

                // Images with transparency are written as PNG, because JPEG cannot keep an alpha
                // channel.
                if (image.HasAlpha)
                {
                    extension = ".png";
                }

                // Colour is normalised, the EXIF rotation is applied to the pixels and metadata is
                // removed before any resizing, so every written size is upright and carries no
                // profile or EXIF data.
                image.TransformColorSpace(ColorProfile.SRGB);
                image.AutoOrient();
                image.Strip();

                // For 400, 100 and 100 the unsigned size visits 400, 300, 200 and 100, then drops
                // to 0 and the loop stops.
                for (var size = maxSize; size >= minSize; size -= stepSize)
                {
                    var newFile = orderDirectory.GetChildFile($"{Id}_{size}{extension}");

                    // An existing file ends the loop, which leaves that size and all smaller ones
                    // out of Files.
                    if (newFile.SafeExists()) { break; }

                    // Each thumbnail shrinks the already reduced image, so every later size
                    // resamples the previous output rather than the source.
                    image.Thumbnail(size, size);
                    mf = mf with { Files = mf.Files.SetItem((int)size, newFile) };
                    await image.WriteAsync(newFile);
                }
            }
            catch (Exception ex)
            {
                return mf with { LoadingException = ex };
            }

            _ = mf.Files.Count;
            return mf;
        }
    }
}
