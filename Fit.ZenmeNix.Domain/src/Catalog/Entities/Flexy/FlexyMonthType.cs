using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy
{
    /// <summary>
    /// Describes how the calendar month should be structured
    /// </summary>
    public enum FlexyMonthType
    {
        /// <summary>
        /// The month numbers should be written horizontally, from left to right
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// The month numbers should be written vertically, from top to bottom
        /// </summary>
        Vertical = 1,

        /// <summary>
        /// The month numbers should be written in a grid like pattern, 7 columns x 6 rows
        /// </summary>
        Grid = 2
    }
}
