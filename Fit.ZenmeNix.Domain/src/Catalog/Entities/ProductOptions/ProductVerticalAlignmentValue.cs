namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the product vertical alignment
    /// </summary>
    public enum ProductVerticalAlignmentValue
    {
        /// <summary>
        /// Center is zero rather than Top, so an unset alignment means centered.
        /// </summary>
        Center = 0,
        Top,
        Bottom
    }
}
