/*
 * IXVONO output profile option that selects the media class by id.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
public record IxvonoMediaClass(string Id) : OutputProfileOption(Id);
