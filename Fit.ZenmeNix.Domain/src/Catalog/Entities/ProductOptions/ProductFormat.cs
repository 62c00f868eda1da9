/*
 * Defines product option records for page and content formats, creation mode, binding and safe
 * margins, and horizontal alignment. All of them build on ProductOption. Content formats and
 * binding margins turn their stored measurement into pixels in the same way: pixel values pass
 * through unchanged, inches are multiplied by the DPI, and any other unit is treated as
 * millimeters and converted through ConversionUtils.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Fit.Base.Geometry;
using Fit.Base.Utils;



namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    public record ProductFormat(string Id) : ProductOption(Id)
    {
        public int Width { get; init; }
        public int Height { get; init; }
    }

    
    public record ProductContentFormat(string Id, double Width, double Height, ProductUnitOfMeasure Unit) : ProductOption(Id)
    {
        public double Width { get; init; } = Width;
        public double Height { get; init; } = Height;
        public ProductUnitOfMeasure Unit { get; init; } = Unit;


        /// <summary>
        /// Each axis uses its own DPI, so 2 x 3 inches at DpiX 300 and DpiY 150 gives 600 x 450.
        /// Any unit other than Pixels or Inches falls through to the millimeter conversion.
        /// </summary>
        public Size ToPixels(double DpiX, double DpiY)
        {
            if(Unit == ProductUnitOfMeasure.Pixels)
                return new Size(Width, Height);
            
            if(Unit == ProductUnitOfMeasure.Inches)
                return new Size(Width * DpiX, Height * DpiY);
            
            return new Size(ConversionUtils.MillimetersToPixels(Width, DpiX),
                ConversionUtils.MillimetersToPixels(Height, DpiY));
        }
    }

    public record ProductCreationMode(string Id, ProductCreationModeValue Value) : ProductOptionWithValue<ProductCreationModeValue>(Id, Value);

    
    public record ProductBindingMargin(string Id) : ProductOption(Id)
    {
        public double Length { get; set; }
        public ProductUnitOfMeasure Unit { get; set; }
        
        /// <summary>
        /// Uses a single DPI because a margin is one length, so 0.5 inches at 300 DPI gives 150.
        /// The setters are public, so the result follows whatever Length and Unit hold at call
        /// time.
        /// </summary>
        public double ToPixels(double Dpi)
        {
            if(Unit == ProductUnitOfMeasure.Pixels)
                return Length;
            
            if(Unit == ProductUnitOfMeasure.Inches)
                return Length * Dpi;
            
            return ConversionUtils.MillimetersToPixels(Length, Dpi);
        } 
    }


    public record ProductSafeMargin(string Id) : ProductThickness(Id);

    public record ProductHorizontalAlignment(string Id, ProductHorizontalAlignmentValue Value) : ProductOptionWithValue<ProductHorizontalAlignmentValue>(Id, Value);
}
