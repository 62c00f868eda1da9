/*
 * Plain settable values for one element: an id, a position, a frame position, offsets, a size, an
 * angle and two scale factors.
 */
using Svg;

namespace Fit.Base.Utils;

public class SvgElementInfo
{
    public double Angle { get; set; }

    public double FrameX { get; set; }

    public double FrameY { get; set; }

    public double Height { get; set; }

    public string Id { get; set; }

    public double Scale { get; set; }

    public double TextScale { get; set; }

    public double Width { get; set; }

    public double X { get; set; }

    public double XOffset { get; set; }

    public double Y { get; set; }

    public double YOffset { get; set; }
}
