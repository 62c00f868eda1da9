/*
 * Abstract step that processes one order envelope against the catalog and the available printers.
 */
using Fit.ZenmeNix.Domain.Orders;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public abstract class OrderEnvelopeProcessor
{
    public abstract void Process(OrderEnvelope envelope, CatalogData catalog, OutputProfileAvailability availability);
}
