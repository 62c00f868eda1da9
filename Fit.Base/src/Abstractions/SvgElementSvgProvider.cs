/*
 * Builds a document that fills its container at 100% width and height, with a view box sized to
 * the request, then adds the subclass's element as its only child and serializes the result to XML
 * markup.
 */
using Microsoft.AspNetCore.Components;
using Svg;

namespace Fit.Base.Abstractions;

public abstract class SvgElementSvgProvider : ISvgProvider
{
    protected abstract SvgElement GetSvgElement(ISvgProvider.GetSvgArgs args);

    public MarkupString GetSvg(ISvgProvider.GetSvgArgs args)
    {
        // Create an SVG document
        var svgDocument = new SvgDocument
        {
            AspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.xMidYMid, false),
            Width = new SvgUnit(SvgUnitType.Percentage, 100),
            Height = new SvgUnit(SvgUnitType.Percentage, 100),
            ViewBox = new SvgViewBox
            {
                Width = (float)args.Width,
                Height = (float)args.Height
            }
        };

        // The view box origin is left at (0,0) and xMidYMid meet scales it uniformly, so a 200×100
        // request centers a point at (100,50).
        var element = GetSvgElement(args);
        svgDocument.Children.Add(element);

        // Convert the SVG document to an XML string
        var svgString = svgDocument.GetXML();

        return new MarkupString(svgString);
    }

}
