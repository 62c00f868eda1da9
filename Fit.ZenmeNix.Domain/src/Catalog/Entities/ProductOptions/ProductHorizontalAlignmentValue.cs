namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the product horizontal alignment
    /// </summary>
    public enum ProductHorizontalAlignmentValue
    {
        /// <summary>
        /// Center is zero rather than Left, so an unset alignment means centered.
        /// </summary>
        Center = 0,
        Left,
        Right
    }
}
