/*
 * Holds per-edge sizes with their unit and converts them to pixels at given horizontal and
 * vertical resolutions; the edges and Unit are set after construction from an Id.
 */
using Fit.Base.Utils;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

[GenerateSerializer]
public record class ProductThickness : ProductOption
{
    #region Constructors

    public ProductThickness(string Id) : base(Id)
    {
    }

    #endregion

    #region Properties

    [Id(1)]
    public double Bottom { get; set; }

    [Id(2)]
    public double Left { get; set; }

    [Id(3)]
    public double Right { get; set; }

    [Id(4)]
    public double Top { get; set; }

    [Id(5)]
    public ProductUnitOfMeasure Unit { get; set; }

    #endregion

    #region Methods

    public ProductThickness ToPixels(double DpiX, double DpiY)
    {
        // Already in pixels: returns this instance itself, so changes made to the result also
        // change the original.
        if (Unit == ProductUnitOfMeasure.Pixels)
            return this;

        // Inch to pixel is a straight multiply, with vertical edges using DpiY and horizontal
        // edges DpiX; for example, Top 0.5 at DpiY 300 becomes 150.
        if (Unit == ProductUnitOfMeasure.Inches)
            return new ProductThickness(Id) { 
                Top = Top * DpiY, 
                Left = Left * DpiX,
                Bottom = Bottom * DpiY,
                Right = Right * DpiX,
                Unit = ProductUnitOfMeasure.Pixels
            };

        // Every unit other than Pixels and Inches takes the millimetre conversion path.
        return new ProductThickness(Id)
        {
            Top = ConversionUtils.MillimetersToPixels(Top, DpiY),
            Left = ConversionUtils.MillimetersToPixels(Left, DpiX),
            Bottom = ConversionUtils.MillimetersToPixels(Bottom, DpiY),
            Right = ConversionUtils.MillimetersToPixels(Right, DpiX),
            Unit = ProductUnitOfMeasure.Pixels
        };
    }

    /// <summary>
    /// Returns only Id; the edge values and Unit are not deconstructed.
    /// </summary>
    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }

    #endregion

}
