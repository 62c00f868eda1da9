/*
 * An immutable product variant: its identification, name, options, current flag and quantity.
 */
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Application.OrderCreator;

public record ProductVariant( ProductIdentification ProductIdentification, string Name, ImmutableDictionary<string, string> Options, bool IsCurrent, int Quantity );
