/*
 * A loose order page that adds a media file, product, options and copy count to
 * OrderPrintablePage.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderPage : OrderPrintablePage
    {
        public string MediaFileId { get; set; }

        public string ProductId { get; set; }

        public Dictionary<string, string> ProductOptions { get; init; } = new Dictionary<string, string>();

        /// <summary>
        /// Defaults to 1; GetEnvelopes drops or repeats the page based on it.
        /// </summary>
        public int Quantity { get; set; } = 1;
    }
}
