/*
 * IXVONO output profile option that selects the media size by id.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
public record IxvonoMediaSize(string Id) : OutputProfileOption(Id);
