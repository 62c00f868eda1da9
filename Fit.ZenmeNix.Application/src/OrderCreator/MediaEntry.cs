/*
 * Immutable entry in a media tree, linked to its parent through ParentId and ordered by Position;
 * DisplayName falls back to Name unless a subclass overrides it.
 */
using System.Collections.Immutable;
using Fit.Base;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public abstract record MediaEntry(string? ParentId, string Id, string Name)
    {
        public string? ParentId { get; init; } = ParentId;

        public string Id { get; init; } = Id;

        public string Name { get; init; } = Name;

        public int Position { get; init; }

        public virtual string DisplayName => Name;
    }
}
