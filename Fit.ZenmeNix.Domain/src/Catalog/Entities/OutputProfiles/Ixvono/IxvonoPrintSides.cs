/*
 * IXVONO output profile option that chooses single- or double-sided printing by id.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
public record IxvonoPrintSides(string Id) : OutputProfileOption(Id);
