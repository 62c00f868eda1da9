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
    /// Represents a horizontal linear month layout for a product calendar type.
    /// </summary>
    public record ProductCalendarHorizontalLinearMonthLayout : ProductCalendarMonthLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductCalendarHorizontalLinearMonthLayout"/> class with the specified id, rows, and columns.
        /// </summary>
        /// <param name="Id">The id of the month layout.</param>
        /// <param name="Rows">The number of rows in the month layout.</param>
        /// <param name="Columns">The number of columns in the month layout.</param>
        public ProductCalendarHorizontalLinearMonthLayout(string Id, int Rows, int Columns) : base(Id, Rows, Columns)
        {
        }

        /// <summary>
        /// Configures the given FlexyMonth object with the necessary settings for the calendar month layout.
        /// </summary>
        /// <param name="month">The FlexyMonth object to configure.</param>
        public override void ConfigureFlexyMonth(FlexyMonth month)
        {
            month.Type = FlexyMonthType.Horizontal;
        }

        /// <summary>
        /// Retrieves the layout information for a calendar horizontal linear month layout.
        /// </summary>
        /// <param name="flexyPage">The flexy page containing the layout area.</param>
        /// <returns>A tuple containing the original layout area and a list of grid rectangles.</returns>
        protected override (Rect area, List<Rect> months) GetLayout(FlexyPage flexyPage)
        {
            List<Rect> gridRects = [];

            var pageArea = flexyPage.OriginalLayoutArea;
            // Each row of months takes a fifth of the page height, so 2 rows use 40% of it; 5 or
            // more rows leave a picture area of zero or negative height.
            var adjHeight = pageArea.Height * 0.2f * (float)Rows;

            var originalLayoutArea = new Rect(pageArea.X, pageArea.Y, pageArea.Width, pageArea.Height - adjHeight);
            // The month strip sits directly below the picture area and spans the full width.
            var matchArea = new Rect(pageArea.X, pageArea.Y + originalLayoutArea.Height, pageArea.Width, adjHeight);

            // Each strip row is adjHeight divided by Rows tall, one fifth of the page height.
            foreach (var item in matchArea.CreateGrid(Rows, Columns, 0, 0, 0, 0))
            {
                gridRects.Add(item);
            }

            return (originalLayoutArea, gridRects);
        }

        /// <summary>
        /// Deconstructs the layout into its id, rows and columns.
        /// </summary>
        /// <param name="Id">The id of the month layout.</param>
        /// <param name="Rows">The number of rows in the month layout.</param>
        /// <param name="Columns">The number of columns in the month layout.</param>
        public void Deconstruct(out string Id, out int Rows, out int Columns)
        {
            Id = this.Id;
            Rows = this.Rows;
            Columns = this.Columns;
        }
    }
}
