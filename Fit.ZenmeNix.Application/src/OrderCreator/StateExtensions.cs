/*
 * Extension methods on the order-creator State that derive read-only views from it: the current
 * product, composition, page and selected flexy item, option combos, page layouts for a flexy
 * page, and an order summary with its product variants. The by-id lookups take a null id to mean
 * the state's current composition or page, so the "current" helpers simply pass null. CanPrint and
 * GetCombosFor both go through GetSelectedOptionsContextFor to turn raw option strings into a
 * SelectedOptionsContext. GetProductVariants is built on GetOrderSummary, and both compare options
 * only on the product's order-line option keys.
 */
using System.Collections.Immutable;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Application.OrderCreator;

public static class StateExtensions
{
	/// <summary>
	/// True only when the product yields at least one logical page for these options and printer
	/// availability does not report zero online printers.
	/// </summary>
	public static bool CanPrint(this State state, Product product, IDictionary<string, string> options)
	{
		// When OutputProfileAvailability is null the null-conditional gives null, which is not
		// equal to 0, so a missing availability does not block printing here.
		if (state.OutputProfileAvailability?.OnlinePrinters.Count == 0)
		{
			return false;
		}

		var ctx = state.GetSelectedOptionsContextFor(product, options.ToImmutableDictionary());

		return product.GetLogicalPages(ctx).Count > 0;
	}

    /// <summary>
    /// Every non-null option value is passed as a mandatory selection while the free selection
    /// stays empty. The result is ordered by wantedOptions: each wanted key contributes all combos
    /// with that key, a key listed twice contributes its combos twice, and combos with an empty key
    /// are never returned.
    /// </summary>
    public static List<Combo> GetCombosFor(this State state, Product product, ImmutableDictionary<string, string> options, IEnumerable<string> wantedOptions)
    {
        SelectedOptions selectedOptions = new SelectedOptions();

        SelectedOptions mandatorySelectedOptions = new SelectedOptions();

        foreach (var key in options.Keys)
        {
            string? value = options[key];

            if (value != null)
            {
                mandatorySelectedOptions[key] = value;
            }
        }

        // The context is built from the same options so its configuration and option types match
        // the mandatory selection.
        SelectedOptionsContext context = state.GetSelectedOptionsContextFor(product, options);
        List<Combo> combos = product.GetCombos
        (
            new PossibleOptionsWithDetailsContext
            {
                OutputProfileAvailability = context.OutputProfileAvailability,
                ProductConfiguration = context.ProductConfiguration,
                ProductOptions = context.ProductOptions
            },
            selectedOptions,
            mandatorySelectedOptions);

        List<Combo> ret = new List<Combo>();

        // Example: wantedOptions ["Size", "Paper"] returns every Size combo first, then every
        // Paper combo, whatever order product.GetCombos produced them in.
        foreach (var option in wantedOptions)
        {
            foreach (var combo in combos)
            {
                if (!String.IsNullOrEmpty(combo.OptionKey) && option == combo.OptionKey)
                {
                    ret.Add(combo);
                }
            }
        }
        return ret;
    }

    public static List<Combo> GetCurrentCombos(this State state, IEnumerable<string> optionKeys)
    {
        // Uses the options stored for the current product as the fixed selection.
        return state.GetCombosFor(state.CurrentProduct, state.CurrentProductOptions[state.CurrentProduct], optionKeys);
    }

    public static CompositionProductController GetCurrentCompositionProductController(this State state)
    {
        // A direct cast, so a controller of another type throws InvalidCastException, while a null
        // controller passes through as null.
        return (CompositionProductController)state.GetCurrentProductController();
    }

    /// <summary>
    /// The selected flexy item id wins if it names a user image on any order page; otherwise the
    /// first user image of the current order page is used, and null is returned when there is no
    /// current page.
    /// </summary>
    public static FlexyImage? GetCurrentFlexyImage(this State state)
    {
        FlexyImage? ret = state.OrderPages.Select(x => x.Value.FlexyPage).Where(x => x != null).SelectMany(x => x.UserImages).FirstOrDefault(x => x.UniqueId == state.SelectedFlexyPageItemId);

        if (ret != null)
        {
            return ret;
        }

        OrderPage page = state.GetCurrentOrderPage();

        if (page == null)
        {
            return null;
        }

        else
        {
            return page.FlexyPage.UserImages.FirstOrDefault();
        }
    }

