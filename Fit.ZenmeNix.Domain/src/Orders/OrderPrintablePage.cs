/*
 * Shared base for printable pages: a flexy page file name, a generated Id and a Position.
 */
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderPrintablePage
    {
        public string FlexyPageFileName { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public int Position { get; set; }
    }
}
