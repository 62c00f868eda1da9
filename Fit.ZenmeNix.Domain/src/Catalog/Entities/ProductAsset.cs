/*
 * An immutable record that pairs an asset id with its files keyed by integer.
 */
using System.Collections.Immutable;
using System.IO;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public record ProductAsset(
    string Id,
    ImmutableDictionary<int, FileInfo> Files
);
