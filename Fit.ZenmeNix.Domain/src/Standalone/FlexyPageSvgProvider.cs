/*
 * Adapts a lazily loaded FlexyPage to ISvgProvider. The page is created on the first GetSvg call,
 * and every call renders it as an SVG document at the requested width and height and returns the
 * XML as Blazor markup.
 */
using Fit.Base.Abstractions;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Svg;

namespace Fit.ZenmeNix.Domain.Standalone
{
    public class FlexyPageSvgProvider : ISvgProvider
    {
        public FlexyPageSvgProvider(Lazy<FlexyPage> flexyPage)
        {
            _flexyPage = flexyPage;
        }

        private Lazy<FlexyPage> _flexyPage;

        public MarkupString GetSvg(ISvgProvider.GetSvgArgs options)
        {
            return new MarkupString(_flexyPage.Value.GetSvgDocument(new GetSvgDocumentOptions(options.Width, options.Height)).GetXML());
        }
    }
}
