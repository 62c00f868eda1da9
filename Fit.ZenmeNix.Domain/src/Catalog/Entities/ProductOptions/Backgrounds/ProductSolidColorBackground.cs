using System.Drawing;
using System.Text;
using Fit.Base.Abstractions;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;

/// <summary>
/// Represents a <see cref="ProductBackground"/> with a solid color background.
/// </summary>
public record ProductSolidColorBackground : ProductBackground
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProductSolidColorBackground"/> class.
    /// </summary>
    /// <param name="Id">The identifier.</param>
    /// <param name="color">The color.</param>
    public ProductSolidColorBackground(string Id, Color color) : base(Id)
    {
        this.color = color;
    }

    /// <summary>
    /// Gets the color.
    /// </summary>
    /// <value>
    /// The color.
    /// </value>
    public Color color { get; init; }

    /// <summary>
    /// The rectangle carries no position or size; placement is left to the caller.
    /// </summary>
    public override FlexyPageItem GetPageItem()
    {
        FlexyRectangle item = new()
        {
            Color = this.color,
            KnownTypeId = this.Id,
        };
        return item;
    }

    /// <summary>
    /// Percentage sizes make the rectangle fill whatever viewport it is drawn into, so no page size
    /// is needed.
    /// </summary>
    public override ISvgProvider GetSvgProvider(GetSvgProviderArgs Args)
    {
        Svg.SvgRectangle svgRect = new()
        {
            Fill = new Svg.SvgColourServer(this.color),
            X = 0,
            Y = 0,
            Width = new Svg.SvgUnit(Svg.SvgUnitType.Percentage, 100),
            Height = new Svg.SvgUnit(Svg.SvgUnitType.Percentage, 100),
        };

        return new RelaySvgElementSvgProvider(svgRect);
    }

    /// <summary>
    /// Deconstructs the background into its identifier and color.
    /// </summary>
    public void Deconstruct(out string Id, out Color color)
    {
        Id = this.Id;
        color = this.color;
    }


    #region Equality members

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("color = ");
        // Appends Color's own ToString output.
        builder.Append(this.color);
        return true;
    }

    #endregion
}
