using Fit.Base;
using Fit.Base.Abstractions;
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Orleans;
using Svg;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars
{
    /// <summary>
    /// Represents the type of product calendar.
    /// </summary>
    public record ProductCalendarType : ProductOption
    {
        /// <summary>
        /// Gets the number of months per page in the product calendar.
        /// </summary>
        public int MonthsPerPage { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductCalendarType"/> class.
        /// </summary>
        /// <param name="Id">The unique identifier for the product calendar type.</param>
        /// <param name="MonthsPerPage">The number of months per page in the product calendar.</param>
        public ProductCalendarType(string Id, int MonthsPerPage) : base(Id)
        {
            // MonthsPerPage is not validated here; zero or negative values pass through unchanged.
            this.MonthsPerPage = MonthsPerPage;
        }

        /// <summary>
        /// Deconstructs the calendar type into its identifier and months per page.
        /// </summary>
        /// <param name="Id">The unique identifier for the product calendar type.</param>
        /// <param name="MonthsPerPage">The number of months per page in the product calendar.</param>
        public void Deconstruct(out string Id, out int MonthsPerPage)
        {
            // Order (Id, MonthsPerPage) follows the constructor for positional patterns.
            Id = this.Id;
            MonthsPerPage = this.MonthsPerPage;
        }
    }
}
