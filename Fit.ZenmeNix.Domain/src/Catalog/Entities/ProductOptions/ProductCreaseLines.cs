/*
 * Holds one double value next to the inherited Id. The value is stored as given, with no checks,
 * and Deconstruct returns (Id, Value).
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

public record class ProductCreaseLines : ProductOption
{
    public ProductCreaseLines(string Id,
                              double Value)
        : base(Id) => this._value = Value;

    public double Value { get => this._value; init => this._value = value; }

    public void Deconstruct(out string Id, out double Value)
    {
        Id = this.Id;
        Value = this.Value;
    }

    private readonly double _value;
}
