using System.Text;
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Rect = Fit.Base.Geometry.Rect;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars.CalendarMonthLayouts;

/// <summary>
/// Places the month grid in a strip on the right of the page and leaves the rest as the layout
/// area.
/// </summary>
public record ProductCalendarVerticalLinearMonthLayout : ProductCalendarMonthLayout
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProductCalendarVerticalLinearMonthLayout"/> class.
    /// </summary>
    /// <param name="Id">The identifier.</param>
    /// <param name="Rows">The rows.</param>
    /// <param name="Columns">The columns.</param>
    public ProductCalendarVerticalLinearMonthLayout(string Id, int Rows, int Columns) : base(Id, Rows, Columns)
    {
    }

    public override void ConfigureFlexyMonth(FlexyMonth month)
    {
        month.Type = FlexyMonthType.Vertical;
    }

    /// <summary>
    /// Always starts from OriginalLayoutArea, so repeated calls give the same result regardless of
    /// an earlier LayoutArea.
    /// </summary>
    protected override (Rect area, List<Rect> months) GetLayout(FlexyPage flexyPage)
    {
        Rect size = flexyPage.OriginalLayoutArea;

        List<Rect> months = [];

        const float notchWidthFactor = 0.2f; // factor for the notched part

        // Calculate Rects
        // Calc calendar month dimensions (rows, columns).
        double notchedWidth = size.Width * notchWidthFactor * Columns;

        Rect area = new(
            size.X,
            size.Y,
            size.Width - notchedWidth,
            size.Height);

        // The strip starts where the area ends, so both share the full height and cover the
        // original width exactly.
        Rect pillarRect = new(
            size.X + area.Width,
            size.Y,
            notchedWidth,
            size.Height);

        // Month order follows the order CreateGrid returns.
        List<Rect> rects = pillarRect.CreateGrid(Rows, Columns);

        foreach (Rect rect in rects)
        {
            months.Add(rect);
        }

        return (area, months);
    }

    /// <summary>
    /// Deconstructs the layout into its identifier, rows and columns.
    /// </summary>
    public new void Deconstruct(out string Id, out int Rows, out int Columns)
    {
        Id = this.Id;
        Rows = this.Rows;
        Columns = this.Columns;
    }


    #region Equality members

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    #endregion
}
