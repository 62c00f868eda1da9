/*
 * Subclasses build a complete SVG document for each request, and GetSvg serializes that document
 * to XML and returns it as raw markup.
 */
using Microsoft.AspNetCore.Components;
using Svg;

namespace Fit.Base.Abstractions;

public abstract class SvgDocumentSvgProvider : ISvgProvider
{
    protected abstract SvgDocument GetSvgDocument(ISvgProvider.GetSvgArgs args);

    public MarkupString GetSvg(ISvgProvider.GetSvgArgs args)
    {
        return new MarkupString(GetSvgDocument(args).GetXML());
    }
}
