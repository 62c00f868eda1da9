/*
 * Describes a photo book binding option as an immutable record built on ProductOption, adding two
 * flags that can only be set through object initializers because the constructor takes just the
 * Id. Equality, hashing, text output and copying each run the base record's logic first and then
 * handle the two flags. Derived binding types build on that same chain.
 */
using System.Text;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;

public record ProductPhotoBookBindingType : ProductOption, IEquatable<ProductPhotoBookBindingType>
{
    public ProductPhotoBookBindingType(string Id) : base(Id)
    {
    }

    /// <summary>
    /// Makes the runtime type part of equality, so this record never equals a derived binding
    /// record that has the same Id and flags.
    /// </summary>
    protected override Type EqualityContract => typeof(ProductPhotoBookBindingType);

    private readonly bool _coverPageDouble;

    public bool CoverPageDouble
    {
        get => this._coverPageDouble;
        init => this._coverPageDouble = value;
    }

    private readonly bool _internalPageDouble;

    public bool InternalPageDouble
    {
        get => this._internalPageDouble;
        init => this._internalPageDouble = value;
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ProductPhotoBookBindingType");
        stringBuilder.Append(" { ");
        // The space before the closing brace is added only when PrintMembers wrote something. Here
        // it always does, giving text such as "ProductPhotoBookBindingType { ..., CoverPageDouble
        // = True, InternalPageDouble = False }".
        if (this.PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The comma is written only when the base record printed members of its own, so the output
        // never starts with a stray separator.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("CoverPageDouble = ");
        builder.Append(this.CoverPageDouble.ToString());
        builder.Append(", InternalPageDouble = ");
        builder.Append(this.InternalPageDouble.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        // Folds the base hash and then each flag in turn, multiplying by -1521134295 and adding,
        // so records that compare equal also get the same hash.
        return (base.GetHashCode() * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this._coverPageDouble)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this._internalPageDouble);
    }

    public virtual bool Equals(ProductPhotoBookBindingType? other)
    {
        // Reference identity returns true at once. Otherwise other is only read after base.Equals
        // has accepted it, and both flags must then match.
        return this == (object?)other || base.Equals(other) && EqualityComparer<bool>.Default.Equals(this._coverPageDouble, other!._coverPageDouble) && EqualityComparer<bool>.Default.Equals(this._internalPageDouble, other._internalPageDouble);
    }

    /// <summary>
    /// Used by with-expressions. It copies both flags, so a copy keeps them unless the initializer
    /// overrides them.
    /// </summary>
    protected ProductPhotoBookBindingType(ProductPhotoBookBindingType original) : base(original)
    {
        this._coverPageDouble = original._coverPageDouble;
        this._internalPageDouble = original._internalPageDouble;
    }

    /// <summary>
    /// Yields only Id, matching the constructor; the flags are not part of positional
    /// deconstruction.
    /// </summary>
    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }
}
