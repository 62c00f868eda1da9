using System.Runtime.CompilerServices;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy
{
    /// <summary>
    /// Describes the image source
    /// </summary>
    public enum FlexyImageSource
    {
        /// <summary>
        /// User is zero, so an unset value means a user image.
        /// </summary>
        User = 0,
        Background = 1,
        Clipart = 2,
        Asset = 3,
        Empty = 4
    }
}
