namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the card opening mode value
    /// </summary>
    public enum ProductCardOpeningModeValue
    {
        /// <summary>
        /// Horizontally is zero, so an unset value means the card opens horizontally.
        /// </summary>
        Horizontally = 0,
        Vertically
    }
}