    public static FlexyImageCorrection GetCurrentFlexyImageCorrection(this State state)
    {
        return state.GetCurrentFlexyImage().Correction;
    }

    /// <summary>
    /// Returns only the selected image's id when the selection is a user image; otherwise the first
    /// user image id of each target page, with pages that have no image left out.
    /// </summary>
    public static IList<string> GetCurrentFlexyImageIds(this State state)
    {
        FlexyImage? specialImage = state.OrderPages.Select(x => x.Value.FlexyPage).Where(x => x != null).SelectMany(x => x.UserImages).FirstOrDefault(x => x.UniqueId == state.SelectedFlexyPageItemId);

        if (specialImage != null)
        {
            return new List<string> { specialImage.Id };
        }

        List<string?> opages = new List<string?>();

        foreach (var opage in state.GetTargetOrderPageIds())
        {
            opages.Add(state.OrderPages[opage]?.FlexyPage.UserImages.FirstOrDefault()?.Id);
        }

        // Null ids from pages without a user image are dropped here.
        return [.. opages.Where(x => x != null)];
    }

    public static FlexyPage GetCurrentFlexyPage(this State state)
    {
        return state.GetCurrentOrderPage().FlexyPage;
    }

    public static string GetCurrentFlexyPageId(this State state)
    {
        return state.GetCurrentOrderPage().FlexyPage.Id;
    }

    public static FlexyPageItem GetCurrentFlexyPageItem(this State state)
    {
        // Searches Items across all pages, so any item kind matches, unlike the user-image lookups
        // above.
        return state.OrderPages.Select(x => x.Value.FlexyPage).Where(x => x != null).SelectMany(x => x.Items).FirstOrDefault(x => x.UniqueId == state.SelectedFlexyPageItemId);
    }

    public static FlexyText GetCurrentFlexyText(this State state)
    {
        // Same search as GetCurrentFlexyPageItem but an item matching the id that is not a
        // FlexyText gives null.
        return state.OrderPages.Select(x => x.Value.FlexyPage).Where(x => x != null).SelectMany(x => x.Items).OfType<FlexyText>().FirstOrDefault(x => x.UniqueId == state.SelectedFlexyPageItemId);
    }

    public static OrderComposition GetCurrentOrderComposition(this State state)
    {
        // A null id makes GetOrderCompositionById fall back to CurrentOrderCompositionId.
        return state.GetOrderCompositionById(null);
    }

    public static OrderPage GetCurrentOrderPage(this State state)
    {
        // A null id makes GetOrderPageById use CurrentOrderPageId, so this is null when no current
        // page is set.
        return state.GetOrderPageById(null);
    }

    public static ProductController GetCurrentProductController(this State state)
    {
        return state.GetCurrentProductIdentification().GetProductController();
    }

    /// <summary>
    /// Bundles the current product with its current options and the current composition id; null
    /// when no product is current.
    /// </summary>
    public static ProductIdentification GetCurrentProductIdentification(this State state)
    {
        if (state.CurrentProduct == null)
        {
            return null;
        }

        Product product = state.CurrentProduct;

        return new ProductIdentification
        (
            product,
            state.CurrentProductOptions[product],
            state.CurrentOrderCompositionId
        );
    }

    public static IEnumerable<ProductVariant> GetCurrentProductVariants(this State state)
    {
        return state.GetProductVariants(state.CurrentProduct);
    }

    public static SinglePhotoProductController GetCurrentSinglePhotoProductController(this State state)
    {
        return (SinglePhotoProductController)state.GetCurrentProductController();
    }

