using Fit.Base;
using Fit.Base.Abstractions;
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Orleans;
using Svg;
using System;
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars.CalendarMonthLayouts
{
    /// <summary>
    /// Represents a grid layout for a product calendar type.
    /// </summary>
    public record ProductCalendarGridMonthLayout : ProductCalendarMonthLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductCalendarGridMonthLayout"/> class with the specified id, rows, and columns.
        /// </summary>
        /// <param name="Id">The id of the layout.</param>
        /// <param name="Rows">The number of rows in the grid.</param>
        /// <param name="Columns">The number of columns in the grid.</param>
        public ProductCalendarGridMonthLayout(string Id, int Rows, int Columns) : base(Id, Rows, Columns)
        {
        }

        /// <summary>
        /// Configures the given FlexyMonth object with the necessary settings for the calendar grid month layout.
        /// </summary>
        /// <param name="month">The FlexyMonth object to configure.</param>
        public override void ConfigureFlexyMonth(FlexyMonth month)
        {
            // Only the month type is set; other FlexyMonth settings are left as they were.
            month.Type = FlexyMonthType.Grid;
        }

        /// <summary>
        /// Retrieves the layout information for a calendar grid month.
        /// </summary>
        /// <param name="flexyPage">The flexy page containing the layout area.</param>
        /// <returns>A tuple containing the original layout area and a list of grid rectangles.</returns>
        protected override (Rect area, List<Rect> months) GetLayout(FlexyPage flexyPage)
        {
            Rect originalLayoutArea = null;
            List<Rect> gridRects = [];

            Rect matchArea = null;
            var pageArea = flexyPage.OriginalLayoutArea;
            // Landscape pages split side by side, portrait or square pages split top and bottom;
            // equal width and height takes the portrait branch.
            if (flexyPage.Width > flexyPage.Height)
            {
                // The left half keeps the picture area, starting at the page area's own origin.
                originalLayoutArea = new Rect(pageArea.X,
                    pageArea.Y,
                    pageArea.Width / 2f,
                    pageArea.Height);
                // The right half receives the month grid, for example a 300-wide area at X 10
                // gives a grid area from X 160 with width 150.
                matchArea = new Rect(pageArea.X + pageArea.Width / 2f,
                    pageArea.Y,
                    pageArea.Width / 2f,
                    pageArea.Height);
            }
            else
            {
                // Bottom half holds the grid; for an area at Y 20 with height 400 it starts at Y
                // 220 with height 200.
                matchArea = new Rect(pageArea.X,
                    pageArea.Y + pageArea.Height / 2d,
                    pageArea.Width,
                    pageArea.Height / 2f);
                // The top half keeps the picture area.
                originalLayoutArea = new Rect(pageArea.X,
                    pageArea.Y,
                    pageArea.Width,
                    pageArea.Height / 2f);
            }

            // Rows and Columns split the grid area into equal blocks with no margins or spacing.
            foreach (var item in matchArea.CreateGrid(Rows, Columns, 0, 0, 0, 0))
            {
                gridRects.Add(item);
            }

            return (originalLayoutArea, gridRects);
        }

        /// <summary>
        /// Deconstructs the layout into its id, rows and columns.
        /// </summary>
        /// <param name="Id">The id of the layout.</param>
        /// <param name="Rows">The number of rows in the grid.</param>
        /// <param name="Columns">The number of columns in the grid.</param>
        public void Deconstruct(out string Id, out int Rows, out int Columns)
        {
            Id = this.Id;
            Rows = this.Rows;
            Columns = this.Columns;
        }
    }
}
