/*
 * Holds the printers the monitor last saw online, starting as an empty immutable list.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Application.PrinterMonitor;

public record State {
    public ImmutableList<OutputProfilePrinter> OnlinePrinters { get; init; } = ImmutableList.Create<OutputProfilePrinter>();
}
