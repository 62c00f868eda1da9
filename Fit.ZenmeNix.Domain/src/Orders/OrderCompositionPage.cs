/*
 * Adds no members to OrderPrintablePage; GetEnvelopes orders these by Position and loads each
 * FlexyPageFileName.
 */
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class OrderCompositionPage : OrderPrintablePage
    {
    }
}
