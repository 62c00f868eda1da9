using System.Runtime.CompilerServices;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Describes how an image should be stretched and word wrapped
/// </summary>
public enum FlexyImageStretch
{
    /// <summary>
    /// The image should be stretched to fill the box without preserving its aspect ratio and cropping.
    /// Applies to: object position "Fill"
    /// </summary>
    Uniform = 0,

    /// <summary>
    /// The image should be stretched to fill the box while preserving its aspect ratio by cropping as necessary.
    /// Applies to: object position "UniformFill"
    /// </summary>
    UniformToFill = 1,

    /// <summary>
    /// The image should be adjusted in size to fit the selected dimension (height or width), without cropping, preserving its aspect ratio
    /// Applies to: object position "Absolute"
    /// </summary>
    Fill = 2
}
