/*
 * Holds the loaded catalog data and its asset files, grouped by string key and then by integer;
 * the asset dictionary is created once and can only be filled, not replaced.
 */
using System.Collections.Generic;
using System.IO;
using Force.DeepCloner;
using Fit.Base;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    class CatalogPrivateState
    {
        public CatalogData CatalogData { get; set; }
        public Dictionary<string, IDictionary<int, FileInfo>> CatalogAssets { get; } = new Dictionary<string, IDictionary<int, FileInfo>>();
    }
}
