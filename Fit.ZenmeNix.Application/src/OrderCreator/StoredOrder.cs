using System.Collections.Generic;

namespace Fit.ZenmeNix.Application.OrderCreator;

/// <summary>
/// This is the link-friendly order form. Cross-references use integer IDs instead of the string IDs
/// of the runtime records, which keeps the serialized string short.
/// </summary>
public class StoredMediaFile
{
    public string FileName { get; init; } = null!;

    public string Id { get; init; } = null!;
}

public class StoredOrderComposition
{
    public int Id { get; init; }

    /// <summary>
    /// The number of pieces of the product.
    /// </summary>
    public int Quantity { get; init; } = 1;

    /// <summary>
    /// The product ID.
    /// </summary>
    public string ProductId { get; init; } = null!;

    /// <summary>
    /// The options for the product.
    /// </summary>
    public Dictionary<string, string> ProductOptions { get; init; } = new();
}

public class StoredOrderImage
{
    public int Id { get; init; }

    /// <summary>
    /// Refers to StoredOrderComposition.Id within the same StoredOrder.
    /// </summary>
    public int OrderCompositionId { get; init; }
}

public class StoredOrderPage
{
    /// <summary>
    /// The Flexy page is kept as a string, not as an object.
    /// </summary>
    public string FlexyPage { get; init; } = null!;

    /// <summary>
    /// The ID of the My Data image stored in <see cref="StoredMediaFile.Id"/>.
    /// </summary>
    public string? MediaFileId { get; set; }

    public int Id { get; init; }

    /// <summary>
    /// Refers to StoredOrderComposition.Id within the same StoredOrder.
    /// </summary>
    public int OrderCompositionId { get; init; }

    /// <summary>
    /// The position of the page in the entire <see cref="StoredOrder"/>.
    /// </summary>
    public int Position { get; init; }

    /// <summary>
    /// The product ID.
    /// </summary>
    public string? ProductId { get; init; }

    /// <summary>
    /// The options for the product.
    /// </summary>
    public Dictionary<string, string> ProductOptions { get; init; } = new();

    /// <summary>
    /// The number of pieces of the product.
    /// </summary>
    public int Quantity { get; init; } = 1;
}

/// <summary>
/// This version of the order is serialized into an object graph string and passed in an url.
/// </summary>
public class StoredOrder
{
    public List<StoredOrderComposition> Compositions { get; init; } = new();

    public List<StoredOrderImage> Images { get; init; } = new();

    public List<StoredMediaFile> MediaFiles { get; init; } = new();

    public List<StoredOrderPage> Pages { get; init; } = new();
}
