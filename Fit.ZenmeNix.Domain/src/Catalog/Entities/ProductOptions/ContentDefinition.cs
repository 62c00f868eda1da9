/*
 * Declares an internal class with no members beyond a parameterless constructor, so it holds no
 * data or behavior.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;


namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions
{
    class ContentDefinition
    {
        public ContentDefinition()
        {
        }
    }
}
