namespace Fit.ZenmeNix.Domain.Catalog.Entities
{
    /// <summary>
    /// Describes whether a product option is displayed
    /// </summary>
    public enum ProductOptionDisplayMode
    {
        /// <summary>
        /// Yes is zero, so an unset value means the option is displayed.
        /// </summary>
        Yes = 0,
        No = 1
    }
}
