/*
 * Returns a rectangle at the origin, sized in pixels to the requested width and height, for the
 * base class to wrap into a full document.
 */
using Svg;

namespace Fit.Base.Abstractions;

public class NullSvgProvider : SvgElementSvgProvider
{
    protected override SvgElement GetSvgElement(ISvgProvider.GetSvgArgs args)
    {
        return new SvgRectangle
        {
            X = 0,
            Y = 0,
            Width = new SvgUnit(SvgUnitType.Pixel, (float)args.Width),
            Height = new SvgUnit(SvgUnitType.Pixel, (float)args.Height)
        };
    }
}
