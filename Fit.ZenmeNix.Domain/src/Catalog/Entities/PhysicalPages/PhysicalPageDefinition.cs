/*
 * Pairs a physical page type name with the layout used to build it.
 */
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;

public class PhysicalPageDefinition(string physicalPageType)
{
    public PhysicalPageLayout Layout { get; init; } = null!;

    public string PhysicalPageType { get; } = physicalPageType;
}
