/*
 * Defines how a caller asks for SVG markup: it passes a width, a height and an embedded flag, and
 * gets the SVG back as a MarkupString.
 */
using Microsoft.AspNetCore.Components;
using Svg;

namespace Fit.Base.Abstractions;

public interface ISvgProvider
{
    public class GetSvgArgs(double width, double height)
    {
        public bool Embedded { get; set; }
        
        public double Height { get; } = height;
        public double Width { get; } = width;
    }

    MarkupString GetSvg(GetSvgArgs options);
}
