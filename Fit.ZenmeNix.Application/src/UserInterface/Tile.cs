/*
 * An item that can be chosen in the interface, with a translated title and an argument. It can
 * carry an optional description, an icon provider, a default flag and nested child tiles.
 */
using Fit.Base.Abstractions;
using System.Collections.Immutable;
using Fit.Base.Services;

namespace Fit.ZenmeNix.Application.UserInterface;

public record Tile(TranslationRequest Title, object Argument)
{
    public bool IsDefault { get; init; }
    public TranslationRequest Description { get; init; }
    public ISvgProvider SvgProvider { get; init; }
    /// <summary>
    /// Starts as an empty immutable list, so a tile without children can be enumerated without a
    /// null check.
    /// </summary>
    public ImmutableList<Tile> Children { get; init; } = ImmutableList<Tile>.Empty;
}
