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

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars
{
    /// <summary>
    /// Represents a product calendar with public holidays.
    /// </summary>
    public record ProductCalendarPublicHolidays : ProductOption
    {
        /// <summary>
        /// Gets the language of the calendar.
        /// </summary>
        public string Language { get; init; }

        /// <summary>
        /// Gets the list of dates representing public holidays.
        /// </summary>
        public List<DateOnly> Dates { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductCalendarPublicHolidays"/> class.
        /// </summary>
        /// <param name="Id">The identifier of the product.</param>
        /// <param name="Language">The language of the calendar.</param>
        /// <param name="Dates">The list of dates representing public holidays.</param>
        public ProductCalendarPublicHolidays(string Id, string Language, List<DateOnly> Dates) : base(Id)
        {
            // Language is stored alongside the dates so a holiday set can be matched to the chosen
            // calendar language.
            this.Language = Language;
            // The list is stored by reference, not copied; changes a caller makes to it later show
            // through this option, and record equality compares the list reference rather than its
            // dates.
            this.Dates = Dates;
        }

        /// <summary>
        /// Deconstructs the option into its identifier, language and dates.
        /// </summary>
        /// <param name="Id">The identifier of the product.</param>
        /// <param name="Language">The language of the calendar.</param>
        /// <param name="Dates">The list of dates representing public holidays.</param>
        public void Deconstruct(out string Id, out string Language, out List<DateOnly> Dates)
        {
            Id = this.Id;
            Language = this.Language;
            // The same list instance goes out, so callers mutating it change this option's dates.
            Dates = this.Dates;
        }
    }
}
