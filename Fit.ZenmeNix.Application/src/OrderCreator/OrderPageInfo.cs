/*
 * Holds the editable description of one order page and makes copies of it. Clone makes another
 * OrderPageInfo, and ToOrderPage makes an OrderPage whose options are frozen into an immutable
 * dictionary. Both deep-copy the FlexyPage but share the same Product and MediaFile instances.
 */
using System.Collections.Immutable;
using Force.DeepCloner;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Application.OrderCreator;

public class OrderPageInfo
{
    public bool Confirmed { get; set; }
    public FlexyPage? FlexyPage { get; set; }
    public string GroupId { get; set; }
    public string Id { get; set; }
    public MediaFile? MediaFile { get; set; }
    public string OrderCompositionId { get; set; }
    public int Position { get; set; }
    public Product Product { get; set; }
    public Dictionary<string, string> ProductOptions { get; set; }
    /// <summary>
    /// Defaults to one copy when an object initializer doesn't set it.
    /// </summary>
    public int Quantity { get; set; } = 1;

    /// <summary>
    /// Deep-copies ProductOptions and FlexyPage, so changing the clone's options or flexy layout
    /// leaves this instance unchanged.
    /// </summary>
    public OrderPageInfo Clone()
    {
        return new OrderPageInfo
        {
            FlexyPage = FlexyPage?.DeepClone(),
            GroupId = GroupId,
            ProductOptions = ProductOptions.DeepClone(),
            Id = Id,
            MediaFile = MediaFile,
            OrderCompositionId = OrderCompositionId,
            Position = Position,
            Product = Product,
            Quantity = Quantity
        };
    }

    /// <summary>
    /// A null ProductOptions becomes an empty immutable dictionary, so the resulting OrderPage
    /// always has options to read.
    /// </summary>
    public OrderPage ToOrderPage()
    {
        return new OrderPage
        {
            FlexyPage = FlexyPage?.DeepClone(),
            GroupId = GroupId,
            Id = Id,
            MediaFile = MediaFile,
            OrderCompositionId = OrderCompositionId,
            Position = Position,
            Product = Product,
            ProductOptions = ProductOptions?.ToImmutableDictionary() ?? ImmutableDictionary<string, string>.Empty,
            Quantity = Quantity,
        };
    }
}
