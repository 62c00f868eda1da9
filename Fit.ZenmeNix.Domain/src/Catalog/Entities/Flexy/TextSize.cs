/*
 * Holds measured text width, height, first-line ascent offset and descent.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public class TextSize {

    public double Descent { get; set; }

    public double Height { get; set; }

    public double Width { get; set; }

    public double YOffset { get; set; }
}
