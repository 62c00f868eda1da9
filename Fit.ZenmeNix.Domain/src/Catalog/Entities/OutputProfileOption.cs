/*
 * Output profile identified by Id, marked default or not, with default product options that cannot
 * be set to null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public record OutputProfileOption(string Id)
{
    public bool IsDefault { get; init; }

    [DisallowNull]
    public PossibleOptions DefaultProductOptions { get; set; } = new();
}
