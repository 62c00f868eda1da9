using System;
using System.Globalization;

namespace Fit.ZenmeNix.Domain.Helper.WBase
{
    /// <summary>
    /// A mutable rectangle for the layout calculator: a value type, so a copy changed by Inflate
    /// must be stored back.
    /// </summary>
    public struct Rect
    {
        public Rect(Double x, Double y, Double width, Double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Double X { get; set; }
        public Double Y { get; set; }
        public Double Width { get; set; }
        public Double Height { get; set; }

        /// <summary>
        /// Grows each side by the given amounts (shrinks for negative ones), keeping the centre.
        /// </summary>
        public void Inflate(Double width, Double height)
        {
            X -= width;
            Y -= height;
            Width += 2 * width;
            Height += 2 * height;
        }

        public override String ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
        }
    }
}
