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
    /// Represents the style of a month in a product calendar.
    /// </summary>
    public record ProductCalendarMonthStyle : ProductOption
    {
        /// <summary>
        /// Gets the <see cref="Flexy.FlexyMonthStyle"/> of month day cell.
        /// </summary>
        public FlexyMonthStyle Style { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductCalendarMonthStyle"/> class with the specified ID and style.
        /// </summary>
        /// <param name="Id">The ID of the product.</param>
        /// <param name="Style">The month style of the product calendar.</param>
        public ProductCalendarMonthStyle(string Id, FlexyMonthStyle Style) : base(Id)
        {
            // Style is kept as is and later drives both the preview drawing and any month
            // rendering that reads this option.
            this.Style = Style;
        }

        /// <inheritdoc/>
        public override ISvgProvider? GetSvgProvider(GetSvgProviderArgs Args)
        {
            // The preview is built lazily: the delegate runs only when the provider is asked for a
            // size, so the month preview is drawn at that size instead of being scaled afterwards.
            return new DynamicSvgProvider((maxSize) =>
            {
                // The returned collection holds exactly one preview, sized to the full maxSize
                // width and height.
                return [FlexyMonth.GetStylePreview(Style, width: maxSize.Width, height: maxSize.Height)];
            });
        }

        /// <summary>
        /// Deconstructs the option into its ID and style.
        /// </summary>
        /// <param name="Id">The ID of the product.</param>
        /// <param name="Style">The month style of the product calendar.</param>
        public void Deconstruct(out string Id, out FlexyMonthStyle Style)
        {
            Id = this.Id;
            Style = this.Style;
        }
    }
}
