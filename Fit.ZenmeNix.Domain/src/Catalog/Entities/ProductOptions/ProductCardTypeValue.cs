namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the card type value
    /// </summary>
    public enum ProductCardTypeValue
    {
        /// <summary>
        /// Flat is zero, so an unset value means a flat card.
        /// </summary>
        Flat = 0,
        DoubleSided,
        Folded,
        Trifold
    }
}
