using System.Runtime.CompilerServices;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Describes the known types of a flexible page item
/// </summary>
public enum FlexyPageItemKnownType
{
    /// <summary>
    /// None is zero, so an unset item has no known type.
    /// </summary>
    None = 0,
    SheetBackground = 1,
    ContentBackground = 2,
    Clipart = 3,
    PageNumber = 4
}
