/*
 * IXVONO output profile option that selects the overcoat finish by id.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
public record IxvonoOvercoatFinish(string Id) : OutputProfileOption(Id);
