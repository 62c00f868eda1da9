/*
 * Applies a chain of native image effects to a MagickImage in place. ModifyImage copies the image
 * and moves any alpha into a separate buffer. It then reads the copy as packed BGR bytes. Each
 * effect named in the modification runs on that one buffer, which is passed as both input and
 * output, so each effect sees the previous one's result. The native calls run under one lock
 * because the native side keeps state between calls. Finally the buffer is reordered, the saved
 * alpha is interleaved back in, and the pixels overwrite the original image. Initialize must run
 * first: it sets up the native libraries and the directory that ParrotTransfer reads its profiles
 * from.
 */
using System;
using System.Drawing;
using System.IO;
using Fit.Base.Utils;
using static Fit.Base.Utils.ImageModification;
using ImageMagick;
using NLog;
using Parallel = System.Threading.Tasks.Parallel;

namespace Fit.Base.Services.DataMind
{
    public class DataMindService
    {
        /// <summary>
        /// Native backend. Every init, dispose and effect call goes through it.
        /// </summary>
        private IDataMindInterface dataMind;
        /// <summary>
        /// Held around the whole sequence of native effect calls in ModifyImage. Without it, two
        /// threads could interleave their calls, for example one thread resetting Squid rules
        /// between another thread's rule adds and its filter.
        /// </summary>
        readonly object dmSyncObject;

        /// <summary>
        /// Resource directory set by Initialize. ParrotTransfer resolves its profile images under
        /// it, so it stays null until Initialize has run.
        /// </summary>
        private DirectoryInfo directory;
        /// <summary>
        /// Stops Initialize from running twice, and stops Dispose from releasing native state that
        /// was never set up.
        /// </summary>
        private bool initialized = false;

        public DataMindService(IDataMindInterface dmNativeMethods)
        {
            this.dataMind = dmNativeMethods;
            dmSyncObject = new object();
        }

        /// <summary>
        ///     Dispose all modifier
        /// </summary>
        public void Dispose()
        {
            // The four native dispose entry points are called only after Initialize has completed.
            if (initialized)
            {
                dataMind.JadeDispose();
                dataMind.BerylDispose();
                dataMind.SquidDispose();
                dataMind.ParrotDispose();
            }
        }

        /// <summary>
        /// Resolves the detector and data files as children of dirPath and initializes the native
        /// libraries, with ConfigureDirectory before any init call. The flag is set only after
        /// every init returns. If one init throws, the flag stays false and a later call starts
        /// again from the beginning.
        /// </summary>
        public void Initialize(string dirPath)
        {
            // Do not reinitialized
            if (!initialized)
            {
                this.directory = new DirectoryInfo(dirPath);
                this.dataMind.ConfigureDirectory(dirPath);
                this.dataMind.JadeInit(
                    DirectoryUtils.GetChildFile(this.directory, "haarcascade_frontalface_alt.xml").FullName,
                    DirectoryUtils.GetChildFile(this.directory, "distancesVolume.dmp").FullName);
                this.dataMind.BerylInit(
                    DirectoryUtils.GetChildFile(this.directory, "frontalface.xml").FullName);
                this.dataMind.SquidInit();
                this.dataMind.ParrotInit();
                this.initialized = true;
            }
        }

