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
    /// Represents the locale option for a product.
    /// </summary>
    public record ProductCalendarLocale : ProductOption
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductCalendarLocale"/> class.
        /// </summary>
        /// <param name="Id">The identifier of the product.</param>
        public ProductCalendarLocale(string Id) : base(Id)
        {
        }

        /// <summary>
        /// Deconstructs the option into its identifier.
        /// </summary>
        /// <param name="Id">The identifier of the product.</param>
        public void Deconstruct(out string Id)
        {
            // The only value is the identifier inherited from ProductOption, so two locales with
            // the same Id compare equal as records.
            Id = this.Id;
        }
    }
}
