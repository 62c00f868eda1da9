/*
 * IXVONO output profile option that selects the printer model by id.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
public record IxvonoModel(string Id) : OutputProfileOption(Id);
