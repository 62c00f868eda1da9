// Fit.ZenmeNix.Domain/Catalog/Entities/ProductOptions/ProductPassportPhotoData.cs
using Fit.ZenmeNix.Domain.Catalog;
using Orleans;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

[GenerateSerializer]
public record class ProductPassportPhotoData : ProductOption
{
    #region Constructors

    /// <summary>
    /// Stores all four values exactly as given, with no null or range checks; Country and Document
    /// are plain strings.
    /// </summary>
    public ProductPassportPhotoData(string Id, string Country, string Document, int Width, int Height) : base(Id)
    {
        this.Country = Country;
        this.Document = Document;
        this.Width = Width;
        this.Height = Height;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Orleans field ids 1 through 4 fix the serialized layout of these properties; renumbering
    /// them breaks existing serialized data.
    /// </summary>
    [Id(1)]
    public string Country { get; init; }

    [Id(2)]
    public string Document { get; init; }

    [Id(3)]
    public int Width { get; init; }

    [Id(4)]
    public int Height { get; init; }

    #endregion

    #region Methods

    /// <summary>
    /// Outputs follow constructor order, so var (id, country, document, w, h) = data mirrors
    /// construction.
    /// </summary>
    public void Deconstruct(out string Id, out string Country, out string Document, out int Width, out int Height)
    {
        Id = this.Id;
        Country = this.Country;
        Document = this.Document;
        Width = this.Width;
        Height = this.Height;
    }

    #endregion
}
