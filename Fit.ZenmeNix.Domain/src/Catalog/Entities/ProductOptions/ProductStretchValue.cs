namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    /// <summary>
    /// Describes the product stretch
    /// </summary>
    public enum ProductStretchValue
    {
        /// <summary>
        /// Same names and numbers as FlexyImageStretch, with Uniform as zero.
        /// </summary>
        Uniform = 0,
        UniformToFill,
        Fill
    }
}
