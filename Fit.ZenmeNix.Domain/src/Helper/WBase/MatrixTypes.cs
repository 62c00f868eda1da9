namespace Fit.ZenmeNix.Domain.Helper.WBase
{
    /// <summary>
    /// Specifies the kind of a transformation matrix
    /// </summary>
    internal enum MatrixTypes
    {
        /// <summary>
        /// The nonzero values are distinct bits, so they can be combined with bitwise or.
        /// </summary>
        TRANSFORM_IS_IDENTITY = 0,
        TRANSFORM_IS_TRANSLATION = 1,
        TRANSFORM_IS_SCALING = 2,
        TRANSFORM_IS_UNKNOWN = 4
    }
}
