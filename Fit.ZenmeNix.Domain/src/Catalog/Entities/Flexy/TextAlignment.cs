using System.Runtime.CompilerServices;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Describes the horizontal alignment type of a text
/// </summary>
public enum TextAlignment
{
    /// <summary>
    /// The object should be left aligned.
    /// </summary>
    Left = 0,

    /// <summary>
    /// The object should be center aligned.
    /// </summary>
    Center = 1,

    /// <summary>
    /// The object should be right aligned.
    /// </summary>
    Right = 2
}
