/*
 * One rendered page inside an envelope, tagged with its printer group, its source order page IDs
 * and the output profile options it prints with. DuplexPairId starts as a fresh unique ID and is
 * replaced only when GetEnvelopes pairs duplex pages.
 */
using Fit.Base.Utils;
using System.ComponentModel.DataAnnotations;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderEnvelopePage
    {
        public string DuplexPairId { get; set; } = IdGenerator.GenerateId();

        public string FlexyPageFileName { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public string OrderId { get; set; }

        public List<string> OrderPageIds { get; set; } = new List<string>();

        public Dictionary<string, string> OutputProfileOptions { get; init; } = new Dictionary<string, string>();

        public int Position { get; set; }

        public string PrinterGroup { get; set; }

        public string ProductId { get; set; }

        public Dictionary<string, string> ProductOptions { get; init; } = new Dictionary<string, string>();

        public string GetOutputProfileOptionsKey()
        {
            // Values are sorted by key, but the keys themselves are left out: {PrintSides: Duplex,
            // Format: A4} gives "A4,Duplex".
            return string.Join(",", OutputProfileOptions.OrderBy(x => x.Key).Select(x => x.Value));
        }
    }
}
