/*
 * Abstract base type that declares no members or behaviour.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public abstract class OutputProfileDocumentPrinter
{
}
