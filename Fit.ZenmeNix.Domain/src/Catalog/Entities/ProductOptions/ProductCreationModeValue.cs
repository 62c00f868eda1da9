namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the product creation mode
    /// </summary>
    public enum ProductCreationModeValue
    {
        /// <summary>
        /// Auto is zero, so an unset value means the Auto mode.
        /// </summary>
        Auto = 0,
        Manual
    }
}