    /// <summary>
    /// Finds the order page whose flexy page id matches case-insensitively, returning null if none.
    /// The layout list starts with the theme's layouts for the page's logical type, followed by up
    /// to 20 generic layouts whose image range fits the page.
    /// </summary>
    public static FlexyPageContext GetFlexyPageContext(this State state, string flexyPageId)
    {
        OrderPage orderPage = state.OrderPages.Values.FirstOrDefault(x => x.FlexyPage != null && StringUtils.SafeEquals(x.FlexyPage.Id, flexyPageId, StringComparison.OrdinalIgnoreCase));

        if (orderPage == null || orderPage.FlexyPage == null)
        {
            return null;
        }

        FlexyPage page = orderPage.FlexyPage;
        // A page inside a composition takes its options, and so its theme, from the composition
        // rather than from itself.
        ImmutableDictionary<string, string> options = StringUtils.HasContent(orderPage.OrderCompositionId) ? state.OrderCompositions[orderPage.OrderCompositionId].ProductOptions : orderPage.ProductOptions;
        List<ProductPageLayout> ret = state.Catalog.GetProductOptionValues<ProductTheme>("Theme").FirstOrDefault(x => x.Id == options["Theme"]).GetPageDetails(page.LogicalPageType).PageLayouts.Where(x => x.CanApply(page)).ToList();

        // With no applicable theme layout a single automatic layout is added, so the theme part of
        // the list is never empty.
        if (ret.Count == 0)
        {
            ret.Add(new AutoProductPageLayout(string.Empty, 1, 30));
        }

        List<ProductPageLayout> genericPageLayouts = state.Catalog.ProductOptions["GenericPageLayout"].Values.OfType<ProductPageLayout>().ToList();
        // A generic layout matches when its min/max user-image range contains the page's image
        // count and it can apply to the page.
        List<ProductPageLayout> matching = genericPageLayouts.Where(x => x.GetMinMaxUserImages().Item1 <= page.UserImages.Count && x.GetMinMaxUserImages().Item2 >= page.UserImages.Count && x.CanApply(page)).Take(20).ToList();

        // Fallback: among XElement generic layouts, pick the group whose original ratio is closest
        // to the page's and keep those fitting the image count, without the CanApply check.
        if (matching.Count == 0)
        {
            List<XElementProductPageLayout> best = genericPageLayouts.OfType<XElementProductPageLayout>().ToList();

            // Example: a 300 by 200 layout area gives 1.5; with groups keyed 1.33 and 1.5 the 1.5
            // group is chosen.
            double thisRatio = page.LayoutArea.Width / (double)page.LayoutArea.Height;
            best = best.GroupBy(x => Math.Round(x.GetOriginalRatio(), 2)).OrderBy(x => Math.Abs(x.Key - thisRatio)).First().ToList();
            best = best.Where(x => x.GetMinMaxUserImages().Item1 <= page.UserImages.Count && x.GetMinMaxUserImages().Item2 >= page.UserImages.Count).Take(20).ToList();
            matching.AddRange(best);
        }

        foreach (ProductPageLayout pageLayout in matching)
        {
            ret.Add(pageLayout);
        }

        return new FlexyPageContext { AvailablePageLayouts = ret };
    }

    /// <summary>
    /// OrDefault supplies CurrentOrderCompositionId as the fallback id; the result is the
    /// dictionary entry for the resolved id.
    /// </summary>
    public static OrderComposition GetOrderCompositionById(this State state, string orderCompositionId)
    {
        return state.OrderCompositions[orderCompositionId.OrDefault(state.CurrentOrderCompositionId)];
    }

    public static List<Combo> GetOrderCompositionCombos(this State state, string orderCompositionId, IEnumerable<string> optionKeys)
    {
        // Combos for the composition's own product and options, not the current product's.
        return state.GetOrderCompositionById(orderCompositionId).Use(x => state.GetCombosFor(x.Product, x.ProductOptions, optionKeys));
    }

