/*
 * Hands element creation to a function supplied by the caller, which receives the requested size,
 * so each request can build a different element.
 */
using Svg;

namespace Fit.Base.Abstractions;

public class TextSvgProvider : SvgElementSvgProvider
{
    private readonly Func<ISvgProvider.GetSvgArgs, SvgElement> _getElement;

    public TextSvgProvider(Func<ISvgProvider.GetSvgArgs, SvgElement> getElement)
    {
        _getElement = getElement;
    }

    protected override SvgElement GetSvgElement(ISvgProvider.GetSvgArgs args)
    {
        return _getElement(args);
    }
}
