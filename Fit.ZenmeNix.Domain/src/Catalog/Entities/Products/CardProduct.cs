/*
 * Card product that turns the card type, plus the opening direction for folded cards, into named
 * logical pages, printed sheets, editor spreads and trifold crease lines. Physical layouts refer
 * to the logical page names, and GetSpreads indexes the page list in the order
 * GetLogicalPageDefinitions yields them, so these methods must change together. Each method
 * rereads the selection through ProductOptionMap.From. A card type that matches no branch yields
 * no logical pages and no spreads.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;
using System.Linq;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products;

public class CardProduct : CompositionProduct
{
    /// <summary>
    /// Page counts per type are Flat 1, DoubleSided 2, Folded 4 and Trifold 2.
    /// </summary>
    public override IEnumerable<LogicalPageDefinition> GetLogicalPageDefinitions(SelectedOptionsContext selectedOptionsContext)
    {
        var map = ProductOptionMap.From(selectedOptionsContext);

        if (map.CardType == ProductCardTypeValue.Flat)
        {
            yield return new LogicalPageDefinition("Front");
        }
        else if (map.CardType == ProductCardTypeValue.DoubleSided)
        {
            yield return new LogicalPageDefinition("Front");
            yield return new LogicalPageDefinition("Rear");
        }
        else if (map.CardType == ProductCardTypeValue.Folded)
        {
            // Any opening mode other than Horizontally gets the InternalTop/InternalBottom pair.
            if (map.CardOpeningMode == ProductCardOpeningModeValue.Horizontally)
            {
                yield return new LogicalPageDefinition("Front");
                yield return new LogicalPageDefinition("InternalLeft");
                yield return new LogicalPageDefinition("InternalRight");
                yield return new LogicalPageDefinition("Rear");
            }
            else
            {
                yield return new LogicalPageDefinition("Front");
                yield return new LogicalPageDefinition("InternalTop");
                yield return new LogicalPageDefinition("InternalBottom");
                yield return new LogicalPageDefinition("Rear");
            }
        }
        else if (map.CardType == ProductCardTypeValue.Trifold)
        {
            yield return new LogicalPageDefinition("Front");
            yield return new LogicalPageDefinition("Rear");
        }
    }

    public override IEnumerable<PhysicalPageDefinition> GetPhysicalPageDefinitions(SelectedOptionsContext productOptions)
    {
        var map = ProductOptionMap.From(productOptions);

        // Only folded cards define their own sheets. Page1 holds the outer side (Rear, Front) and
        // Page2 the two inner pages. Every other type yields the base definitions unchanged.
        if (map.CardType == ProductCardTypeValue.Folded)
        {
            if (map.CardOpeningMode == ProductCardOpeningModeValue.Horizontally)
            {
                yield return new PhysicalPageDefinition("Page1")
                {
                    Layout = new PhysicalPageUniformGridLayout(1, 2, new PhysicalPageUniformGridLayout.Cell("Rear", 0), new PhysicalPageUniformGridLayout.Cell("Front", 0))
                };
                yield return new PhysicalPageDefinition("Page2")
                {
                    Layout = new PhysicalPageUniformGridLayout(1, 2, new PhysicalPageUniformGridLayout.Cell("InternalLeft", 0), new PhysicalPageUniformGridLayout.Cell("InternalRight", 0))
                };
            }
            else
            {
                // The grid arguments are swapped compared with the horizontal branch, and only the
                // Rear cell here carries 180 instead of 0.
                yield return new PhysicalPageDefinition("Page1")
                {
                    Layout = new PhysicalPageUniformGridLayout(2, 1, new PhysicalPageUniformGridLayout.Cell("Rear", 180), new PhysicalPageUniformGridLayout.Cell("Front", 0))
                };
                yield return new PhysicalPageDefinition("Page2")
                {
                    Layout = new PhysicalPageUniformGridLayout(2, 1, new PhysicalPageUniformGridLayout.Cell("InternalTop", 0), new PhysicalPageUniformGridLayout.Cell("InternalBottom", 0))
                };
            }
        }
        else
        {
            foreach (var d in base.GetPhysicalPageDefinitions(productOptions))
            {
                yield return d;
            }
        }
    }

    /// <summary>
    /// The pages list is read by position and must hold at least as many entries as
    /// GetLogicalPageDefinitions yields for the same type, e.g. four for Folded; fewer entries make
    /// the indexer throw ArgumentOutOfRangeException.
    /// </summary>
    public override IEnumerable<ProductSpread> GetSpreads(SelectedOptionsContext selectedOptionsContext, List<string> pages)
    {
        var map = ProductOptionMap.From(selectedOptionsContext);

        if (map.CardType == ProductCardTypeValue.Flat)
        {
            yield return new ProductSpread { Pages = new[] { pages[0] } };
        }
        else if (map.CardType == ProductCardTypeValue.DoubleSided)
        {
            yield return new ProductSpread { Title = "Spread.Front", Pages = new[] { pages[0] } };
            yield return new ProductSpread { Title = "Spread.Rear", Pages = new[] { pages[1] } };
        }
        else if (map.CardType == ProductCardTypeValue.Folded)
        {
            if (map.CardOpeningMode == ProductCardOpeningModeValue.Horizontally)
            {
                yield return new ProductSpread { Title = "Spread.First", Pages = new[] { pages[0] } };
                // Both inner pages go into a single spread, unlike the front and rear pages.
                yield return new ProductSpread { Title = "Spread.Internal", Pages = new[] { pages[1], pages[2] } };
                yield return new ProductSpread { Title = "Spread.Last", Pages = new[] { pages[3] } };
            }
            else
            {
                // Folded cards that open vertically get one spread per page, titled 1 to 4.
                yield return new ProductSpread { Title = "1", Pages = new[] { pages[0] } };
                yield return new ProductSpread { Title = "2", Pages = new[] { pages[1] } };
                yield return new ProductSpread { Title = "3", Pages = new[] { pages[2] } };
                yield return new ProductSpread { Title = "4", Pages = new[] { pages[3] } };
            }
        }
        else if (map.CardType == ProductCardTypeValue.Trifold)
        {
            yield return new ProductSpread { Title = "Spread.Front", Pages = new[] { pages[0] } };
            yield return new ProductSpread { Title = "Spread.Rear", Pages = new[] { pages[1] } };
        }
    }

    /// <summary>
    /// Only trifold cards change args; every other type leaves them as passed in.
    /// </summary>
    protected override void ConfigureBuildFlexyPageArgs(BuildFlexyPageArgs args, LogicalPage lPage, int pageIndex, SelectedOptionsContext selectedOptionsContext)
    {
        // even is true for pageIndex 1, 3, … and false for 0, 2, …; it decides whether each crease
        // value lands on the Right/Bottom or Left/Top side.
        var even = pageIndex % 2 != 0;
        var map = ProductOptionMap.From(selectedOptionsContext);

        if (map.CardType == ProductCardTypeValue.Trifold)
        {
            // Variable-side crease lines take priority; the fixed-side lines are used only when
            // there are no variable ones.
            var creaseLines = lPage.VariableSideCreaseLines.Count > 0
                ? lPage.VariableSideCreaseLines
                : lPage.FixedSideCreaseLines;

            // Horizontal cards get vertical crease lines, and square or vertical cards get
            // horizontal ones. Each value becomes a pixel thickness with a single side set, e.g.
            // 120 at pageIndex 1 on a horizontal card gives Right = 120.
            if (map.Orientation == ProductOrientationValue.Horizontal)
            {
                if (even)
                {
                    args.VerticalCreaseLines = creaseLines
                        .Select(x => new ProductThickness(string.Empty) { Unit = ProductUnitOfMeasure.Pixels, Right = x })
                        .ToList();
                }
                else
                {
                    args.VerticalCreaseLines = creaseLines
                        .Select(x => new ProductThickness(string.Empty) { Unit = ProductUnitOfMeasure.Pixels, Left = x })
                        .ToList();
                }
            }
            else
            {
                if (even)
                {
                    args.HorizontalCreaseLines = creaseLines
                        .Select(x => new ProductThickness(string.Empty) { Unit = ProductUnitOfMeasure.Pixels, Bottom = x })
                        .ToList();
                }
                else
                {
                    args.HorizontalCreaseLines = creaseLines
                        .Select(x => new ProductThickness(string.Empty) { Unit = ProductUnitOfMeasure.Pixels, Top = x })
                        .ToList();
                }
            }
        }
    }
}