        /// <summary>
        ///     Modify the image
        /// </summary>
        /// <param name="image">Image</param>
        /// <param name="modification">Modification</param>
        public void ModifyImage(MagickImage image, DataMindModification modification)
        {
            try
            {
                // Works on a copy, so the caller's image keeps its alpha and format until SetBytes
                // writes the result back.
                MagickImage copyImageWithoutAlpha = new MagickImage(image);
                byte[] alphaBytes = null;
                if (copyImageWithoutAlpha.HasAlpha)
                {
                    // Alpha is saved before it is removed, as one byte per pixel, so SetBytes can
                    // restore it after the effects.
                    alphaBytes = ExtractAlphaChannelByteArray(copyImageWithoutAlpha);
                    // Removing alpha leaves three channels, which matches the three-byte layout
                    // that GetBytes reads.
                    copyImageWithoutAlpha.Alpha(AlphaOption.Remove);
                    copyImageWithoutAlpha.BackgroundColor = MagickColors.White;
                    copyImageWithoutAlpha.Format = MagickFormat.Jpeg;
                }

                // The buffer holds width*height*3 bytes in B,G,R order; a 10x10 image gives 300
                // bytes. This single array is passed to every native call as both input and
                // output.
                byte[] bytes = GetBytes(copyImageWithoutAlpha);
                // Only the copy's byte array is needed from here on, so the copy is released right
                // away.
                copyImageWithoutAlpha.Dispose();

                // The order of the checks below fixes the effect order: Beryl, Jade, Squid, the
                // three Ant effects, then the Parrot effects. Reordering them changes the output,
                // because each effect reads the previous effect's result.
                lock (dmSyncObject)
                {
                    if (modification.Beryl != null)
                    {
                        ApplyBeryl(image, bytes, modification.Beryl);
                    }

                    if (modification.Jade != null)
                    {
                        ApplyJade(image, bytes, modification.Jade);
                    }

                    if (modification.Squid != null)
                    {
                        ApplySquid(image, bytes, modification.Squid);
                    }

                    if (modification.AntEnhance != null)
                    {
                        ApplyAntEnhance(image, bytes, modification.AntEnhance);
                    }

                    if (modification.AntSimplify != null)
                    {
                        ApplyAntSimplify(image, bytes, modification.AntSimplify);
                    }

                    if (modification.AntTiltShift != null)
                    {
                        ApplyAntTiltShift(image, bytes, modification.AntTiltShift);
                    }

                    if (modification.ParrotTransfer != null)
                    {
                        ApplyParrotTransfer(image, bytes, modification.ParrotTransfer);
                    }

                    if (modification.ParrotSmooth != null)
                    {
                        ApplyParrotSmooth(image, bytes, modification.ParrotSmooth);
                    }
                }

                if (bytes != null)
                {
                    // Writes the processed buffer back into the caller's image, together with the
                    // saved alpha. The alpha is null when the source had none.
                    this.SetBytes(image, bytes, alphaBytes);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown with a bare throw, so callers still
                // get the original exception and stack trace. The lock has already been released
                // by this point.
                LogManager.GetCurrentClassLogger().Error(e);
                throw;
            }
        }

        private void ApplyAntEnhance(MagickImage image, byte[] bytes, DataMindModification.AntEnhanceModification modification)
        {
            // Width and height are cast to int to match the native signatures; every Apply method
            // does the same.
            this.dataMind.AntEnhance((int)image.Width, (int)image.Height, bytes, bytes, modification.Intensity);
        }

        private void ApplyAntSimplify(MagickImage image, byte[] bytes, DataMindModification.AntSimplifyModification modification)
        {
            this.dataMind.AntSimplify((int)image.Width, (int)image.Height, bytes, bytes,
                    modification.ShapeReduction, modification.EdgeSensibility, modification.ColorSaturation);
        }

        private void ApplyAntTiltShift(MagickImage image, byte[] bytes, DataMindModification.AntTiltShiftModification modification)
        {
            this.dataMind.AntTiltShift((int)image.Width, (int)image.Height, bytes, bytes,
                    modification.SmoothIntensity, modification.Distortion, modification.X0, modification.X1, modification.Y0, modification.Y1);
        }

        private void ApplyBeryl(MagickImage image, byte[] bytes, DataMindModification.BerylModification modification)
        {
            // Eye detection leaves its result in native state. BerylEyesNumber reads that count
            // without arguments, so the two calls must stay in this order inside the lock.
            this.dataMind.BerylFindEyes((int)image.Width, (int)image.Height, bytes);

            // Correction runs only when at least one eye was found. With zero eyes, this step
            // leaves the buffer untouched.
            if (this.dataMind.BerylEyesNumber() > 0)
            {
                this.dataMind.BerylCorrectEyes((int)image.Width, (int)image.Height, bytes, bytes,
                  modification.Tolerance, modification.Strength, modification.Intensity);
            }
        }

        private void ApplyJade(MagickImage image, byte[] bytes, DataMindModification.JadeModification modification)
        {
            this.dataMind.JadeEnhance((int)image.Width, (int)image.Height,
                bytes, bytes,
                modification.TransferEnhanceIntensity,
                modification.TransferEnhanceSigma,
                modification.TransferEnhanceSensibility,
                modification.ContrastEnhancementMode,
                modification.ThresholdOfZeroBinInSkinMaskToApplyContrastEnhancement,
                modification.ContrastEnhanceIntensity,
                modification.ContrastEnhanceWhite,
                modification.ContrastEnhanceBlack,
                modification.SharpeningFilterIntensity,
                modification.SkinReductionWeight,
                modification.SpatialSmoothingSigma,
                modification.MaxDistanceFromSkinColors,
                modification.DarkNoiseReductionWeight,
                modification.MinDarkIntensity,
                modification.MaxDarkIntensity,
                modification.EnableBilateralFilterMethod,
                modification.EnableNoiseDetectionMethod);
        }

        private void ApplyParrotSmooth(MagickImage image, byte[] bytes, DataMindModification.ParrotSmoothModification modification)
        {
        }

        private void ApplyParrotTransfer(MagickImage image, byte[] bytes, DataMindModification.ParrotTransferModification modification)
        {
            // The profile file name comes from the modification and is looked up in the
            // ParrotDefaultProfiles subdirectory of the initialized directory. The profile image
            // is disposed once the native call returns.
            using (MagickImage profileImage = new MagickImage(DirectoryUtils.GetChildFile(DirectoryUtils.GetChildDirectory(this.directory, "ParrotDefaultProfiles", true), modification.Profile)))
            {
                // The profile is read as BGR, like the main buffer. Its own width and height are
                // passed alongside, since its size can differ from the image's.
                byte[] profileBytes = GetBytes(profileImage);
                int enhance = 0;

                // enhance is a bit mask. Bit 0 is set when either white or black enhancement is
                // positive: WhiteEnhance 0.3 with BlackEnhance 0 gives enhance = 1, and both at 0
                // gives 0.
                if (modification.WhiteEnhance > 0 || modification.BlackEnhance > 0)
                {
                    enhance = enhance | 1;
                }

                this.dataMind.ParrotTransfer((int)image.Width, (int)image.Height, bytes, bytes,
                    (int)profileImage.Width, (int)profileImage.Height, profileBytes,
                    modification.Intensity, enhance,
                    modification.WhiteEnhance, modification.BlackEnhance,
                    modification.GradientLimit,
                    modification.Preciseness);
            }
        }

        private void ApplySquid(MagickImage image, byte[] bytes, DataMindModification.SquidModification modification)
        {
            // The rules live in native state, so they are cleared before this call adds its own
            // five.
            this.dataMind.SquidResetShadowRules();
            // Per-channel midpoint of the dark and bright colours; for example, DarkR 20 and
            // BrightR 200 give mid1r 110.
            float mid1r = (modification.DarkR + modification.BrightR) * 0.5f;
            float mid1g = (modification.DarkG + modification.BrightG) * 0.5f;
            float mid1b = (modification.DarkB + modification.BrightB) * 0.5f;

            // Adds five rules at ascending byte levels 0, 51, 153, 204 and 255. The two lowest
            // take the dark colour, 153 takes the bright colour, and the two highest take the
            // midpoint; all use method 1 and reference 0.
            this.dataMind.SquidAddShadowRule(0, 1, 0, modification.DarkR, modification.DarkG, modification.DarkB);
            this.dataMind.SquidAddShadowRule(51, 1, 0, modification.DarkR, modification.DarkG, modification.DarkB);
            this.dataMind.SquidAddShadowRule(153, 1, 0, modification.BrightR, modification.BrightG, modification.BrightB);
            this.dataMind.SquidAddShadowRule(204, 1, 0, (float)mid1r, (float)mid1g, (float)mid1b);
            this.dataMind.SquidAddShadowRule(255, 1, 0, (float)mid1r, (float)mid1g, (float)mid1b);

            // The filter runs before the shadows are applied. Both work in place on the same
            // buffer, so the shadows act on the filtered pixels.
            this.dataMind.SquidFilter((int)image.Width, (int)image.Height, bytes, bytes,
                modification.Border, modification.Center, modification.Intensity);

            this.dataMind.SquidApplyShadows((int)image.Width, (int)image.Height, bytes, bytes);
        }

        private byte[] ExtractAlphaChannelByteArray(MagickImage image)
        {
            if (image.HasAlpha)
            {
                byte[] bytes = image.GetPixels().ToByteArray(PixelMapping.RGBA);
                // Takes one alpha byte per pixel from offset 3 of each RGBA quad. For example, 3
                // pixels give 12 bytes, and alpha comes from indices 3, 7 and 11.
                byte[] alphaBytes = new byte[bytes.Length / 4];
                // Each iteration writes only its own index, so iterations never touch the same
                // element.
                Parallel.For(0, bytes.Length / 4, i =>
                {
                    int num = i * 4;
                    byte alpha = bytes[num + 3];
                    alphaBytes[i] = alpha;
                });

                return alphaBytes;
            }

            return null;
        }

        private byte[] GetBytes(MagickImage image)
        {
            // Returns three bytes per pixel in B,G,R order, with no alpha.
            return image.GetPixels().ToByteArray(PixelMapping.BGR);
        }

        /// <summary>
        /// Swaps the first and third byte of each triple, turning BGR into RGB. When alpha is
        /// present, it writes four bytes per pixel with alpha last. For example, 2 pixels with
        /// alpha give 6 input bytes plus 2 alpha bytes, 8 in all; pixel 1 reads bytes 3..5 and
        /// writes result bytes 4..7 as R,G,B,A.
        /// </summary>
        private byte[] InvertBytesAndAddAlpha(byte[] bytes, byte[] alphaBytes)
        {
            if (alphaBytes == null)
            {
                // Null alpha is treated as empty, which selects the three-bytes-per-pixel output
                // layout.
                alphaBytes = Array.Empty<byte>();
            }

            byte[] resultBytes = new byte[bytes.Length + alphaBytes.Length];

            Parallel.For(0, bytes.Length / 3, i =>
            {
                int num = i * 3;
                // The output stride is 3 without alpha and 4 with it, while the input stride is
                // always 3.
                int resultNum = alphaBytes.Length == 0 ? i * 3 : i * 4;
                byte first = bytes[num];
                byte second = bytes[num + 1];
                byte third = bytes[num + 2];
                resultBytes[resultNum] = third;
                resultBytes[resultNum + 1] = second;
                resultBytes[resultNum + 2] = first;

                if (alphaBytes.Length != 0)
                {
                    resultBytes[resultNum + 3] = alphaBytes[i];
                }
            });

            return resultBytes;
        }

        /// <summary>
        /// Applies the same swap of the first and third byte per pixel as above, with no alpha, and
        /// returns a buffer the same length as the input.
        /// </summary>
        private byte[] InvertFromRgbToBga(byte[] bytes)
        {
            byte[] resultBytes = new byte[bytes.Length];

            Parallel.For(0, bytes.Length / 3, i =>
            {
                int num = i * 3;
                byte bgFirst = bytes[num];
                byte bgSecond = bytes[num + 1];
                byte bgThird = bytes[num + 2];
                resultBytes[num] = bgThird;
                resultBytes[num + 1] = bgSecond;
                resultBytes[num + 2] = bgFirst;
            });

            return resultBytes;
        }

        private void SetBytes(MagickImage image, byte[] bytes, byte[] alphaBytes)
        {
            // Replaces the image's pixel data in full. The buffer's layout depends on whether
            // alphaBytes was supplied.
            image.GetPixels().SetBytePixels(this.InvertBytesAndAddAlpha(bytes, alphaBytes));
        }
    }
}
