/*
 * Describes an image background option whose image files are keyed by integer. It renders as a
 * FlexyImage that fills its box uniformly, exposes the same files as one product asset, and serves
 * SVG previews from those files. The option's Id is used as the image source id, the known type id
 * and the asset id.
 */
using System.Collections.Immutable;
using System.IO;
using System.Text;
using Fit.Base.Abstractions;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;

public record ProductImageBackground : ProductBackground
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProductImageBackground"/> class.
    /// </summary>
    /// <param name="Id">The identifier.</param>
    /// <param name="Files">The files.</param>
    public ProductImageBackground(string Id, Dictionary<int, FileInfo> Files) : base(Id)
    {
        this.Files = Files;
    }
    /// <summary>
    /// Gets the files.
    /// </summary>
    /// <value>
    /// The files.
    /// </value>
    public Dictionary<int, FileInfo> Files { get; init; }

    private string GetSourceId()
    {
        return this.Id;
    }

    public override FlexyPageItem GetPageItem()
    {
        FlexyImage item = new()
        {
            Source = FlexyImageSource.Background,
            SourceId = GetSourceId(),
            Stretch = FlexyImageStretch.UniformToFill,
            KnownTypeId = GetSourceId()
        };

        return item;
    }

    public override IEnumerable<ProductAsset> GetAssets()
    {
        // Each enumeration takes a fresh immutable snapshot of Files, so later changes to the
        // dictionary don't reach an asset already produced.
        yield return new ProductAsset(GetSourceId(), Files.ToImmutableDictionary());
    }

    public override ISvgProvider GetSvgProvider(GetSvgProviderArgs Args)
    {
        return new FileInfoSvgProvider(Files);
    }

    /// <summary>
    /// Deconstructs the background into its identifier and files.
    /// </summary>
    public void Deconstruct(out string Id, out Dictionary<int, FileInfo> Files)
    {
        Id = this.Id;
        Files = this.Files;
    }


    #region Equality members

    /// <summary>
    /// Files is added after the base members, with a separator only when the base wrote something.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Files = ");
        builder.Append(Files);
        return true;
    }

    #endregion
}
