/*
 * Renders a PNG preview of one order page with a chosen page layout applied and keeps it on disk
 * under a name derived from the page content. GenerateImage finds the layout, clones the page's
 * flexy page, applies the layout and catalog assets, writes an SVG beside the target file and
 * rasterizes it with SkiaSharp through a temporary file. GetFileName supplies the name: a hash of
 * the page's SVG with user image placement reset, plus the layout id. GetQueryArgs identifies the
 * page and layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Force.DeepCloner;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using SkiaSharp;
using Svg;
using Svg.Skia;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public class PageLayoutAsyncImageGenerator : AsyncImageGenerator
    {
        private State _state;
        private string _orderPageId;
        private string _pageLayoutId;
        
        public PageLayoutAsyncImageGenerator(DirectoryInfo directory, State state, string orderPageId, string pageLayoutId) 
            : base(directory)
        {
            _state = state;
            _orderPageId = orderPageId;
            _pageLayoutId = pageLayoutId;
        }

        public override Task GenerateImage(ImageArgs args)
        {
            ProductPageLayout layout = null;

            // GenericPageLayout is looked up first, so an id present in both groups uses the
            // generic layout.
            if (_state.Catalog.ProductOptions["GenericPageLayout"].TryGetValue(_pageLayoutId, out var generalPageLayout))
            {
                layout = (ProductPageLayout)generalPageLayout;
            }
            else if (_state.Catalog.ProductOptions["PageLayout"].TryGetValue(_pageLayoutId, out var pageLayout))
            {
                layout = (ProductPageLayout)pageLayout;
            }

            // An unknown layout id produces no image and completes at once.
            if (layout == null)
            {
                return Task.CompletedTask;
            }

            // Finds the order page by Id among pages that have a flexy page.
            var flexyPage = _state.OrderPages.FirstOrDefault(x => x.Value.Id == _orderPageId && x.Value.FlexyPage != null).Value.FlexyPage;

            var file = GetFile(args);
            file.Directory.EnsureExists();
            var tmpFile = file.WithChangedExtension(".tmp");
            var svgFile = file.WithChangedExtension(".svg");

            // An existing file is reused as is; rendering only happens when it is missing.
            if (!file.Exists)
            {
                // The page is cloned so applying the layout and assets leaves the page in state
                // unchanged.
                flexyPage = flexyPage.DeepClone();
                flexyPage.ApplyLayout(layout);
                _state.Catalog.ApplyAssetsTo(flexyPage);

                // Image hrefs point at physical files so the SVG on disk can be rasterized
                // directly.
                var svgDocument = flexyPage.GetSvgDocument(new GetSvgDocumentOptions(args.Width, args.Height) { HrefPhysicalFiles = true });
                File.WriteAllText(svgFile.FullName, svgDocument.GetXML());

                using var svg = new SKSvg();

                // When Load returns null nothing is written, and the SVG file stays behind.
                if (svg.Load(svgFile.FullName) is not null)
                {
                    // Saves to the temporary file first, on a white background at quality 100 and
                    // scale 1, then replaces the target, so the target path only ever holds a
                    // complete PNG.
                    svg.Save(tmpFile.FullName, SKColors.White, SKEncodedImageFormat.Png, 100, 1f, 1f);
                    file.SafeDelete();
                    tmpFile.MoveTo(file.FullName);
                }
            }
            
            return Task.CompletedTask;
        }

        protected override string GetFileName(ImageArgs args)
        {
            var flexyPage = _state.OrderPages.FirstOrDefault(x => x.Value.Id == _orderPageId && x.Value.FlexyPage != null).Value.FlexyPage.DeepClone();

            // Every user image is reset to position 0,0 and size 100x100, so moving or resizing
            // photos does not change the name, while the rest of the SVG and the layout id do.
            foreach (var img in flexyPage.UserImages)
            {
                var item = (FlexyPageItem)img;
                item.X = 0;
                item.Y = 0;
                item.Height = 100;
                item.Width = 100;
            }
            // The document is built at a fixed 100x100, so the name does not depend on the
            // requested width and height.
            return (flexyPage.GetSvgDocument(new GetSvgDocumentOptions(100, 100) { HrefPhysicalFiles = true }).GetXML() + _pageLayoutId).Hash().ToString();
        }

        protected override IDictionary<string, string> GetQueryArgs()
        {
            return new Dictionary<string, string>() { { "orderPageId", _orderPageId.ToString() }, { "pageLayoutId", _pageLayoutId }, };
        }
    }
}
