/*
 * Describes the allowed page counts of a photo book as an immutable ProductOption with Min, Max
 * and Step. GetTitle turns the range into display text. Equality, hashing, printing, copying and
 * deconstruction cover all three numbers after the base record's members. Nothing in the record
 * checks that Min is at most Max or that Step is positive.
 */
using System.Text;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;

public record ProductPhotoBookPageRange : ProductOption, IEquatable<ProductPhotoBookPageRange>
{
    /// <summary>
    /// Arguments go straight to the fields in the order Min, Max, Step; swapping two of them
    /// changes both equality and the title.
    /// </summary>
    public ProductPhotoBookPageRange(string Id, int Min, int Max, int Step) : base(Id)
    {
        this._min = Min;
        this._max = Max;
        this._step = Step;
    }

    protected override Type EqualityContract => typeof(ProductPhotoBookPageRange);

    private readonly int _min;

    public int Min
    {
        get => this._min;
        init => this._min = value;
    }

    private readonly int _max;

    public int Max
    {
        get => this._max;
        init => this._max = value;
    }

    private readonly int _step;

    public int Step
    {
        get => this._step;
        init => this._step = value;
    }

    /// <summary>
    /// A fixed count shows as one number: Min = Max = 24 gives "24", and Step is dropped even if it
    /// is non-zero. Otherwise all three values are joined with " / ", so Min 20, Max 100, Step 2
    /// gives "20 / 100 / 2".
    /// </summary>
    public override string GetTitle()
    {
        if (this.Min == this.Max)
        {
            return this.Min.ToString();
        }

        return $"{this.Min} / {this.Max} / {this.Step}";
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("ProductPhotoBookPageRange");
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

        builder.Append("Min = ");
        builder.Append(this.Min.ToString());
        builder.Append(", Max = ");
        builder.Append(this.Max.ToString());
        builder.Append(", Step = ");
        builder.Append(this.Step.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        // Min, Max and Step are folded into the hash one after another, so order matters: (20,
        // 100, 2) and (100, 20, 2) normally hash differently.
        return ((base.GetHashCode() * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this._min)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this._max)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this._step);
    }

    public virtual bool Equals(ProductPhotoBookPageRange? other)
    {
        // Two ranges are equal only when they are the exact same type and the base members and all
        // three numbers match.
        return this == (object?)other || base.Equals(other) && EqualityComparer<int>.Default.Equals(this._min, other!._min) && EqualityComparer<int>.Default.Equals(this._max, other._max) && EqualityComparer<int>.Default.Equals(this._step, other._step);
    }

    protected ProductPhotoBookPageRange(ProductPhotoBookPageRange original) : base(original)
    {
        this._min = original._min;
        this._max = original._max;
        this._step = original._step;
    }

    /// <summary>
    /// Order matches the constructor: var (id, min, max, step) = range.
    /// </summary>
    public void Deconstruct(out string Id, out int Min, out int Max, out int Step)
    {
        Id = this.Id;
        Min = this.Min;
        Max = this.Max;
        Step = this.Step;
    }
}
