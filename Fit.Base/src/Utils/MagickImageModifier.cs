/*
 * Applies photo adjustments to a MagickImage, mostly by calling ImageMagick operations with slider
 * values mapped to their parameter ranges. Temperature alone edits a raw byte copy of the pixels
 * held in pixelValues. Every other operation first calls EnsureImage, which writes that copy back
 * and drops it, so edits apply in call order. Complete must run last to flush a pending
 * Temperature change into the image.
 */
using ImageMagick;
using static System.Formats.Asn1.AsnWriter;

namespace Fit.Base.Utils;

public class MagickImageModifier
{
    private MagickImage image;

    private byte[] pixelValues;

    public MagickImageModifier(MagickImage image)
    {
        this.image = image;
    }

    /// <summary>
    /// Returns the factor by which the original size shrinks so a centred crop of the rotated image
    /// has no empty corners. It rotates both half-diagonals, takes the widest horizontal and
    /// tallest vertical reach, and divides the half-size by the reach on the axis that overshoots
    /// more. For 200x100 at 0 degrees the reaches equal the half-sizes, so the result is 1. At 90
    /// degrees the reaches are 50 and 100; the vertical overshoot of 50 beats the horizontal -50,
    /// giving 50/100 = 0.5.
    /// </summary>
    public static double CalculateConstraintScale(double rotation, double pixelWidth, double pixelHeight)
    {
        // Convert angle to radians
        var angle = Math.PI * rotation / 180;

        // Calculate half-dimensions of image
        var halfWidth = pixelWidth / 2;
        var halfHeight = pixelHeight / 2;

        // Calculate image normalized diagonal
        var normalizedDimensions = Math.Sqrt(halfWidth * halfWidth + halfHeight * halfHeight);

        // Calculate **internal** angles between diagonal and edges
        var tanAngle = Math.Atan(halfHeight / halfWidth);
        var tanAngleInverted = Math.Atan(halfHeight / -halfWidth);

        // Change **internal** angles to **external** angles (adding rotation angle)
        tanAngle += angle;
        tanAngleInverted += angle;

        // Now I can calculate horizontal and vertical distance between center and new corner position
        var UpDownX = Math.Abs(normalizedDimensions * Math.Cos(tanAngle));
        var UpDownY = Math.Abs(normalizedDimensions * Math.Sin(tanAngle));
        var LeftRightX = Math.Abs(normalizedDimensions * Math.Cos(tanAngleInverted));
        var LeftRightY = Math.Abs(normalizedDimensions * Math.Sin(tanAngleInverted));

        // Safty check: recalculate maximums between up/down and left/right
        UpDownX = Math.Max(UpDownX, LeftRightX);
        UpDownY = Math.Max(UpDownY, LeftRightY);


        // Distances above, are calculated starting from center of rotation.
        // If the second point is outside rectangle (image), it means
        // it need to be rescaled until they are both inside image.
        var horizontal = UpDownX - halfWidth;
        var vertical = UpDownY - halfHeight;

        if (!(horizontal > vertical))
        {
            return halfHeight / UpDownY;
        }

        return halfWidth / UpDownX;
    }

    public void Brightness(double percentage)
    {
        EnsureImage();
        image.BrightnessContrast(new Percentage(percentage), new Percentage(0));
    }

    public void Complete()
    {
        EnsureImage();
    }

    public void Contrast(double percentage)
    {
        EnsureImage();
        image.BrightnessContrast(new Percentage(0), new Percentage(percentage));
    }

    public void Gamma(double percentage)
    {
        EnsureImage();
        // Piecewise map around 0: 50 gives 1 + 0.5 × 9 = 5.5, -50 gives 1 - 0.5 × 0.9 = 0.55, and
        // 0 keeps gamma at 1.
        var normalized = MapToRange(percentage, -100, 100, 0, 0.1, 10, 1);
        image.GammaCorrect(normalized);
    }
    
    public void Highlights(double percentage)
    {
        EnsureImage();
        // Inverted so a higher slider lowers the white point: 30 sets the white level to 70%.
        percentage = 100 - percentage;
        var mapped = MapToRange(percentage, 0, 100, 0, 100);
        image.Level(new Percentage(0), new Percentage(mapped));
    }

    public void Rgb(double rPercentage, double gPercentage, double bPercentage)
    {
        EnsureImage();
        image.BrightnessContrast(new Percentage(rPercentage), new Percentage(0), Channels.Red);
        image.BrightnessContrast(new Percentage(gPercentage), new Percentage(0), Channels.Green);
        image.BrightnessContrast(new Percentage(bPercentage), new Percentage(0), Channels.Blue);
    }

    public void Saturation(double percentage)
    {
        EnsureImage();
        // -100 maps to 0% saturation (grey), 0 to 100% (unchanged) and 100 to 200%.
        var mapped = MapToRange(percentage, -100, 100, 0, 0, 200, 100);
        image.Modulate(new Percentage(100), new Percentage(mapped));
    }

    public void SepiaToneLevel(double percentage)
    {
        EnsureImage();
        // Squeezes 0–100 into a sepia threshold of 80–100%, so 50 gives 90%.
        var mapped = MapToRange(percentage, 0, 100, 80, 100);
        image.SepiaTone(new Percentage(mapped));
    }

    public void Shadows(double percentage)
    {
        EnsureImage();
        // The slider sets the black point directly: 30 gives a black level of 30%.
        var mapped = MapToRange(percentage, 0, 100, 0, 100);
        image.Level(new Percentage(mapped), new Percentage(100));
    }

