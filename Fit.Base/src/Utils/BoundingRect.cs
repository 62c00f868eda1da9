/*
 * Holds a rectangle's X and Y position, width, height and angle as settable doubles.
 */
namespace Fit.Base.Utils;

public class BoundingRect
{
    public double Angle { get; set; }

    public double Height { get; set; }

    public double Width { get; set; }

    public double X { get; set; }

    public double Y { get; set; }
}
