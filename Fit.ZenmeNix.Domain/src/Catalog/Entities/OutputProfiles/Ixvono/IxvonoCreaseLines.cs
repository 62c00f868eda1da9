/*
 * IXVONO output profile option for crease lines, carrying a value string.
 */
using Fit.ZenmeNix.Domain;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono
{
    public record IxvonoCreaseLines(string Id, string Value) : OutputProfileOption(Id);
}
