/*
 * Holds a single element given at construction and returns it for every request, whatever size is
 * asked for.
 */
using Svg;

namespace Fit.Base.Abstractions;

public class RelaySvgElementSvgProvider : SvgElementSvgProvider
{
    readonly SvgElement _element;

    public RelaySvgElementSvgProvider(SvgElement element)
    {
        _element = element;
    }

    protected override SvgElement GetSvgElement(ISvgProvider.GetSvgArgs args)
    {
        return _element;
    }
}
