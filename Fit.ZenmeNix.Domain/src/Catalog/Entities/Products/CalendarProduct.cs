/*
 * Calendar product that keeps month layouts matching the chosen orientation and months per page,
 * makes one logical page per group of months, and prints in reverse order. Options are read
 * through ProductOptionMap.From, and a missing calendar type counts as one month per page.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars.CalendarMonthLayouts;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products;

public class CalendarProduct: CompositionProduct
{
    public override bool AcceptOption(SelectedOptionsContext selectedOptionsContext, string optionKey, ProductOption value)
    {
        if (optionKey == "CalendarMonthLayout")
        {
            var map = ProductOptionMap.From(selectedOptionsContext);
            var layout = (ProductCalendarMonthLayout)value;

            // An empty or "*" layout orientation fits any product. Otherwise "V" layouts are
            // rejected on horizontal or square products, and "H" layouts on vertical ones.
            if (StringUtils.HasContent(layout.Orientation) && layout.Orientation != "*")
            {
                if (map.Orientation == ProductOrientationValue.Horizontal && layout.Orientation == "V")
                {
                    return false;
                }
                else if (map.Orientation == ProductOrientationValue.Square && layout.Orientation == "V")
                {
                    return false;
                }
                else if (map.Orientation == ProductOrientationValue.Vertical && layout.Orientation == "H")
                {
                    return false;
                }
            }
            
            // The grid cell count must equal months per page, e.g. a 2x3 layout is accepted only
            // for a calendar type with 6 months per page.
            return layout.Rows * layout.Columns == (map.CalendarType?.MonthsPerPage ?? 1);
        }

        return base.AcceptOption(selectedOptionsContext, optionKey, value);
    }

    public override IEnumerable<LogicalPageDefinition> GetLogicalPageDefinitions(SelectedOptionsContext selectedOptionsContext)
    {
        var monthsPerPage = ProductOptionMap.From(selectedOptionsContext).CalendarType?.MonthsPerPage ?? 1;
        // Integer division: 4 months per page gives 3 pages, while 5 per page gives 2 and leaves
        // the remaining months without a page.
        var monthGroupsPerYear = 12 / monthsPerPage;

        for (int i = 0; i < monthGroupsPerYear; i++)
        {
            yield return new LogicalPageDefinition("Page");
        }
    }

    public override bool PrintInReverseOrder() => true;

    protected override void CreateStructure(FlexyPage newPage, FlexyPage existingPage, SelectedOptionsContext selectedOptionsContext)
    {
        var map = ProductOptionMap.From(selectedOptionsContext);
        _ = map.CalendarType?.MonthsPerPage;

        // The selected month layout is applied to the new page only; existingPage is not read.
        map.CalendarMonthLayout.Apply(newPage);
    }
}
