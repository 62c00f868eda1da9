/*
 * A physical page layout item that refers to an image file.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;

public class PhysicalPageImageLayoutItem : PhysicalPageLayoutItem
{
    public FileInfo File { get; init; } = null!;
}
