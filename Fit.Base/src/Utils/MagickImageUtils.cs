/*
 * Runs a list of modification records over an image in place, converting it to sRGB first. Each
 * record's steps run in a fixed order, with flips and automatic corrections first and tilt last.
 * One modifier is shared across all records, and Complete at the end flushes a pending Temperature
 * change. The DataMind service is resolved through ServiceLocator only on first use, so the
 * locator must be configured before a record with DataMind is applied.
 */
using Fit.Base.Services.DataMind;
using ImageMagick;

namespace Fit.Base.Utils;

public static class MagickImageUtils
{
    private static Lazy<DataMindService> dataMindService = new(ServiceLocator.GetService<DataMindService>);

    public static void Modify(this MagickImage image, params ImageModification[] modifications)
    {
        // True when any value's magnitude exceeds double.Epsilon, which in practice means the
        // value is not exactly zero, so a slider left at 0 skips its step.
        bool NonZero(params double[] values)
        {
            return values.Any(x => Math.Abs(x) > double.Epsilon);
        }

        if (image.ColorSpace != ColorSpace.sRGB)
        {
            image.ColorSpace = ColorSpace.sRGB;
        }

        var modifier = new MagickImageModifier(image);

        foreach (var info in modifications)
        {
            if (info.Flip)
            {
                image.Flip();
            }

            if (info.Flop)
            {
                image.Flop();
            }

            if(info.DataMind is not null)
            {
                dataMindService.Value.ModifyImage(image, info.DataMind);
            }

            if (info.AutoLevel)
            {
                image.AutoLevel();
            }

            if (info.AutoGamma)
            {
                image.AutoGamma();
            }

            if (info.Grayscale)
            {
                // Grayscale reuses saturation at -100, which maps to 0%.
                modifier.Saturation(-100);
            }

            if (info.SepiaTone)
            {
                image.SepiaTone();
            }

            if (NonZero(info.Brightness))
            {
                modifier.Brightness(info.Brightness);
            }

            if (NonZero(info.Contrast))
            {
                modifier.Contrast(info.Contrast);
            }

            if (NonZero(info.Saturation))
            {
                modifier.Saturation(info.Saturation);
            }

            if (NonZero(info.R, info.G, info.B))
            {
                modifier.Rgb(info.R, info.G, info.B);
            }

            if (NonZero(info.Sharpness))
            {
                modifier.Sharpness(info.Sharpness);
            }

            if (NonZero(info.Gamma))
            {
                modifier.Gamma(info.Gamma);
            }

            if (NonZero(info.Highlights))
            {
                modifier.Highlights(info.Highlights);
            }

            if (NonZero(info.Shadows))
            {
                modifier.Shadows(info.Shadows);
            }

            if (NonZero(info.Temperature))
            {
                modifier.Temperature(info.Temperature);
            }

            if (NonZero(info.SepiaToneLevel))
            {
                modifier.SepiaToneLevel(info.SepiaToneLevel);
            }

            if (NonZero(info.TiltAngle))
            {
                modifier.Tilt(info.TiltAngle);
            }
        }

        modifier.Complete();
    }
}
