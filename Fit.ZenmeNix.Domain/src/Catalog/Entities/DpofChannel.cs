namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// The max supported size for DPOF thumbnail image, in the form: WidthxHeight pixels
/// </summary>
public record DpofChannel(string Id, int Width, int Height)
    : OutputProfileOption(Id)
{
    /// <summary>
    /// Explicit declaration replaces the synthesized property; still compared and printed.
    /// </summary>
    public int Width { get; init; } = Width;
    public int Height { get; init; } = Height;
}
