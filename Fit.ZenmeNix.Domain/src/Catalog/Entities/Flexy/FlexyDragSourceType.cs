using System.Runtime.CompilerServices;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy
{
    /// <summary>
    /// Describes where does the drag start
    /// </summary>
    public enum FlexyDragSourceType
    {
        /// <summary>
        /// Box is zero, so an unset value means the drag started on the box.
        /// </summary>
        Box = 0,
        Content = 1
    }
}
