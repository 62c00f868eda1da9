/*
 * Groups backgrounds for a product option and decides whether a single background may be picked
 * from it. BackgroundMode and Backgrounds have public setters, unlike the photo book options, so a
 * group can change after it is built. GetSvgProvider takes its artwork from the first background
 * in the list. Equality and hashing include the mode and the list reference.
 */
using System.Text;
using Fit.Base.Abstractions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

public record ProductBackgroundGroup : ProductOption, IEquatable<ProductBackgroundGroup>
{
    public ProductBackgroundGroup(string Id) : base(Id)
    {
    }

    protected override Type EqualityContract => typeof(ProductBackgroundGroup);

    /// <summary>
    /// Only UseAllBackgrounds blocks selection; every other ProductThemeBackgroundMode value allows
    /// it.
    /// </summary>
    public virtual bool CanSelectBackground()
    {
        if (this.BackgroundMode == ProductThemeBackgroundMode.UseAllBackgrounds)
        {
            return false;
        }

        return true;
    }

    private ProductThemeBackgroundMode _backgroundMode;

    public ProductThemeBackgroundMode BackgroundMode
    {
        get => this._backgroundMode;
        set => this._backgroundMode = value;
    }

    /// <summary>
    /// Starts as an empty list, so GetSvgProvider returns null until backgrounds are added.
    /// Assigning null through the setter makes FirstOrDefault throw ArgumentNullException.
    /// </summary>
    private List<ProductBackground> _backgrounds = new List<ProductBackground>();

    public List<ProductBackground> Backgrounds
    {
        get => this._backgrounds;
        set => this._backgrounds = value;
    }

    public override ISvgProvider? GetSvgProvider(GetSvgProviderArgs Args)
    {
        // Returns the first background's provider for Args, or null when the list is empty; later
        // backgrounds are never consulted.
        return this.Backgrounds.FirstOrDefault()?.GetSvgProvider(Args);
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ProductBackgroundGroup");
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

        builder.Append("BackgroundMode = ");
        builder.Append(this.BackgroundMode.ToString());
        builder.Append(", Backgrounds = ");
        // List does not override ToString, so this prints the list's type name rather than its
        // items.
        builder.Append((object)this.Backgrounds);
        return true;
    }

    public override int GetHashCode()
    {
        // The list is hashed by reference and both parts are settable. Changing BackgroundMode or
        // assigning a new list therefore changes the hash of a group already stored in a hash set
        // or dictionary.
        return (base.GetHashCode() * -1521134295 + EqualityComparer<ProductThemeBackgroundMode>.Default.GetHashCode(this._backgroundMode)) * -1521134295 + EqualityComparer<List<ProductBackground>>.Default.GetHashCode(this._backgrounds);
    }

    public virtual bool Equals(ProductBackgroundGroup? other)
    {
        // Lists compare by reference, so two groups holding different list instances with the same
        // backgrounds are unequal.
        return (object)this == other || base.Equals(other) && EqualityComparer<ProductThemeBackgroundMode>.Default.Equals(this._backgroundMode, other!._backgroundMode) && EqualityComparer<List<ProductBackground>>.Default.Equals(this._backgrounds, other._backgrounds);
    }

    protected ProductBackgroundGroup(ProductBackgroundGroup original) : base(original)
    {
        this._backgroundMode = original._backgroundMode;
        // Only the list reference is copied, so a with-copy shares the list, and adding to one
        // group's Backgrounds shows up in the other.
        this._backgrounds = original._backgrounds;
    }

    /// <summary>
    /// Yields only Id; the mode and backgrounds are not deconstructed.
    /// </summary>
    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }
}
