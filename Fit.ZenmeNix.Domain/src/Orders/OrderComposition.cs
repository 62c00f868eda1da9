/*
 * A product ID and option values applied to a set of pages and images; GetEnvelopes renders its
 * pages together, repeating the render Quantity times.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using System.ComponentModel.DataAnnotations;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderComposition
    {
        public string Id { get; set; } = IdGenerator.GenerateId();

        public List<OrderCompositionImage> Images { get; init; } = new List<OrderCompositionImage>();

        public List<OrderCompositionPage> Pages { get; init; } = new List<OrderCompositionPage>();

        public string ProductId { get; init; }

        public Dictionary<string, string> ProductOptions { get; init; } = new Dictionary<string, string>();

        /// <summary>
        /// Defaults to 1, so a composition renders once unless a caller sets it otherwise.
        /// </summary>
        public int Quantity { get; init; } = 1;
    }
}
