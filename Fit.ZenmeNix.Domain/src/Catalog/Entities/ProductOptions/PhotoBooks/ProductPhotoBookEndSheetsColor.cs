/*
 * Holds a photo book endsheet color choice as an immutable record derived from ProductOption,
 * storing the color as a plain string next to the inherited Id. Equality, hashing, printing,
 * copying and deconstruction all handle Color after the base record's members.
 */
using System.Text;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;

public record ProductPhotoBookEndSheetsColor : ProductOption, IEquatable<ProductPhotoBookEndSheetsColor>
{
    /// <summary>
    /// Color is stored as given; neither the constructor nor the init accessor checks it for null
    /// or format.
    /// </summary>
    public ProductPhotoBookEndSheetsColor(string Id, string Color) : base(Id)
    {
        this._color = Color;
    }

    protected override Type EqualityContract => typeof(ProductPhotoBookEndSheetsColor);

    private readonly string _color;

    public string Color
    {
        get => this._color;
        init => this._color = value;
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ProductPhotoBookEndSheetsColor");
        stringBuilder.Append(" { ");
        if (this.PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Color = ");
        // Appending it as an object writes nothing when Color is null, so the text then ends with
        // "Color = ".
        builder.Append((object)this.Color);
        return true;
    }

    public override int GetHashCode()
    {
        // Default string hashing gives 0 for a null Color, so a null color still hashes without
        // throwing.
        return base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._color);
    }

    public virtual bool Equals(ProductPhotoBookEndSheetsColor? other)
    {
        // Colors compare by ordinal, case-sensitive equality, so "Red" and "red" are different
        // options.
        return this == (object?)other || base.Equals(other) && EqualityComparer<string>.Default.Equals(this._color, other!._color);
    }

    protected ProductPhotoBookEndSheetsColor(ProductPhotoBookEndSheetsColor original) : base(original)
    {
        this._color = original._color;
    }

    /// <summary>
    /// Order matches the constructor: var (id, color) = option.
    /// </summary>
    public void Deconstruct(out string Id, out string Color)
    {
        Id = this.Id;
        Color = this.Color;
    }
}
