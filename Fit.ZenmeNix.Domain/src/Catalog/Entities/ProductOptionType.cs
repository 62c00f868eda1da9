/*
 * Holds the options of one product option type, plus acceptance and control settings; TryGetValue
 * uses a lazily built, thread-safe lookup keyed by option id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public record ProductOptionType
{
    private readonly IReadOnlyList<ProductOption> _value = System.Array.Empty<ProductOption>();
    public IReadOnlyList<ProductOption> Values
    {
        get => _value;
        init
        {
            _value = value;
            // Rebuilding the lazy here gives a record copy that uses `with` and a new Values its
            // own lookup, so it does not share the original's.
            cache = new(() => new ReadOnlyDictionary<string, ProductOption>(Values.ToDictionary(x => x.Id)), true);
        }
    }
    public bool AllAlwaysAccepted { get; init; }
    public ProductOptionTypeControl Control { get; set; }

    private readonly System.Lazy<IReadOnlyDictionary<string, ProductOption>> cache;

    public ProductOptionType()
    {
        cache = new(() => new ReadOnlyDictionary<string, ProductOption>(Values.ToDictionary(x => x.Id)), true);
    }

    public bool TryGetValue(string id, out ProductOption value)
    {
        // The dictionary is built on first call, so duplicate ids throw here, and later changes to
        // the list are not seen.
        return cache.Value.TryGetValue(id, out value);
    }
}
