using Orleans;
using System;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars
{
    /// <summary>
    /// Represents the inital month of a calendar.
    /// </summary>
    public record ProductCalendarInitialMonth(string Id, int Month) : ProductOption(Id), IEquatable<ProductCalendarInitialMonth>
    {
        /// <summary>
        /// The month is stored as given; nothing here checks its range.
        /// </summary>
        public int Month { get; init; } = Month;
    }
}
