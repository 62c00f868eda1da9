/*
 * Stores a reusable composition setup: a product ID, its option values and a list of flexy page
 * names, plus a name and timestamp. Id comes from IdGenerator on construction, and both
 * collections start empty rather than null.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Orders;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Fit.ZenmeNix.Domain
{
    public class OrderCompositionTemplate
    {
        public DateTime DateTime { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public string Name { get; set;} = string.Empty;

        public string ProductId { get; init; }

        public List<string> FlexyPages { get; init; } = new List<string>();

        public Dictionary<string, string> ProductOptions { get; init; } = new Dictionary<string, string>();
    }
}
