/*
 * Holds the order creator's whole state as one immutable record. Its properties are init-only and
 * its collections are immutable types that start empty rather than null, so a change means
 * building a modified copy with a with expression.
 */
using System.Collections.Immutable;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.OrderCreator;

public record State
{
    /// <summary>
    /// Properties without an initializer, such as this one, start as null, zero or false until a
    /// copy sets them.
    /// </summary>
    public CatalogData Catalog { get; init; }
    public string CurrentGroupId { get; init; }
    public ImmutableList<MediaEntry> CurrentMediaEntries { get; init; } = ImmutableList<MediaEntry>.Empty;
    public bool CurrentMediaEntrySortByAscending { get; init; } = true;
    public MediaEntrySortPropertyValue CurrentMediaEntrySortProperty { get; init; }
    public string CurrentOrderCompositionId { get; init; }
    public string CurrentOrderPageId { get; init; }
    public int CurrentOrderPageNumber { get; init; }
    /// <summary>
    /// The initializer runs on each fresh construction, so a new State gets a new order id, while a
    /// copy made with a with expression keeps the existing one.
    /// </summary>
    public string CurrentOrderId { get; init; } = IdGenerator.GenerateId();
    public string CurrentOrderName { get; init; } = string.Empty;
    public Product CurrentProduct { get; init; }
    /// <summary>
    /// Option values are kept per product, keyed by the Product instance's equality.
    /// </summary>
    public ImmutableDictionary<Product, ImmutableDictionary<string, string>> CurrentProductOptions { get; init; } = ImmutableDictionary<Product, ImmutableDictionary<string, string>>.Empty;
    /// <summary>
    /// The file selection grid starts with six columns.
    /// </summary>
    public int FileSelectionColumns { get; init; } = 6;
    public ImmutableDictionary<string, ImmutableDictionary<int, FileInfo>> FilterPreviews { get; init; } = ImmutableDictionary<string, ImmutableDictionary<int, FileInfo>>.Empty;
    public ImmutableHashSet<string> OpenedOrderPages { get; init; } = ImmutableHashSet<string>.Empty;
    public ImmutableDictionary<string, OrderComposition> OrderCompositions { get; init; } = ImmutableDictionary<string, OrderComposition>.Empty;
    public ImmutableDictionary<string, OrderImage> OrderImages { get; init; } = ImmutableDictionary<string, OrderImage>.Empty;
    public ImmutableDictionary<string, OrderPage> OrderPages { get; init; } = ImmutableDictionary<string, OrderPage>.Empty;
    public OutputProfileAvailability OutputProfileAvailability { get; init; }
    public ImmutableDictionary<string, ProductOptionType> ProductOptionTypes { get; init; } = ImmutableDictionary<string, ProductOptionType>.Empty;
    public string SelectedFlexyPageItemId { get; init; }
    public ImmutableList<ApplicableObject> WorkingAreaItems { get; init; } = ImmutableList<ApplicableObject>.Empty;
    public bool ShowAllSinglePhotoProductVariants { get; init; } = true;
    public ImmutableList<string> ToggledOrderPageIds { get; init; } = ImmutableList<string>.Empty;
    public ImmutableList<string> UserMessages { get; init; } = ImmutableList<string>.Empty;
    public bool WaitUntilApply { get; init; }
    /// <summary>
    /// Starts true, so a freshly created state counts as changed before anything is edited.
    /// </summary>
    public bool OrderIsChanged { get; init; } = true;
}