    public static IReadOnlyList<OrderImage> GetOrderImages(this State state, string orderCompositionId)
    {
        // Matches the id exactly, so null selects the images that belong to no composition.
        return state.OrderImages.Values.Where(x => x.OrderCompositionId == orderCompositionId).ToList().AsReadOnly();
    }

    public static OrderPage GetOrderPageById(this State state, string orderPageId)
    {
        // An id that is still empty after the fallback yields null instead of a dictionary lookup.
        return orderPageId.OrDefault(state.CurrentOrderPageId).Use(x =>
        {
            if (!x.HasContent())
            {
                return null;
            }

            return state.OrderPages[x];
        });
    }

    public static List<Combo> GetOrderPageCombos(this State state, string orderPageId, IEnumerable<string> optionKeys)
    {
        return state.GetOrderPageById(orderPageId).Use(x => state.GetCombosFor(x.Product, x.ProductOptions, optionKeys));
    }

    /// <summary>
    /// Keeps the pages AcceptOrderPage accepts for the given product identification.
    /// </summary>
    public static IReadOnlyList<OrderPage> GetOrderPages(this State state, ProductIdentification pi)
    {
        return state.OrderPages.Values.Where(x => AcceptOrderPage(state, x, pi)).ToList().AsReadOnly();
    }

    /// <summary>
    /// Pages outside any composition are grouped by product id joined to variant name and sorted by
    /// that key, one line per group; every composition then adds its own line in dictionary order.
    /// The additional-lines list is left empty.
    /// </summary>
    public static OrderSummary GetOrderSummary(this State state)
    {
        List<OrderSummaryLine> lines = new List<OrderSummaryLine>();
        List<OrderSummaryAdditionalLine> additionals = new List<OrderSummaryAdditionalLine>();

        foreach (var orderPages in state.OrderPages.Values.Where(x => x.OrderCompositionId == null).GroupBy(x => x.Product.Id + x.Product.GetVariantName(x.ProductOptions)).OrderBy(x => x.Key))
        {
            // The first page of a group supplies description and options for the line, and
            // quantities are summed. Example: two A4 Matte pages of the same product with
            // quantities 2 and 3 give one line with quantity 5.
            OrderPage first = orderPages.First();
            Product product = first.Product;

            // IsCurrent is set when the state holds current options for the product and they agree
            // on every order-line option present in both.
            lines.Add
            (
                new OrderSummaryLine
                {
                    Description = product.GetVariantName(first.ProductOptions),
                    Product = first.Product,
                    ProductOptions = first.ProductOptions,
                    Quantity = orderPages.Sum(x => x.Quantity),
                    IsCurrent = product != null && state.CurrentProductOptions.ContainsKey(product) ? HasSameProductOptions(first.ProductOptions, state.CurrentProductOptions[product], product.Configuration.OrderLineOptions.ToList()) : false
                }
            );
        }

        foreach (var orderComposition in state.OrderCompositions.Values)
        {
            OrderSummaryLine compLine = new OrderSummaryLine()
            {
                OrderCompositionId = orderComposition.Id,
                Description = orderComposition.Product.GetVariantName(orderComposition.ProductOptions),
                Product = orderComposition.Product,
                ProductOptions = orderComposition.ProductOptions.ToImmutableDictionary(),
                Quantity = orderComposition.Quantity
            };

            lines.Add(compLine);
        }

        return new OrderSummary(lines, additionals);
    }

    /// <summary>
    /// A lazy iterator, so the summary is built only when enumerated. It yields one variant per
    /// summary line of this product; if none agrees with the current options, one more variant for
    /// the current product's options is yielded, marked current with quantity 0.
    /// </summary>
    public static IEnumerable<ProductVariant> GetProductVariants(this State state, Product product)
    {
        OrderSummary summary = state.GetOrderSummary();
        bool found = false;
        foreach (var line in summary.Lines)
        {
            if (line.Product == product)
            {
                // Comparison uses the current product's order-line option keys, with
                // HasSameProductOptions ignoring keys missing on either side.
                if (HasSameProductOptions(line.ProductOptions, state.CurrentProductOptions[line.Product], state.CurrentProduct.Configuration.OrderLineOptions))
                {
                    found = true;
                }

                yield return new ProductVariant(line.ProductIdentification, line.Description, line.ProductOptions, line.IsCurrent, line.Quantity);
            }
        }

        if (!found)
        {
            yield return new ProductVariant(new ProductIdentification(product, state.CurrentProductOptions[state.CurrentProduct], null), product.GetVariantName(state.CurrentProductOptions[state.CurrentProduct]), state.CurrentProductOptions[state.CurrentProduct], true, 0);
        }
    }

