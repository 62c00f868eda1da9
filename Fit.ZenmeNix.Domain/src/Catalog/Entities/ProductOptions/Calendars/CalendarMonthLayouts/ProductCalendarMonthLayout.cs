/*
 * Defines calendar month layouts that split a FlexyPage into a layout area and month rectangles.
 * Subclasses supply the geometry in GetLayout and the per-month settings in ConfigureFlexyMonth.
 * Apply writes that geometry into the page as FlexyMonth items that are not hit-test visible.
 * GetSvgProvider draws the same geometry as a gray preview, centred and scaled into whatever size
 * it is asked for.
 */
using System.Text;
using Fit.Base.Abstractions;
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Svg;
using Svg.Transforms;
using Rect = Fit.Base.Geometry.Rect;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars.CalendarMonthLayouts;

public abstract record ProductCalendarMonthLayout : ProductOption
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProductCalendarMonthLayout"/> class.
    /// </summary>
    /// <param name="Id">The identifier.</param>
    /// <param name="Rows">The rows.</param>
    /// <param name="Columns">The columns.</param>
    protected ProductCalendarMonthLayout(string Id, int Rows, int Columns) : base(Id)
    {
        this.Rows = Rows;
        this.Columns = Columns;
    }
    /// <summary>
    /// Gets the rows.
    /// </summary>
    public int Rows { get; init; }
    /// <summary>
    /// Gets the columns.
    /// </summary>
    /// <value>
    /// The columns.
    /// </value>
    public int Columns { get; init; }
    /// <summary>
    /// Gets the orientation.
    /// </summary>
    /// <value>
    /// The orientation.
    /// </value>
    public string Orientation { get; init; }

    public abstract void ConfigureFlexyMonth(FlexyMonth month);

    protected abstract (Rect area, List<Rect> months) GetLayout(FlexyPage flexyPage);

    /// <summary>
    /// Applies the layout to the specified flexy page.
    /// </summary>
    /// <param name="flexyPage">The flexy page.</param>
    public void Apply(FlexyPage flexyPage)
    {
        (Rect area, List<Rect> months) = this.GetLayout(flexyPage);

        // LayoutArea is overwritten, but months are appended without removing existing items, so
        // calling Apply twice on one page adds a second set of months.
        flexyPage.LayoutArea = area;

        foreach (Rect month in months)
        {
            FlexyMonth m = new()
            {
                X = month.X,
                Y = month.Y,
                Width = month.Width,
                Height = month.Height,
                IsHitTestVisible = false
            };

            this.ConfigureFlexyMonth(m);

            flexyPage.Items.Add(m);
        }
    }

    public override ISvgProvider GetSvgProvider(GetSvgProviderArgs Args)
    {
        // The page is captured here, but the layout is computed again each time the provider is
        // asked for a size, so it reflects the page's state at that moment.
        FlexyPage flexyPage = Args.CurrentFlexyPage;

        return new DynamicSvgProvider(maxSize =>
        {
            Size size = new Size(maxSize.Width, maxSize.Height);
            Size innerSize = size.Inner(new Size(flexyPage.Width, flexyPage.Height), false);
            (Rect layoutArea, List<Rect> months) = this.GetLayout(flexyPage);


            SvgGroup group = new SvgGroup();
            // The offsets centre innerSize within maxSize. For example, with maxSize 200×100 and
            // innerSize 100×100, tx = 100 − 50 = 50 and ty = 50 − 50 = 0.
            float tx = (float)(maxSize.Width / 2 - innerSize.Width / 2);
            float ty = (float)(maxSize.Height / 2 - innerSize.Height / 2);
            // Translate is listed before scale, so the offsets are in output units and are not
            // scaled. The scale maps page units to innerSize; for example, a page 1000 wide shown
            // 100 wide gives a factor of 0.1.
            group.Transforms = new SvgTransformCollection()
            {
                new SvgTranslate(tx, ty),
                new SvgScale((float)(innerSize.Width / flexyPage.Width), (float)(innerSize.Height / flexyPage.Height)),
            };

            // Only the group is returned, and every rectangle is its child.
            List<SvgElement> list=new List<SvgElement>();
            list.Add(group);

            // This rectangle uses the page size because it sits inside the scaled group, so it is
            // drawn in page units.
            group.Children.Add(new SvgRectangle
            {
                Fill = new SvgColourServer(System.Drawing.Color.FromName("DarkGray")),
                X = 0,
                Y = 0,
                Width = new SvgUnit(SvgUnitType.Pixel, (float)flexyPage.Width),
                Height = new SvgUnit(SvgUnitType.Pixel, (float)flexyPage.Height)
            });
            // Rectangles are added in order (page, then layout area, then months), so later ones
            // paint over earlier ones.
            group.Children.Add(new SvgRectangle
            {
                Fill = new SvgColourServer(System.Drawing.Color.FromName("Gray")),
                X = (float)layoutArea.X,
                Y = (float)layoutArea.Y,
                Width = new SvgUnit(SvgUnitType.Pixel, (float)layoutArea.Width),
                Height = new SvgUnit(SvgUnitType.Pixel, (float)layoutArea.Height)
            });
            foreach (Rect month in months)
            {
                group.Children.Add(new SvgRectangle
                {
                    Fill = new SvgColourServer(System.Drawing.Color.FromName("LightGray")),
                    X = new SvgUnit(SvgUnitType.Pixel, (float)month.X),
                    Y = new SvgUnit(SvgUnitType.Pixel, (float)month.Y),
                    Width = new SvgUnit(SvgUnitType.Pixel, (float)month.Width),
                    Height = new SvgUnit(SvgUnitType.Pixel, (float)month.Height),
                });
            }

            return list;
        });
    }

    /// <summary>
    /// Deconstructs the layout into its identifier, rows and columns.
    /// </summary>
    public void Deconstruct(out string Id, out int Rows, out int Columns)
    {
        Id = this.Id;
        Rows = this.Rows;
        Columns = this.Columns;
    }

    #region Equality members

    /// <summary>
    /// Orientation is printed here even though Deconstruct leaves it out.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Rows = ");
        builder.Append(this.Rows.ToString());
        builder.Append(", Columns = ");
        builder.Append(this.Columns.ToString());
        builder.Append(", Orientation = ");
        builder.Append(this.Orientation);
        return true;
    }

    #endregion
}
