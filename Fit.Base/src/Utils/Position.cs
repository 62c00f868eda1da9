/*
 * Holds an X and Y coordinate pair as settable doubles.
 */
namespace Fit.Base.Utils;

public class Position
{
    public double X { get; set; }

    public double Y { get; set; }
}
