/*
 * Defines a photo book made of a one-photo cover plus inner pages, and how those pages are placed
 * onto printed sheets. Every override reads the selected options through ProductOptionMap.From.
 * The binding type id picks the behaviour: "Folded" puts two inner pages side by side on each
 * sheet and reorders pages for folding, and "Block" adds crease lines and a binding margin to each
 * page. Pages are grouped into spreads of a lone cover followed by pairs. The cover gets a centred
 * title text under its image area.
 */
#nullable enable

using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;
using Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products;

public class PhotoBookProduct : CompositionProduct
{
    #region LogicalPageTypes
    public static class LogicalPageTypes
    {
        public const string Cover = nameof(Cover);
        public const string Page = nameof(Page);
    }

    public static class PhysicalPageTypes
    {
        public const string Page = nameof(Page);
    }
    #endregion

    #region GetLogicalPageDefinitions
    public override IEnumerable<LogicalPageDefinition> GetLogicalPageDefinitions(SelectedOptionsContext selectedOptionsContext)
    {
        var options = ProductOptionMap.From(selectedOptionsContext);
        var pageRange = options.PhotoBookPageRange;
        // The cover counts toward the selected page range, so the inner page limits are the range
        // minus one; a range of 24–48 gives 23–47 inner pages.
        var numberOfFixedPages = 1;

        yield return new LogicalPageDefinition(LogicalPageTypes.Cover)
        {
            MinPhotos = 1,
            MaxPhotos = 1,
        };

        if (pageRange != null)
        {
            yield return new LogicalPageDefinition(LogicalPageTypes.Page)
            {
                MinQuantity = pageRange.Min - numberOfFixedPages,
                MaxQuantity = pageRange.Max - numberOfFixedPages
            };
        }
        else
        {
            // With no page range selected, no quantity limits are set here on the inner pages.
            yield return new LogicalPageDefinition(LogicalPageTypes.Page);
        }
    }

    #endregion

    #region GetPhysicalPageDefinitions
    public override IEnumerable<PhysicalPageDefinition> GetPhysicalPageDefinitions(SelectedOptionsContext selectedOptionsContext)
    {
        // A missing binding type makes the comparison null rather than true, so it falls to the
        // one-page-per-sheet branch.
        if (ProductOptionMap.From(selectedOptionsContext).PhotoBookBindingType?.Id.SafeEquals("Folded", StringComparison.OrdinalIgnoreCase) == true)
        {
            // Folded sheets hold two inner pages in a one-row, two-column grid, and no cover
            // layout is defined in this mode.
            yield return new PhysicalPageDefinition(PhysicalPageTypes.Page)
            {
                Layout = new PhysicalPageUniformGridLayout(rows: 1,
                                                           columns: 2,
                                                           [
                                                               new PhysicalPageUniformGridLayout.Cell(LogicalPageTypes.Page),
                                                               new PhysicalPageUniformGridLayout.Cell(LogicalPageTypes.Page)
                                                           ])
            };
        }
        else
        {
            // Otherwise each sheet holds exactly one logical page, with one definition for the
            // cover and one for inner pages.
            yield return new PhysicalPageDefinition(PhysicalPageTypes.Page)
            {
                Layout = new PhysicalPageFullLayout(LogicalPageTypes.Cover) // {Cover}
            };

            yield return new PhysicalPageDefinition(PhysicalPageTypes.Page)
            {
                Layout = new PhysicalPageFullLayout(LogicalPageTypes.Page) // Page
            };
        }
    }
    #endregion

