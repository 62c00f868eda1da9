/*
 * One envelope of rendered pages for an order, carrying a status and an error string; GetEnvelopes
 * fills Pages and sets OutputProfileId from the last page added.
 */
using Fit.Base.Utils;
using System.ComponentModel.DataAnnotations;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderEnvelope
    {
        public string Error { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public string Number { get; set; }

        public string OrderId { get; set; }

        public string OutputProfileId { get; set; }

        public List<OrderEnvelopePage> Pages { get; init; } = new List<OrderEnvelopePage>();

        public OrderEnvelopeStatus Status { get; set; }
    }
}
