/*
 * Pairs the inherited Id with a color string, set through the constructor or an init accessor and
 * stored without checks; Deconstruct returns (Id, Color).
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

public record class ProductPageNumberForegroundColor : ProductOption
{
    public ProductPageNumberForegroundColor(string Id,
                                            string Color)
        : base(Id) => this._color = Color;

    public string Color { get => this._color; init => this._color = value; }

    public void Deconstruct(out string Id, out string Color)
    {
        Id = this.Id;
        Color = this.Color;
    }

    private readonly string _color;
}
