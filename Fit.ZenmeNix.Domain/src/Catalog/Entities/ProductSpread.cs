/*
 * Init-only pair of an optional title and a list of page strings, empty by default.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class ProductSpread
{
    public IReadOnlyList<string> Pages { get; init; } = Array.Empty<string>();

    public string? Title { get; init; }
}
