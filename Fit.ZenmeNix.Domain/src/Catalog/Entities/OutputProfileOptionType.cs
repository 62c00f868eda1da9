/*
 * Holds a mutable list of output profile options that starts empty.
 */
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public record OutputProfileOptionType
{
    public List<OutputProfileOption> Values { get; set; } = new();
}
