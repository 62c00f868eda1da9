/*
 * IXVONO output profile option that selects the duplex flip mode by id.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
public record IxvonoDuplexFlipMode(string Id) : OutputProfileOption(Id);
