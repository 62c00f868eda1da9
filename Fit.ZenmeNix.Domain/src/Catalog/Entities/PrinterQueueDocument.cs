namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// Empty type. It carries no members.
/// </summary>
public class PrinterQueueDocument
{
}
