/*
 * A page of a print document naming its flexy page, printer, output profile and position;
 * OutputProfileOptions has no initializer and stays null until set.
 */
using Fit.Base.Utils;
using System.ComponentModel.DataAnnotations;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderPrintDocumentPage
    {
        public string FlexyPage { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public string OutputProfileId { get; set; }

        public Dictionary<string, string> OutputProfileOptions { get; set; }

        public int Position { get; set; }

        public string PrinterId { get; set; }
    }
}
