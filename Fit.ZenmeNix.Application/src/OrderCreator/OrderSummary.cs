/*
 * Computes order totals from product lines and additional fee lines, treating every price as gross
 * (tax included). Each line works out its own tax from its gross price and VAT rate. The summary
 * adds these up, and all totals are recomputed on each access.
 */
using System.Collections.Immutable;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.OrderCreator;

public record OrderSummary(List<OrderSummaryLine> Lines, List<OrderSummaryAdditionalLine> AdditionalLines)
{
    public List<OrderSummaryLine> Lines { get; init; } = Lines;
    public List<OrderSummaryAdditionalLine> AdditionalLines { get; init; } = AdditionalLines;
    /// <summary>
    /// Additional lines enter the price as FixFee. DeliveryPrice is not part of this sum.
    /// </summary>
    public decimal Price => Lines.Sum(x => x.Price) + FixFee;
    /// <summary>
    /// Sums per-line taxes that are already rounded to two decimals, so it can differ slightly from
    /// the tax on the total.
    /// </summary>
    public decimal Tax => Lines.Sum(x => x.Tax) + AdditionalLines.Sum(x => x.Tax);
    public decimal DeliveryPrice { get; init; }
    public decimal PriceWithoutTax => Price - Tax;
    public decimal FixFee => AdditionalLines.Sum(x => x.Price);
}

public record OrderSummaryAdditionalLine(string Description, decimal Price, decimal VatRate)
{
    public string Description { get; init; } = Description;
    public decimal Price { get; init; } = Price;
    public decimal VatRate { get; init; } = VatRate;

    /// <summary>
    /// Extracts the tax included in a gross price: Price 121 at VatRate 21 gives 121 - 121/1.21 =
    /// 21.00. A rate of zero or below gives 0.
    /// </summary>
    public decimal Tax => decimal.Round(VatRate > 0 ? (Price - Price / (1 + VatRate / 100)) : 0, 2);
}

public record OrderSummaryLine
{
    public string Description { get; init; }
    public int Quantity { get; init; } = 1;
    public string OrderCompositionId { get; init; }
    public Product Product { get; init; }
    /// <summary>
    /// Builds a new identification on each read from the product, its options and the composition
    /// id.
    /// </summary>
    public ProductIdentification ProductIdentification => new ProductIdentification(Product, ProductOptions, OrderCompositionId);
    public ImmutableDictionary<string, string> ProductOptions { get; init; } = ImmutableDictionary<string, string>.Empty;
    public decimal FixFee { get; init; }
    public decimal UnitPrice { get; init; }
    public decimal VatRate { get; init; }
    /// <summary>
    /// Quantity 3 at UnitPrice 10 with FixFee 2 gives 32.
    /// </summary>
    public decimal Price => Quantity * UnitPrice + FixFee;
    public decimal Tax => decimal.Round(VatRate > 0 ? (Price - Price / (1 + VatRate / 100)) : 0, 2);
    public ImmutableHashSet<int> OrderPages { get; init; } = ImmutableHashSet<int>.Empty;
    public bool IsCurrent { get; init; }
}