    public void Sharpness(double percentage)
    {
        EnsureImage();
        // The radius spans 0–10 and sigma 0–3, so 50 gives 5 and 1.5. Positive values sharpen,
        // negative values blur and zero does nothing.
        var mapped = MapToRange(percentage, 0, 100, 0, 10);
        var mapped2 = MapToRange(percentage, 0, 100, 0, 3);
        if (percentage > 0)
        {
            image.Sharpen(mapped, mapped2);
        }
        else if (percentage < 0)
        {
            image.Blur(mapped, mapped2);
        }
    }

    public void Temperature(double percentage)
    {
        EnsurePixelValues();

        // Shifts by up to 255 levels. At 20 the factor is 51, so a pixel with 100 in channel 0 and
        // 100 in channel 2 becomes 151 and 49, clamped to 0–255.
        var factor = percentage * 2.55;

        Parallel.For(0, pixelValues.Length / image.ChannelCount, i =>
            {
                // Each pixel starts ChannelCount bytes after the previous one; only its channels 0
                // and 2 change, and each iteration writes its own pixel.
                var index = i * image.ChannelCount;
                pixelValues[index] = ClampToByte(pixelValues[index] + factor);
                pixelValues[index + 2] = ClampToByte(pixelValues[index + 2] - factor);
            }
        );
    }

    public void Tilt(double angle)
    {
        EnsureImage();

        // The size is captured before rotating because the crop and the final resize are computed
        // from the original dimensions.
        var w = image.Width;
        var h = image.Height;

        image.Rotate(angle);

        var dims = CalculateConstraintScale(angle, w, h);

        var nw = w * dims;
        var nh = h * dims;

        // Clears the page offset left by the rotation so the crop coordinates refer to the image
        // itself.
        image.ResetPage();
        // Takes the centred region at the scaled size. With scale 0.5 on a 200x100 image that is
        // 100x50, which is then resized back to 200x100.
        image.Crop(new MagickGeometry((int)((image.Width / 2) - (nw / 2)), (int)((image.Height / 2) - (nh / 2)), (uint)nw,
            (uint)nh));
        image.Resize(w, h);
    }

    private static byte ClampToByte(double value)
    {
        return (byte)Math.Clamp(value, 0, 255);
    }


    private static double MapToRange(double value, double oldMin, double oldMax, double newMin, double newMax)
    {
        // Linear rescale: 25 on 0–100 into 80–100 gives 25/100 × 20 + 80 = 85.
        return (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;
    }

    /// <summary>
    /// At or above the middle the result moves toward newMax, and below it toward newMin, each by
    /// the fraction value/oldMax. Both callers pass 0 as the middle with a range symmetric around
    /// it.
    /// </summary>
    private static double MapToRange(double value, double oldMin, double oldMax, double oldMiddle, double newMin,
        double newMax, double newMiddle)
    {
        if (value >= oldMiddle)
        {
            return newMiddle + ((value / oldMax) * (newMax - newMiddle));
        }

        return newMiddle + ((value / oldMax) * (newMiddle - newMin));
    }

    private void EnsureImage()
    {
        // Writes back and drops the byte copy, so the next ImageMagick call sees Temperature's
        // edits and a later Temperature rereads the current pixels.
        if (pixelValues != null)
        {
            image.GetPixels().SetArea(0, 0, image.Width, image.Height, pixelValues);
            pixelValues = null;
        }
    }

    private void EnsurePixelValues()
    {
        if (pixelValues == null)
        {
            // Reads the whole image once; repeated Temperature calls reuse this buffer until
            // EnsureImage flushes it.
            pixelValues = image.GetPixels().GetArea(0, 0, image.Width, image.Height);
        }
    }

    private (byte R, byte G, byte B) HslToRgb(double h, double s, double l)
    {
        double r, g, b;

        if (s == 0)
        {
            r = g = b = l; // achromatic
        }
        else
        {
            var q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            var p = 2 * l - q;
            r = HueToRgb(p, q, h + 1d / 3d);
            g = HueToRgb(p, q, h);
            b = HueToRgb(p, q, h - 1d / 3d);
        }

        return ((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
    }

    private double HueToRgb(double p, double q, double t)
    {
        if (t < 0)
        {
            t += 1;
        }

        if (t > 1)
        {
            t -= 1;
        }

        if (t < 1d / 6d)
        {
            return p + ((q - p) * 6 * t);
        }

        if (t < 1d / 2d)
        {
            return q;
        }

        if (t < 2d / 3d)
        {
            return p + ((q - p) * (2d / 3d - t) * 6d);
        }

        return p;
    }

    private void ModifyBytes(Func<byte, byte> modifyByte)
    {
        Parallel.For(0, pixelValues.Length, i => { pixelValues[i] = modifyByte(pixelValues[i]); });
    }

    private (double H, double S, double L) RgbToHsl(byte r, byte g, byte b)
    {
        var rNormalized = r / 255d;
        var gNormalized = g / 255d;
        var bNormalized = b / 255d;

        var max = Math.Max(rNormalized, Math.Max(gNormalized, bNormalized));
        var min = Math.Min(rNormalized, Math.Min(gNormalized, bNormalized));
        var delta = max - min;
        var l = (max + min) / 2d;
        double h = 0, s = 0;

        if (delta != 0)
        {
            s = l < 0.5 ? delta / (max + min) : delta / (2d - max - min);

            if (max == rNormalized)
            {
                h = (gNormalized - bNormalized) / delta + (gNormalized < bNormalized ? 6 : 0);
            }
            else if (max == gNormalized)
            {
                h = (bNormalized - rNormalized) / delta + 2d;
            }
            else
            {
                h = (rNormalized - gNormalized) / delta + 4d;
            }

            h /= 6;
        }

        return (h, s, l);
    }
}
