using System.Collections.Immutable;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Application.OrderCreator;

/// <summary>
/// Represents an image inserted into an order.
/// </summary>
public record OrderImage
{
    /// <summary>
    /// Every new image gets a generated ID unless an initializer overrides it.
    /// </summary>
    public OrderImage()
    {
        Id = IdGenerator.GenerateId();
    }

    public MediaFile? MediaFile { get; init; }

    public string? OrderCompositionId { get; init; }

    public string? Id { get; init; }

    public int SortingPosition { get; init; }

    /// <summary>
    /// Determines whether the inserted photo has been confirmed by the user. Photos which were taken directly by an
    /// app flow and inserted automcatically without the app user adding them manually must not be confirmed.
    /// </summary>
    public bool Confirmed { get; init; }
}

/// <summary>
/// Represents a portion of an order that all have the same product and the same product options. Serialized into an
/// object graph string for the url.
/// </summary>
public record OrderComposition
{
    /// <summary>
    /// Quantity and the multiplier start at 1, so an order composition built without them counts as
    /// one piece.
    /// </summary>
    public OrderComposition()
    {
        Quantity = 1;
        SuggestedQuantityMultiply = 1;
        ProductOptions = ImmutableDictionary<string, string>.Empty;
    }

    public string? Id { get; init; }

    /// <summary>
    /// The number of pieces of the product with the selected options.
    /// </summary>
    public int Quantity { get; init; }

    /// <summary>
    /// The multiplied suggested quantity from the product options.
    /// </summary>
    /// <remarks>This could be a value coming from the print definition also (as a future improvement).</remarks>
    public int SuggestedQuantityMultiply { get; init; }

    public Product? Product { get; init; }

    public ImmutableDictionary<string, string> ProductOptions { get; init; }

    public ImmutableArray<OrderPage> OrderPages { get; init; } = ImmutableArray<OrderPage>.Empty;
}

/// <summary>
/// Represents a "product page" in an existing order.
/// </summary>
public record OrderPage
{
    /// <summary>
    /// An order page without explicit values counts as a single piece with no options.
    /// </summary>
    public OrderPage()
    {
        ProductOptions = ImmutableDictionary<string, string>.Empty;
        Quantity = 1;
    }

    public OrderPage(string id) : this()
    {
        Id = id;
    }

    /// <summary>
    /// Settable, unlike the other members, so a media file can be attached after the page is
    /// created.
    /// </summary>
    public MediaFile? MediaFile { get; set; }

    public string? Id { get; init; }

    public string? OrderCompositionId { get; init; }

    /// <summary>
    /// The position of the page in the entire order, starting from <c>1</c>.
    /// </summary>
    public int Position { get; init; }

    public Product? Product { get; init; }

    public ImmutableDictionary<string, string> ProductOptions { get; init; }

    /// <summary>
    /// The number of pieces of the product.
    /// </summary>
    public int Quantity { get; init; }

    public FlexyPage? FlexyPage { get; init; }

    public string? GroupId { get; init; }
}
