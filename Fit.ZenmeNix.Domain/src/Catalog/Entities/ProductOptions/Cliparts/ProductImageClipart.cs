/*
 * Wraps a set of image files, keyed by integer, as a clipart. GetAssets and GetPageItem both use
 * GetSourceId, so the page image names the same id as the asset it needs. GetSize reads the
 * dimensions of the file under key 0 with ImageMagick, and GetSvgProvider hands the whole file map
 * to a file-based provider.
 */
using Fit.Base.Abstractions;
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using ImageMagick;
using Orleans;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cliparts
{
    /// <summary>
    /// Represents a clipart based on an image.
    /// </summary>
    public record ProductImageClipart(string Id, System.Collections.Generic.Dictionary<int, System.IO.FileInfo> Files) : ProductClipart(Id), IEquatable<ProductImageClipart>
    {
        public System.Collections.Generic.Dictionary<int, System.IO.FileInfo> Files { get; init; } = Files;

        public override System.Collections.Generic.IEnumerable<ProductAsset> GetAssets()
        {
            // ToImmutableDictionary copies the map, so later edits to Files do not change an asset
            // already yielded.
            yield return new ProductAsset(GetSourceId(), Files.ToImmutableDictionary());
        }

        /// <summary>
        /// Gets the size of the clipart.
        /// </summary>
        public override Fit.Base.Geometry.Size GetSize()
        {
            var info = new ImageMagick.MagickImageInfo();
            // Files must contain key 0, or the indexer throws KeyNotFoundException.
            info.Read(Files[0]);
            return new Fit.Base.Geometry.Size(info.Width, info.Height);
        }

        public override Entities.Flexy.FlexyPageItem GetPageItem()
        {
            // SourceId links this page item to the asset yielded under the same id.
            var image = new FlexyImage
            {
                Source = FlexyImageSource.Clipart,
                SourceId = GetSourceId(),
                Stretch = FlexyImageStretch.Uniform,
                KnownType = FlexyPageItemKnownType.Clipart
            };
            return image;
        }

        public override Fit.Base.Abstractions.ISvgProvider GetSvgProvider(ProductOption.GetSvgProviderArgs Args)
        {
            return new Fit.Base.Abstractions.FileInfoSvgProvider(Files);
        }

        /// <summary>
        /// Keep this as the only place the source id comes from, so assets and page items stay
        /// matched.
        /// </summary>
        private string GetSourceId()
        {
            return Id;
        }
    }
}
