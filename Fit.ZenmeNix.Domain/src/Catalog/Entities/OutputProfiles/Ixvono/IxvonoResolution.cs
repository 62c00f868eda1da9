/*
 * IXVONO resolution option, pairing its id with the DPI that print images use.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
public record IxvonoResolution(string Id, int Dpi) : OutputProfileOption(Id);
