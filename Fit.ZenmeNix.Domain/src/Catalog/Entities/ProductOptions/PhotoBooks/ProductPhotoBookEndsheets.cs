/*
 * Records whether a photo book has endsheets, as an immutable ProductOption with one bool Value.
 * It has the same shape as the dust jacket option. Its own EqualityContract keeps the two apart,
 * so a matching Id and Value in both types still compare unequal.
 */
using System.Text;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;

public record ProductPhotoBookEndsheets : ProductOption, IEquatable<ProductPhotoBookEndsheets>
{
    public ProductPhotoBookEndsheets(string Id, bool Value) : base(Id)
    {
        this._value = Value;
    }

    /// <summary>
    /// Equality with any other record type, including derived ones, fails because this contract
    /// differs.
    /// </summary>
    protected override Type EqualityContract => typeof(ProductPhotoBookEndsheets);

    private readonly bool _value;

    public bool Value
    {
        get => this._value;
        init => this._value = value;
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ProductPhotoBookEndsheets");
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

        builder.Append("Value = ");
        // bool.ToString always prints "True" or "False", whatever the culture.
        builder.Append(this.Value.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        // Hash mixes the base hash with Value in the same way as equality, so equal options
        // collide on purpose.
        return base.GetHashCode() * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this._value);
    }

    public virtual bool Equals(ProductPhotoBookEndsheets? other)
    {
        return this == (object?)other || base.Equals(other) && EqualityComparer<bool>.Default.Equals(this._value, other!._value);
    }

    /// <summary>
    /// Copies Value for with-expressions; Id is copied by the base.
    /// </summary>
    protected ProductPhotoBookEndsheets(ProductPhotoBookEndsheets original) : base(original)
    {
        this._value = original._value;
    }

    /// <summary>
    /// Gives id then value, the constructor order.
    /// </summary>
    public void Deconstruct(out string Id, out bool Value)
    {
        Id = this.Id;
        Value = this.Value;
    }
}