    /// <summary>
    /// Copies only non-null option values into the selection. NumberOfPages is always 0, and
    /// PhotoBookTitle is the PhotoBookTitle option or an empty string.
    /// </summary>
    public static SelectedOptionsContext GetSelectedOptionsContextFor(this State state, Product product, ImmutableDictionary<string, string> options)
    {
        SelectedOptions selectedOptions = new SelectedOptions();

        foreach (var key in options.Keys)
        {
            string? value = options[key];

            if (value != null)
            {
                selectedOptions[key] = value;
            }
        }

        OutputProfileAvailability outputProfileAvailability = state.OutputProfileAvailability;
        int numberOfPages = 0;
        string photoBookTitle = "";

        if (selectedOptions.ContainsKey("PhotoBookTitle"))
        {
            photoBookTitle = selectedOptions["PhotoBookTitle"];
        }

        return new SelectedOptionsContext
        {
            NumberOfPages = numberOfPages,
            PhotoBookTitle = photoBookTitle,
            ProductConfiguration = product.Configuration,
            OutputProfileAvailability = outputProfileAvailability,
            ProductOptions = state.ProductOptionTypes.ToDictionary(),
            SelectedOptions = selectedOptions
        };
    }

    /// <summary>
    /// Toggled pages take precedence over the current page; with neither, the list is empty.
    /// Distinct removes repeated toggled ids.
    /// </summary>
    public static List<string> GetTargetOrderPageIds(this State state)
    {
        List<string> ret = new List<string>();

        if (state.ToggledOrderPageIds.Count > 0)
        {
            ret.AddRange(state.ToggledOrderPageIds);
        }
        else if (StringUtils.HasContent(state.CurrentOrderPageId))
        {
            ret.Add(state.CurrentOrderPageId);
        }

        return ret.Distinct().ToList();
    }

    /// <summary>
    /// A page already in the identification's composition is accepted at once. Otherwise the
    /// composition ids must be equal and the product the same, and every provided option that is an
    /// order-line option must equal the page's value for that key.
    /// </summary>
    private static bool AcceptOrderPage(State state, OrderPage orderPage, ProductIdentification pi)
    {
        if (StringUtils.HasContent(pi.OrderCompositionId) && orderPage.OrderCompositionId == pi.OrderCompositionId)
        {
            return true;
        }
        else if (orderPage.OrderCompositionId != pi.OrderCompositionId)
        {
            return false;
        }
        else if (orderPage.Product != pi.Product)
        {
            return false;
        }

        Dictionary<string, string> providedOptions = new Dictionary<string, string>();

        pi.ProductOptions.ToList().ForEach(x => { providedOptions.Add(x.Key, x.Value); });

        ImmutableDictionary<string, string> cfo = orderPage.ProductOptions;

        foreach (var option in providedOptions)
        {
            if (pi.Product.Configuration.OrderLineOptions.Contains(option.Key) && cfo[option.Key] != providedOptions[option.Key])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Compares only the listed keys that exist in both dictionaries. Example: a {Size: A4}, b
    /// {Size: A4, Paper: Matte}, keys [Size, Paper] gives true, since Paper is missing from a.
    /// </summary>
    private static bool HasSameProductOptions(IDictionary<string, string> a, IDictionary<string, string> b, IEnumerable<string> options)
    {
        foreach (var option in options)
        {
            if (a.ContainsKey(option) && b.ContainsKey(option) && a[option] != b[option])
            {
                return false;
            }
        }

        return true;
    }
}
