using System;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cliparts
{
    /// <summary>
    /// Represents a clipart of a product.
    /// </summary>
    public abstract record ProductClipart(string Id) : ProductOption(Id), IEquatable<ProductClipart>
    {
        /// <summary>
        /// Gets the page item representing the instance.
        /// </summary>
        public abstract Entities.Flexy.FlexyPageItem GetPageItem();

        /// <summary>
        /// The base returns null when no size is known; callers must handle null.
        /// </summary>
        public virtual Fit.Base.Geometry.Size GetSize()
        {
            return null;
        }
    }
}
