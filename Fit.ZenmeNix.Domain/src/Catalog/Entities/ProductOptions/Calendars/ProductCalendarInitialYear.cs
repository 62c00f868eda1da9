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
    /// Represents the initial year of a calendar for a product.
    /// </summary>
    public record ProductCalendarInitialYear : ProductOption
    {
        /// <summary>
        /// Gets the year of the calendar.
        /// </summary>
        public int Year { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductCalendarInitialYear"/> class.
        /// </summary>
        /// <param name="Id">The unique identifier of the product option.</param>
        /// <param name="Year">The initial year of the calendar.</param>
        public ProductCalendarInitialYear(string Id, int Year) : base(Id)
        {
            // Year is stored as given, with no range check, so any int including zero or negative
            // values is accepted and passed on to whatever builds the calendar pages.
            this.Year = Year;
        }

        /// <summary>
        /// Deconstructs the option into its identifier and year.
        /// </summary>
        /// <param name="Id">The unique identifier of the product option.</param>
        /// <param name="Year">The initial year of the calendar.</param>
        public void Deconstruct(out string Id, out int Year)
        {
            // Deconstruct order matches the constructor parameters, so positional patterns read
            // the option as (Id, Year).
            Id = this.Id;
            Year = this.Year;
        }
    }
}
