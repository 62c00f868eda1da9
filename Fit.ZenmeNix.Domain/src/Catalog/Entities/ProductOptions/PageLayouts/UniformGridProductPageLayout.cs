using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Orleans;
using SkiaSharp;
using System;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts
{
    /// <summary>
    /// Represents a page layout in which pages are divided into a grid of equally sized rectangles.
    /// </summary>
    /// <param name="Id">The unique ID.</param>
    /// <param name="Rows">The number of rows in the grid.</param>
    /// <param name="Columns">The number of columns in the grid.</param>
    public record UniformGridProductPageLayout(string Id, int Rows, int Columns) : ProductPageLayout(Id), IEquatable<UniformGridProductPageLayout>
    {
        /// <summary>
        /// Gets/initializes the number of rows in the grid.
        /// </summary>
        public int Rows { get; init; } = Rows;

        /// <summary>
        /// Gets/initializes the number of columns in the grid.
        /// </summary>
        public int Columns { get; init; } = Columns;

        /// <summary>
        /// Gets the minimum and maximum number of user images that can/must be inserted into this layout.
        /// </summary>
        /// <returns>Returns the minimum and maximum number of user images that can/must be inserted into this layout.</returns>
        public override (int min, int max) GetMinMaxUserImages()
        {
            // Every grid cell is one user photo, so the layout needs exactly Rows times Columns
            // images; a 2 by 3 grid needs exactly 6.
            return (Rows * Columns, Rows * Columns);
        }

        /// <summary>
        /// Applies this layout to the specified page.
        /// </summary>
        /// <param name="flexyPage">The page that should be arranged.</param>
        public override void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context)
        {
            // Items from a previously applied layout are dropped first so switching layouts does
            // not stack frames; items not marked layout-specific stay on the page.
            flexyPage.Items.RemoveAll(x => x.IsLayoutSpecific);

            double x = flexyPage.LayoutArea.X;
            double y = flexyPage.LayoutArea.Y;
            // Cell size is the layout area split evenly; for example, a 900 wide area with 3
            // columns gives cells 300 wide. Zero rows or columns divides by zero and yields
            // infinity, and the loops then add nothing.
            double w = flexyPage.LayoutArea.Width / Columns;
            double h = flexyPage.LayoutArea.Height / Rows;
            for (int row = 0; row < Rows; row++)
            {
                // X returns to the area's left edge at the start of each row, while Y keeps its
                // running total across rows.
                x = flexyPage.LayoutArea.X;
                for (int col = 0; col < Columns; col++)
                {
                    // Cells are added row by row, left to right, so the item order follows reading
                    // order.
                    flexyPage.Items.Add(new FlexyImage { IsLayoutSpecific = true, X = x, Y = y, Width = w, Height = h });
                    x += w;
                }
                y += h;
            }
        }
    }
}
