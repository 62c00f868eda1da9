/*
 * Carries a font string next to the inherited Id. The value is stored as given, with no checks,
 * and Deconstruct returns (Id, Font).
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

public record class ProductPageNumberFont : ProductOption
{
    public ProductPageNumberFont(string Id,
                                 string Font)
        : base(Id) => this._font = Font;

    public string Font { get => this._font; init => this._font = value; }

    public void Deconstruct(out string Id, out string Font)
    {
        Id = this.Id;
        Font = this.Font;
    }

    private readonly string _font;
}
