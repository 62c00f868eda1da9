namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Describes how an SVG viewbox should be transformed
/// </summary>
public enum FlexyViewboxScaleMode
{
    /// <summary>
    /// The image should be stretched to fill the box without preserving its aspect ratio and cropping
    /// </summary>
    Uniform = 0,

    /// <summary>
    /// The image should be stretched to fill the box while preserving its aspect ratio by cropping as necessary.
    /// </summary>
    UniformToFill = 1,

}
