/*
 * Base for an item placed on a sheet: its rectangle and rotation angle.
 */
using Fit.Base.Geometry;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages
{
    public abstract class PhysicalPageLayoutItem
    {
        public Rect Rect { get; init; }

        public int RotationAngle { get; init; }
    }
}
