namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the product theme background mode
    /// </summary>
    public enum ProductThemeBackgroundMode
    {
        /// <summary>
        /// UseOneBackground is zero, so an unset mode uses one background.
        /// </summary>
        UseOneBackground = 0,
        UseAllBackgrounds
    }
}
