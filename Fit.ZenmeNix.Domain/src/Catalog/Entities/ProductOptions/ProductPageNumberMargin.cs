/*
 * Holds a double margin next to the inherited Id, stored with no range check, so negative or NaN
 * values are kept; Deconstruct returns (Id, Margin).
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

public record class ProductPageNumberMargin : ProductOption
{
    public ProductPageNumberMargin(string Id,
                                   double Margin)
        : base(Id) => this._margin = Margin;

    public double Margin { get => this._margin; init => this._margin = value; }

    public void Deconstruct(out string Id, out double Margin)
    {
        Id = this.Id;
        Margin = this.Margin;
    }

    private readonly double _margin;
}
