/*
 * Groups print document pages under a Priority value; Pages starts empty.
 */
using Fit.Base.Utils;
using System.ComponentModel.DataAnnotations;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderPrintDocument
    {
        public int Priority { get; set; }

        public List<OrderPrintDocumentPage> Pages { get; init; } = new List<OrderPrintDocumentPage>();
    }
}
