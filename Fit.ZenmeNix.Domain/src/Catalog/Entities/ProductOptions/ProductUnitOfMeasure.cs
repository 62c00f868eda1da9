namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the product unit of measure
    /// </summary>
    public enum ProductUnitOfMeasure
    {
        /// <summary>
        /// Millimeters is zero, so an unset unit means millimeters.
        /// </summary>
        Millimeters = 0,
        Inches,
        Pixels,
        Percentage
    }
}
