/*
 * Turns a caller-supplied set of SVG elements into SVG markup returned as a Blazor MarkupString.
 * GetSvg builds a document that fills its container, asks the stored delegate for elements at the
 * requested width and height, and serializes the result.
 */
using Microsoft.AspNetCore.Components;
using Svg;
using System;
using System.Collections.Generic;
namespace Fit.Base.Abstractions;

public class DynamicSvgProvider : ISvgProvider
{
    private readonly Func<(double width, double height), IEnumerable<SvgElement>> _getElements;
    public DynamicSvgProvider(Func<(double Width, double Height), IEnumerable<SvgElement>> getElements)
    {
        _getElements = getElements;
    }

    public MarkupString GetSvg(ISvgProvider.GetSvgArgs args)
    {
        var doc = new SvgDocument
        {
            AspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.xMidYMid, false),
            Width = new SvgUnit(SvgUnitType.Percentage, 100),
            Height = new SvgUnit(SvgUnitType.Percentage, 100),
            ViewBox = new SvgViewBox { Width = (float)args.Width, Height = (float)args.Height },
        };

        // The viewBox uses the same width and height passed to the delegate, so element
        // coordinates are in the delegate's own units, with the origin at the top left.
        foreach (var element in _getElements((args.Width, args.Height))) doc.Children.Add(element);
        return new MarkupString(doc.GetXML());
    }
}