    #region GetSpreads
    /// <summary>
    /// The first spread holds only the first page, and the rest are paired and titled by running
    /// 1-based numbers. Pages [c, a, b, d] give "Spread.Cover" [c], "1/2" [a, b] and "3" [d]. An
    /// empty list still yields the cover spread with no pages.
    /// </summary>
    public override IEnumerable<ProductSpread> GetSpreads(SelectedOptionsContext selectedOptionsContext, List<string> pages)
    {
        _ = ProductOptionMap.From(selectedOptionsContext);

        ProductSpread result;

        result = new ProductSpread
        {
            Title = $"Spread.Cover",
            Pages = [.. pages.Take(1)]
        };

        yield return result;

        var index = 1;
        var chunks = pages.Skip(1).Chunk(2);

        foreach (var chunk in chunks)
        {
            var spreadTitle = string.Join(@"/", Enumerable.Range(index, chunk.Length).Select(x => x.ToString()));

            result = new ProductSpread
            {
                Title = spreadTitle,
                Pages = chunk
            };

            yield return result;

            // Advancing by the chunk length keeps the numbers running across spreads, even when
            // the last chunk holds a single page.
            index += chunk.Length;
        }
    }
    #endregion

    #region CreateFlexyPagesByOptions
    protected override IEnumerable<FlexyPage> CreateFlexyPagesByOptions(SelectedOptionsContext selectedOptionsContext)
    {
        var logicalPages = GetLogicalPages(selectedOptionsContext);
        var options = ProductOptionMap.From(selectedOptionsContext);
        var pageIndex = 0;


        foreach (var logicalPage in logicalPages)
        {
            var arguments = new BuildFlexyPageArgs();

            // Every public property of the options whose name and type both match is copied into
            // the arguments. Any property without an exact match keeps its default value.
            foreach (var prop in arguments.GetType().GetProperties())
            {
                var propInSelected = options.GetType().GetProperty(prop.Name);
                if (propInSelected != null && propInSelected.PropertyType == prop.PropertyType)
                {
                    prop.SetValue(arguments, propInSelected.GetValue(options));
                }
            }

            if (options.PhotoBookBindingType?.Id.SafeEquals("Block", StringComparison.OrdinalIgnoreCase) == true)
            {
                // Variable-side crease lines are preferred, and the fixed-side ones are used only
                // when the variable list is empty.
                var creases = (logicalPage.VariableSideCreaseLines.Count > 0 ? logicalPage.VariableSideCreaseLines : logicalPage.FixedSideCreaseLines);

                // Even page indexes, starting with the cover at 0, measure creases from the left
                // edge and odd ones from the right. Creases [10, 30] on page 0 give lines Left=10
                // and Left=30 and a margin of Left=30, the largest offset.
                if (pageIndex % 2 == 0)
                {
                    arguments.VerticalCreaseLines = creases.Select(x => new ProductThickness(String.Empty)
                    {
                        Unit = ProductUnitOfMeasure.Pixels,
                        Left = x
                    })
                    .ToList();

                    // With no creases, BindingMargin keeps whatever value was copied from the
                    // options.
                    if (arguments.VerticalCreaseLines.Count > 0)
                    {
                        arguments.BindingMargin = new ProductThickness(String.Empty)
                        {
                            Unit = ProductUnitOfMeasure.Pixels,
                            Left = arguments.VerticalCreaseLines.Select(x => x.Left).OrderBy(x => x).Last()
                        };
                    }
                }
                else
                {
                    arguments.VerticalCreaseLines = creases.Select(x => new ProductThickness(String.Empty)
                    {
                        Unit = ProductUnitOfMeasure.Pixels,
                        Right = x
                    })
                    .ToList();

                    if (arguments.VerticalCreaseLines.Count > 0)
                    {
                        arguments.BindingMargin = new ProductThickness(String.Empty)
                        {
                            Unit = ProductUnitOfMeasure.Pixels,
                            Right = arguments.VerticalCreaseLines.Select(x => x.Right).OrderBy(x => x).Last()
                        };
                    }
                }
            }

            if (options.PageNumberYesNo?.IsYes == true)
            {
                // Numbers are 1-based and count the cover, so the cover is page 1. Pages at even
                // indexes get their number on the right side.
                arguments.PageNumber = pageIndex + 1;
                arguments.PageNumberOnRightSide = pageIndex % 2 == 0 ? true : false;
            }

            // The index advances for every logical page, so the left/right alternation and the
            // numbering stay in step with the page order.
            pageIndex++;

            var flexyPage = BuildFlexyPage(logicalPage, arguments);

            yield return flexyPage;
        }
    }
    #endregion

