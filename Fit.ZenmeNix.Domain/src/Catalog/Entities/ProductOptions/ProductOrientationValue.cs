namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the product orientation
    /// </summary>
    public enum ProductOrientationValue
    {
        /// <summary>
        /// Numbers are explicit, so stored values stay valid if the members are reordered.
        /// </summary>
        Auto = 0,
        Horizontal = 1,
        Vertical = 2,
        Square = 3
    }
}
