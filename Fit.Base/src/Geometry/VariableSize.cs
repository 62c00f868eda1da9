namespace Fit.Base.Geometry;

/// <summary>
/// Represents a size that can vary in length within a specified range.
/// </summary>
public record VariableSize(double FixedSide, double MinLength, double MaxLength);