    #region CreateStructure
    /// <summary>
    /// Only cover pages are changed. The layout area is cut to its top five sixths, and when no
    /// existing page is given, the title text is placed in the bottom sixth. For a layout area of
    /// height 600, the image area is 500 and the text box starts at Y+500 with a height of 100.
    /// </summary>
    protected override void CreateStructure(FlexyPage newPage, FlexyPage? existingPage, SelectedOptionsContext selectedOptionsContext)
    {
        _ = ProductOptionMap.From(selectedOptionsContext);

        if (newPage.LogicalPageType.SafeEquals(LogicalPageTypes.Cover, StringComparison.OrdinalIgnoreCase))
        {
            var layoutArea = newPage.LayoutArea;
            var imageAreaHeight = (layoutArea.Height / 6) * 5;

            // The layout area is shrunk on every cover call, including when an existing page is
            // passed.
            newPage.LayoutArea = new Rect(layoutArea.X, layoutArea.Y, layoutArea.Width, imageAreaHeight);

            // Dont overwrite existing
            if (existingPage == null)
            {
                // AnchorX 0.5 centres the text horizontally. AnchorY is the text box's vertical
                // midpoint as a fraction of the page height, which is (Y+550)/page height in the
                // 600 example.
                var flexyText = new FlexyText
                {
                    X = layoutArea.X,
                    Y = layoutArea.Y + imageAreaHeight,
                    Width = layoutArea.Width,
                    Height = layoutArea.Height - imageAreaHeight,

                    AnchorX = 0.5,
                    AnchorY = (layoutArea.Y + imageAreaHeight + ((layoutArea.Height - imageAreaHeight) / 2)) / newPage.Height,

                    Text = selectedOptionsContext.PhotoBookTitle.OrDefault(),
                    Color = "#007BFF",
                    TextAlignment = TextAlignment.Center,
                    ZIndex = newPage.NextZIndex()
                };

                newPage.Items.Add(flexyText);
            }
        }
    }
    #endregion

    #region SortFlexyPagesForPhysicalPages
    /// <summary>
    /// For folded binding, the pages are reordered into the sequence for nested folded sheets, four
    /// pages per sheet. With 8 pages, count is 2 and the order becomes [7, 0, 1, 6, 5, 2, 3, 4].
    /// Pages past the last full group of four keep their positions, and fewer than four pages leave
    /// the list unchanged.
    /// </summary>
    protected override void SortFlexyPagesForPhysicalPages(SelectedOptionsContext selectedOptionsContext, List<FlexyPage> flexyPages)
    {
        var productOption = ProductOptionMap.From(selectedOptionsContext);

        if (productOption.PhotoBookBindingType?.Id.SafeEquals("Folded", StringComparison.OrdinalIgnoreCase) == true)
        {
            var indexes = new List<int>();
            var count = flexyPages.Count / 4;

            for (int i = 0; i < count; i++)
            {
                var backIndexOdd = ((count * 4) - (2 * i) - 1);
                var frontIndexEven = (2 * i);
                var frontIndexOdd = (2 * i + 1);
                var backIndexEven = ((count * 4) - (2 * i) - 2);

                indexes.Add(backIndexOdd);
                indexes.Add(frontIndexEven);
                indexes.Add(frontIndexOdd);
                indexes.Add(backIndexEven);
            }

            // The copy is read from because writing into the list in place would overwrite pages
            // that have not been moved yet.
            var flexyPagesCopy = flexyPages.ToList(); // Shallow copy

            for (int i = 0; i < indexes.Count; i++)
            {
                var flexyPage = flexyPagesCopy[indexes[i]];

                flexyPages[i] = flexyPage;
            }
        }
    }
    #endregion
}
