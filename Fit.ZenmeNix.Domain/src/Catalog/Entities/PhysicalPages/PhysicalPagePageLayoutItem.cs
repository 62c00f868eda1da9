/*
 * A layout item that holds one logical page of a given type.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages
{
    public class PhysicalPagePageLayoutItem : PhysicalPageLayoutItem
    {
        public string LogicalPageType { get; init; }
    }
}
