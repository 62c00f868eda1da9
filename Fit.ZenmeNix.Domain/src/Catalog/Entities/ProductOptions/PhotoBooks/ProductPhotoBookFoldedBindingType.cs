/*
 * Marks the folded variant of a photo book binding. It adds no fields, so printing, hashing and
 * equality all defer to ProductPhotoBookBindingType. Only the type name in ToString and the
 * EqualityContract differ, and the contract is what keeps a folded binding from equaling a plain
 * binding with the same Id and flags.
 */
using System.Text;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;

public record ProductPhotoBookFoldedBindingType : ProductPhotoBookBindingType, IEquatable<ProductPhotoBookFoldedBindingType>
{
    public ProductPhotoBookFoldedBindingType(string Id) : base(Id)
    {
    }

    protected override Type EqualityContract => typeof(ProductPhotoBookFoldedBindingType);

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ProductPhotoBookFoldedBindingType");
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
        return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public virtual bool Equals(ProductPhotoBookFoldedBindingType? other)
    {
        // Equal only to another folded binding, because base.Equals checks the contract above; the
        // two flags are compared there too.
        return this == (object?)other || base.Equals(other);
    }

    /// <summary>
    /// The base copy constructor copies CoverPageDouble and InternalPageDouble, so nothing is left
    /// to do here.
    /// </summary>
    protected ProductPhotoBookFoldedBindingType(ProductPhotoBookFoldedBindingType original) : base((ProductPhotoBookBindingType)original)
    {
    }

    /// <summary>
    /// Hides the base Deconstruct, which has the same shape, and still yields only Id.
    /// </summary>
    public new void Deconstruct(out string Id)
    {
        Id = this.Id;
    }
}
