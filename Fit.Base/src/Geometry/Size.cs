using System;
namespace Fit.Base.Geometry;

/// <summary>
/// Represents the dimensions of a visual element with a width and a height.
/// </summary>
/// <param name="Width">The width of the visual element, measured in device independent pixels (DIPs).</param>
/// <param name="Height">The height of the visual element, measured in device independent pixels (DIPs).</param>
public record Size(double Width, double Height)
{
    /// <summary>
    /// Gets the aspect ratio of the visual, ie the ratio of the width to the height of the visual, where 1 is square; > 1 is landscape; and &lt; 1 is portrait.
    /// </summary>
    public double AspectRatio
        => Width / Height;

    /// <summary>
    /// Gets a value indicating whether the width is greater than or equal to the height.
    /// </summary>
    public bool IsHorizontal => Width >= Height;

    /// <summary>
    /// Gets a value indicating whether the width is less than the height.
    /// </summary>
    public bool IsVertical => !IsHorizontal;

    /// <summary>
    /// Determines whether this container can contain the specified size.
    /// </summary>
    /// <param name="size">The size to check.</param>
    /// <returns>True if the container can contain the specified size; otherwise, false.</returns>
    public bool Contains(Size size)
    {
        return Width >= size.Width && Height >= size.Height;
    }

    /// <summary>
    /// Determines whether this size has a similar aspect ratio to another size.
    /// </summary>
    /// <param name="otherSize">The other size to compare with.</param>
    /// <param name="tolerance">The tolerance for aspect ratio similarity.</param>
    /// <returns>True if the sizes have similar aspect ratios within the given tolerance, otherwise false.</returns>
    public bool HasSimilarAspectRatio(Size otherSize, double tolerance = 0.3)
        => Math.Min(Math.Abs(AspectRatio - otherSize.AspectRatio),
                    Math.Abs(Transpose().AspectRatio - otherSize.Transpose().AspectRatio)) <= tolerance;

    /// <summary>
    /// Returns a Size scaled to the largest size that fits entirely inside this container and has the same aspect ratio as a proportion size.
    /// </summary>
    /// <param name="proportion">The proportion to match aspect ratio with.</param>
    /// <param name="canOrientToMatch">True if can rotate the proportion to match size orientation, otherwise, false.</param>
    /// <returns>The scaled size.</returns>
    public Size Inner(Size proportion, bool canOrientToMatch = false)
    {
        return ScaleToFit(proportion, canOrientToMatch, true);
    }

    /// <summary>
    /// Returns a new size that has the same aspect ratio as the current size and the same orientation as the target size.
    /// </summary>
    /// <param name="targetSize">The target size whose orientation needs to be matched.</param>
    /// <returns>A new size that has the same aspect ratio as the current size and the same orientation as the target size.</returns>
    public Size OrientToMatch(Size targetSize)
    {
        if (IsHorizontal != targetSize.IsHorizontal)
        {
            return Transpose();
        }
        return this;
    }

    /// <summary>
    /// Returns a Size scaled to the smallest size that can fit entirely inside this container and has the same aspect ratio as a proportion size.
    /// </summary>
    /// <param name="proportion">The proportion to match aspect ratio with.</param>
    /// <param name="canOrientToMatch">True if can rotate the proportion to match size orientation, otherwise, false.</param>
    /// <returns>The scaled size.</returns>
    public Size Outer(Size proportion, bool canOrientToMatch = false)
    {
        return ScaleToFit(proportion, canOrientToMatch, false);
    }

    /// <summary>
    /// Converts the current size to a horizontal size if it is not already horizontal.
    ///
    /// Returns:
    /// A horizontal size.
    /// </summary>  
    public Size ToHorizontal()
    {
        if (!IsHorizontal) return Transpose();
        return this;
    }

    /// <summary>
    /// Converts the current size to a vertical size if it is not already vertical.
    /// </summary>  
    public Size ToVertical()
    {
        if (!IsVertical) return Transpose();
        return this;
    }

    /// <summary>
    /// Transposes the size by swapping the width and height.
    /// </summary>
    public Size Transpose() => new(Height, Width);

    /// <summary>
    /// Sets the width to the container width first, then switches to full height when that
    /// overfills for an inner fit or underfills for an outer fit. For example, a 100x50 container
    /// with proportion 1x1 gives 100x100, which overfills, so the inner fit becomes 50x50 and the
    /// outer fit stays 100x100.
    /// </summary>
    private Size ScaleToFit(Size proportion, bool canOrientToMatch, bool innerFit)
    {
        // Uses 64-bit floating point to get a more precise calculation.
        if(canOrientToMatch) proportion = proportion.OrientToMatch(this);
        double scaledWidth = Width;
        var scaledHeight = Width * proportion.Height / proportion.Width;

        if (innerFit && scaledHeight > Height // A fit inside that actually overfilled
         || !innerFit && scaledHeight < Height) // A fit outside that actually underfilled
        {
            scaledHeight = Height;
            scaledWidth = Height * proportion.Width / proportion.Height;
        }

        return new Size(scaledWidth, scaledHeight);
    }
}
