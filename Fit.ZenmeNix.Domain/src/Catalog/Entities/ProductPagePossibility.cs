/*
 * Immutable record of one page combination: product options, output profile, page type and
 * optional orientation.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public record ProductPagePossibility(
    PossibleOptions ProductOptions,
    OutputProfile OutputProfile,
    string PhysicalPageType,
    SelectedOptions OutputProfileOptions,
    bool? IsLandscapeOrientation
);
