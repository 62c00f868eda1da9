/*
 * Works out which option values a product can take, which logical pages and printable sheets those
 * choices produce, and how each page is sized and laid out. GetPagePossibilities is the core step.
 * It matches output profile rules and option rules against the current selection for each physical
 * page definition, and records which sheet and which product options each match allows.
 * GetPossibleOptions, GetCombos, AcceptOption and the logical page builders all rely on it.
 * GetCombos settles options one at a time in configuration order and caches its result in the
 * shared LRU cache. BuildFlexyPage, GetPhysicalPages and ApplyBackgrounds then turn logical pages
 * into sized pages, group them onto sheets and assign backgrounds.
 */
using System.Collections.Immutable;
using System.Text;
using Fit.Base;
using Fit.Base.Comparers;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Force.DeepCloner;
using static Fit.Base.Utils.StringUtils;
using static Fit.Base.Utils.CommonUtils;
using static Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages.PhysicalPageLayout;
using Size = Fit.Base.Geometry.Size;
using Rect = Fit.Base.Geometry.Rect;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// Abstract base for a product type. Derived types must supply GetLogicalPageDefinitions, and may
/// override the physical page definitions, spreads, page sorting for sheets, option support and
/// print order.
/// </summary>
public abstract class Product
{
    /// <summary>
    /// Holds GetCombos results under a hash key, with room for 1000 entries. A cached list is
    /// handed back as the same instance that was stored.
    /// </summary>
    private readonly LruCache<string, List<Combo>> getCombosCache = new(1000);

    public required string Category { get; init; }

    /// <summary>
    /// The cache key covers only the online printer rules and the selected and desired option sets
    /// passed to GetCombos. A change to anything else that shapes the combos only shows up after
    /// this call.
    /// </summary>
    public void ClearCache() => getCombosCache.Clear();

    /// <summary>
    /// GetCombos takes its option order from this configuration's AllOptions, and GetVariantName
    /// takes OrderLineOptions from it. Defaults, rules and available values are read from the
    /// configuration carried in the context instead.
    /// </summary>
    public required ProductConfiguration Configuration { get; init; }

    /// <summary>
    /// Base rules are added to the valid rules only when they pass validation. When a sheet is
    /// found, their product options and those of the owning output profile rule are merged into the
    /// possibility.
    /// </summary>
    public ProductOutputProfileOptionRuleCollection BaseOutputProfileOptionRules { get; init; } = new();

    /// <summary>
    /// Custom rules act both ways in GetPagePossibilities. Valid ones add their unselected option
    /// values, and invalid ones that fully match the selection can exclude an output profile when
    /// no valid custom rule matches.
    /// </summary>
    public ProductOutputProfileOptionRuleCollection CustomOutputProfileOptionRules { get; init; } = new();

    public required string Id { get; init; }

    /// <summary>
    /// Unlike the two rule collections above, this has no default value. GetPagePossibilities
    /// enumerates it directly, so it must be assigned before any page possibilities are computed.
    /// </summary>
    public ProductOutputProfileRuleCollection OutputProfileRules { get; init; }

    /// <summary>
    /// Checks run in this order: null value, option support, product type, the value's own option
    /// requirements, conditional rules, exclusive rules, option-specific cases, and finally a trial
    /// selection that must still yield logical pages. Any failed check returns false at once.
    /// </summary>
    public virtual bool AcceptOption(SelectedOptionsContext selectedOptionsContext, string optionKey, ProductOption value)
    {
        if (value == null)
        {
            return false;
        }

        if (!IsOptionSupported(optionKey))
        {
            return false;
        }

        // A value tied to a product type is accepted only when that type equals the runtime class
        // name, ignoring case. For example, a ProductType of "photobook" matches a class named
        // PhotoBook, and an empty ProductType places no limit.
        if (StringUtils.HasContent(value.ProductType) && StringUtils.SafeEquals(GetType().Name, value.ProductType, StringComparison.OrdinalIgnoreCase) == false)
        {
            return false;
        }

        // Each option the value requires becomes a one-element list. The value is rejected when
        // the current selection does not pass PossibleOptions.Accept for those lists.
        if (value.ProductOptions.HasContent())
        {
            var possibleOptions = new PossibleOptions();
            foreach (var item in value.ProductOptions)
            {
                possibleOptions[item.Key] = new List<string> { item.Value };
            }

            if (possibleOptions.Accept(selectedOptionsContext.SelectedOptions) == false)
            {
                return false;
            }
        }

        // Union drops rules that appear in both lists. A rule applies when its If part is empty or
        // accepts the selection. When it applies, Exclude rejects a value listed there, and Then
        // rejects any value for this key that is not in its list.
        foreach (var rule in selectedOptionsContext.ProductConfiguration.ConditionalRules.Union(selectedOptionsContext.ProductConfiguration.CustomConditionalRules))
        {
            if (rule.If.Count == 0 || rule.If.Accept(selectedOptionsContext.SelectedOptions, true))
            {
                // Example: an applying rule with Exclude {"Paper": ["Glossy"]} rejects Glossy for
                // Paper, while Then {"Paper": ["Matte"]} rejects every Paper value other than
                // Matte.
                if (rule.Exclude.TryGetValue(optionKey, out var possibilities) && possibilities.Contains(value.Id))
                {
                    return false;
                }

                if (rule.Then.TryGetValue(optionKey, out var possibilities2) && possibilities2.Contains(value.Id) == false)
                {
                    return false;
                }
            }
        }

        // An exclusive rule ties its keys together. The candidate's membership in its list for
        // this key must match the membership of every other key's current selection. Keys not yet
        // selected do not constrain the candidate.
        foreach (var exclusiveRule in selectedOptionsContext.ProductConfiguration.ExclusiveRules)
        {
            if (exclusiveRule.TryGetValue(optionKey, out var thisPossibilities))
            {
                var isSelected = thisPossibilities.Contains(value.Id);
                foreach (var otherItem in exclusiveRule)
                {
                    if (otherItem.Key != optionKey)
                    {
                        if (selectedOptionsContext.SelectedOptions.TryGetValue(otherItem.Key, out var otherSelectedValue))
                        {
                            var otherItemIsSelected = otherItem.Value.Contains(otherSelectedValue);
                            // Example: for rule {Paper: [Glossy], Finish: [Laminated]},
                            // Paper=Glossy is rejected while Finish=Matte is selected. Paper=Matte
                            // is rejected while Finish=Laminated is selected.
                            if ((isSelected && otherItemIsSelected == false) || (isSelected == false && otherItemIsSelected))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
        }

        // The map and the page range come from the selection before the candidate is applied. The
        // page range sums MinQuantity and MaxQuantity over all logical page definitions.
        var map = ProductOptionMap.From(selectedOptionsContext);
        var pageRange = GetNumberOfPages(selectedOptionsContext);
        switch (optionKey)
        {
            case "CardOpeningMode":
                // Returns at once for this key, so the trial page check below is skipped and any
                // value is accepted only for folded cards.
                return map.CardType == ProductCardTypeValue.Folded;
            case "BackgroundGroup":
                // With a theme, a background group is refused when the theme lets the user pick
                // backgrounds and has some, or when the value's id is one of the theme's
                // backgrounds. Without a theme the key falls through to the page check.
                if (map.Theme != null)
                {
                    if (map.Theme.CanSelectBackground())
                    {
                        if (map.Theme.Backgrounds.Count > 0)
                        {
                            return false;
                        }
                    }

                    if (map.Theme.Backgrounds.Select(x => x.Id).Contains(value.Id))
                    {
                        return false;
                    }
                }

                break;
            case "SheetBackground":
                // A sheet background must come from the chosen background group if there is one,
                // otherwise from the theme. In either case the source must allow background
                // selection; with neither, any value reaches the page check.
                if (map.BackgroundGroup != null)
                {
                    if (map.BackgroundGroup.CanSelectBackground() == false)
                    {
                        return false;
                    }

                    if (map.BackgroundGroup.Backgrounds.Select(x => x.Id).Contains(value.Id) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    if (map.Theme != null)
                    {
                        if (map.Theme.CanSelectBackground() == false)
                        {
                            return false;
                        }

                        if (map.Theme.Backgrounds.Select(x => x.Id).Contains(value.Id) == false)
                        {
                            return false;
                        }
                    }
                }

                break;
            case "PageLayout":
                // A page layout is offered only when the summed maximum page quantity is at most
                // 1, that is for single-page products.
                if (pageRange.max > 1)
                {
                    return false;
                }

                break;
        }

        // The selection is copied so the caller's selection stays unchanged. The candidate is then
        // set on the copy, and the value is accepted only if the trial selection still produces at
        // least one logical page.
        var newOptions = new SelectedOptions();
        foreach (var item in selectedOptionsContext.SelectedOptions)
        {
            newOptions[item.Key] = item.Value;
        }

        newOptions[optionKey] = value.Id;

        var newContext = new SelectedOptionsContext
        {
            SelectedOptions = newOptions,
            OutputProfileAvailability = selectedOptionsContext.OutputProfileAvailability,
            ProductOptions = selectedOptionsContext.ProductOptions,
            ProductConfiguration = selectedOptionsContext.ProductConfiguration
        };

        var pages = GetLogicalPages(newContext);
        return pages.Count > 0;
    }

    /// <summary>
    /// Passes empty selected and desired options, so each option starts from a configuration
    /// default or a value marked IsDefault, and falls back to the first allowed value. Every combo
    /// with a key is copied into the result, even when its settled value is null.
    /// </summary>
    public SelectedOptions CreateProductOptions(OutputProfileAvailability availability, ProductConfiguration configuration, Dictionary<string, ProductOptionType> productOptions)
    {
        var resultOptions = new SelectedOptions();
        var desiredOptions = new SelectedOptions();

        var combos = GetCombos(
            new PossibleOptionsWithDetailsContext
            {
                OutputProfileAvailability = availability,
                ProductConfiguration = configuration,
                ProductOptions = productOptions
            },
            resultOptions,
            desiredOptions);

        foreach (var thisCombo in combos)
        {
            if (thisCombo.OptionKey.HasContent())
            {
                resultOptions[thisCombo.OptionKey] = thisCombo.SelectedValue;
            }
        }

        return resultOptions;
    }

    /// <summary>
    /// Builds one combo per configured option key, listing the allowed values in display order and
    /// the value that ends up selected. Results are cached by a hash of the online printer rules
    /// and both option sets.
    /// </summary>
    public List<Combo> GetCombos(PossibleOptionsWithDetailsContext context, SelectedOptions selectedOptions, SelectedOptions desiredOptions)
    {
        // The hash text lists each online printer rule's DebuggerDisplay, then the selected and
        // desired options, one per line. Equal inputs therefore map to the same cache entry.
        var hashBuilder = new StringBuilder();
        if (context?.OutputProfileAvailability is not null)
        {
            context.OutputProfileAvailability?.OnlinePrinters?.SelectMany(x => x.Rules).ForEach(x => hashBuilder.AppendLine(x.DebuggerDisplay));
        }

        hashBuilder.AppendLine(selectedOptions.DebuggerDisplay);
        hashBuilder.AppendLine(desiredOptions.DebuggerDisplay);

        var hash = StringUtils.Hash(hashBuilder.ToString()).ToString();

        if (getCombosCache.TryGet(hash, out var result))
        {
            return result;
        }

        var combos = new List<Combo>();

        // Collects the settled value of each option in AllOptions order. Each option is filtered
        // against the options settled before it only, so order matters. With [Format, Paper],
        // Paper's values are checked with Format already chosen, but Format is checked without
        // Paper.
        SelectedOptions newSelectedOptions = new();

        foreach (var thisOptionKey in Configuration.AllOptions)
        {
            if (string.IsNullOrEmpty(thisOptionKey))
            {
                continue;
            }

            var combo = new Combo();

            combo.OptionKey = thisOptionKey;
            combos.Add(combo);

            // Starting value precedence: the caller's selection, then desired options, then the
            // configuration's DefaultOptions, then the first value flagged IsDefault. If none
            // applies, SelectedValue keeps its initial value. Reaching the last branch requires
            // the key to exist in ProductOptions, because the dictionary indexer throws otherwise.
            if (selectedOptions.ContainsKey(thisOptionKey))
            {
                combo.SelectedValue = selectedOptions[thisOptionKey];
            }
            else if (desiredOptions.ContainsKey(thisOptionKey))
            {
                combo.SelectedValue = desiredOptions[thisOptionKey];
            }
            else if (context.ProductConfiguration.DefaultOptions.ContainsKey(thisOptionKey))
            {
                combo.SelectedValue = context.ProductConfiguration.DefaultOptions[thisOptionKey];
            }
            else if (context.ProductOptions[thisOptionKey].Values.Any(x => x.IsDefault))
            {
                combo.SelectedValue = context.ProductOptions[thisOptionKey].Values.First(x => x.IsDefault).Id;
            }

            var selectedOptionsContext = new SelectedOptionsContext
            {
                SelectedOptions = newSelectedOptions,
                OutputProfileAvailability = context.OutputProfileAvailability,
                ProductConfiguration = context.ProductConfiguration,
                ProductOptions = context.ProductOptions
            };

            // When the page possibilities do not mention this key, the combo stays in the list
            // with no values and nothing is added to the settled options for it.
            var possibleOptions = GetPossibleOptions(selectedOptionsContext);
            if (possibleOptions.ContainsKey(thisOptionKey))
            {
                // Keeps only candidates that the configuration also lists as available for this
                // key. The key must exist in AvailableOptions, or the indexer throws.
                var x = possibleOptions[thisOptionKey].Where(item => context.ProductConfiguration.AvailableOptions[thisOptionKey].Contains(item)).ToList();

                // Options whose values are all always accepted skip both filters. Otherwise each
                // candidate must pass AcceptOption, and its option map must be applicable to every
                // logical page built from the options settled so far.
                if (!context.ProductOptions[thisOptionKey].AllAlwaysAccepted)
                {
                    x = x.Where(x =>
                    {
                        return AcceptOption(
                            new SelectedOptionsContext
                            {
                                SelectedOptions = newSelectedOptions,
                                OutputProfileAvailability = context.OutputProfileAvailability,
                                ProductConfiguration = context.ProductConfiguration,
                                ProductOptions = context.ProductOptions
                            },
                            thisOptionKey,
                            context.ProductOptions[thisOptionKey].Values.FirstOrDefault(xOptionId => xOptionId.Id == x));
                    }).ToList();

                    // The logical pages are built once from the settled options, before the
                    // candidate is added, and each candidate is then tested against that same page
                    // list.
                    var lPages = GetLogicalPages(selectedOptionsContext);
                    x = x.Where(x =>
                    {
                        // The settled options are deep-cloned per candidate so that trying one
                        // value never leaks into the next candidate or into the settled selection.
                        var nop = newSelectedOptions.DeepClone();
                        nop[thisOptionKey] = x;

                        var nopContext = new SelectedOptionsContext
                        {
                            SelectedOptions = nop,
                            OutputProfileAvailability = context.OutputProfileAvailability,
                            ProductConfiguration = context.ProductConfiguration,
                            ProductOptions = context.ProductOptions
                        };

                        var map = ProductOptionMap.From(nopContext);
                        return lPages.All(a => map.IsApplicableTo(this, a));
                    }).ToList();
                }

                var possibleOptionsCtx = x.Select(a => context.ProductOptions[thisOptionKey].Values.First(a_x => a_x.Id == a));
                // Values are sorted by Position, with ties broken by natural order of Id, so "2"
                // comes before "10". Values flagged HasEmptyTitle get an empty title, and others
                // fall back to their Id when the title is empty.
                foreach (var thisOption in possibleOptionsCtx.OrderBy(x => x.Position).ThenBy(x => x.Id, new NaturalOrderComparer()).ToList())
                {
                    combo.OptionValues.Add(
                        new ComboOptionValue
                        {
                            Id = thisOption.Id,
                            Title = thisOption.HasEmptyTitle ? string.Empty : thisOption.GetTitle().OrDefault(thisOption.Id),
                            Description = thisOption.Description
                        });
                }

                // When the starting value is not offered, the first offered value flagged
                // IsDefault wins, matched by id ignoring case. Failing that, the first offered
                // value is used, and the value becomes null when nothing is offered.
                if (!combo.OptionValues.Select(x => x.Id).Contains(combo.SelectedValue))
                {
                    string? newSelectedValue = null;
                    foreach (var thisOptionValue in combo.OptionValues)
                    {
                        var foundOptionValue = context.ProductOptions[thisOptionKey].Values.FirstOrDefault(x => x.Id.SafeEquals(thisOptionValue.Id, StringComparison.OrdinalIgnoreCase));
                        if (foundOptionValue?.IsDefault == true)
                        {
                            newSelectedValue = foundOptionValue.Id;
                            break;
                        }
                    }

                    if (newSelectedValue == null)
                    {
                        newSelectedValue = combo.OptionValues.Select(x => x.Id).FirstOrDefault();
                    }

                    combo.SelectedValue = newSelectedValue;
                }

                // Recording the settled value here lets every later option in AllOptions be
                // filtered against it.
                newSelectedOptions[thisOptionKey] = combo.SelectedValue;
            }
        }

        getCombosCache.Set(hash, combos);

        return combos;
    }

    /// <summary>
    /// The page count comes from the selection's NumberOfPages option through the option map.
    /// </summary>
    public List<LogicalPage> GetLogicalPages(SelectedOptionsContext selectedOptionsContext)
    {
        var map = ProductOptionMap.From(selectedOptionsContext);
        return GetLogicalPagesByNumberOfPages(selectedOptionsContext, map.NumberOfPages);
    }

    /// <summary>
    /// Expands the logical page definitions into concrete pages and pairs each with the output
    /// sheet of its physical page type. The result is empty when any page's physical type has no
    /// page possibility.
    /// </summary>
    public List<LogicalPage> GetLogicalPagesByNumberOfPages(SelectedOptionsContext selectedOptionsContext, int numberOfPages)
    {
        var result = new List<LogicalPage>();

        var definitions = GetLogicalPageDefinitions(selectedOptionsContext).ToList();
        var pDefinitions = GetPhysicalPageDefinitions(selectedOptionsContext).ToList();
        var possibilities = GetPagePossibilities(selectedOptionsContext, false);

        var definitionsWithCount = new List<LogicalPageDefinition>();
        // With a positive count, DistributeWithinRanges splits it over the definitions' quantity
        // ranges, and each definition is repeated its share in definition order. For example,
        // shares of 1 and 23 give one Cover entry followed by 23 Inner entries. With zero or less,
        // each definition appears once.
        if (numberOfPages > 0)
        {
            var ranges = new List<(int minQuantity, int maxQuantity)>();
            foreach (var lPageDefinition in definitions)
            {
                ranges.Add((lPageDefinition.MinQuantity, lPageDefinition.MaxQuantity));
            }

            var newCounts = DistributeWithinRanges(ranges, numberOfPages);

            for (var i = 0; i < definitions.Count; i++)
            {
                var definition = definitions[i];
                var count = newCounts[i];

                definitionsWithCount.AddRange(Enumerable.Repeat(definition, count));
            }
        }
        else
        {
            definitionsWithCount.AddRange(definitions);
        }

        foreach (var lPageDefinition in definitionsWithCount)
        {
            // First throws when no physical page layout accepts the logical page type, so every
            // logical type needs a physical definition that contains it.
            var pPageDefinition = pDefinitions.First(x => x.Layout.ContainsLogicalPageType(lPageDefinition.LogicalPageType));

            var possibility = possibilities.FirstOrDefault(x => x.PhysicalPageType.SafeEquals(pPageDefinition.PhysicalPageType));
            // A page whose possibility exists but yields no sheet is left out silently. A missing
            // possibility instead discards every page built so far.
            if (possibility != null)
            {
                var userOption = possibility.OutputProfile.GetSheetByOptions(possibility.OutputProfileOptions);
                if (userOption != null)
                {
                    // A possibility without a fixed orientation is treated as portrait here and
                    // marks the page as able to change orientation.
                    var flexyDetails = pPageDefinition.Layout.GetLogicalPageDetails(lPageDefinition.LogicalPageType, userOption, possibility.IsLandscapeOrientation ?? false);
                    result.Add(new()
                    {
                        DpiX = userOption.DpiX,
                        DpiY = userOption.DpiY,
                        PageDefinition = lPageDefinition,
                        FixedSide = flexyDetails.FixedSide,
                        MinLength = flexyDetails.MinLength,
                        MaxLength = flexyDetails.MaxLength,
                        OutputProfileSuggestedQuantityMultiply = userOption.SuggestedQuantityMultiply,
                        FixedSideCreaseLines = flexyDetails.FixedSideCreaseLines,
                        VariableSideCreaseLines = flexyDetails.VariableSideCreaseLines,
                        CanChangeOrientation = possibility.IsLandscapeOrientation == null
                    });
                }
            }
            else
            {
                return [];
            }
        }

        return result;
    }

    /// <summary>
    /// Sums the quantity ranges of all definitions. For example, Cover (1,1) and Inner (20,100)
    /// give (21,101).
    /// </summary>
    public (int min, int max) GetNumberOfPages(SelectedOptionsContext selectedOptionsContext)
    {
        var definitions = GetLogicalPageDefinitions(selectedOptionsContext).ToList();
        var (min, max) = (0, 0);
        definitions.ForEach(x =>
        {
            min += x.MinQuantity;
            max += x.MaxQuantity;
        });

        return (min, max);
    }

    /// <summary>
    /// Yields each page count whose photo range includes the given number of files, with both ends
    /// inclusive.
    /// </summary>
    public IEnumerable<int> GetNumberOfPagesBySelectedFiles(SelectedOptionsContext selectedOptionsContext, int numberOfSelectedFiles)
    {
        foreach (var details in GetNumberOfPagesPossibilities(selectedOptionsContext))
        {
            if (numberOfSelectedFiles >= details.MinPhotos && numberOfSelectedFiles <= details.MaxPhotos)
            {
                yield return details.Pages;
            }
        }
    }

    /// <summary>
    /// Builds the page list for every count in the photo book page range, or once with count zero
    /// when there is no range. It yields the photo range for each list whose page count is a
    /// multiple of the step. Evaluation is deferred, so each enumeration rebuilds all pages.
    /// </summary>
    public IEnumerable<ProductCreationDetails> GetNumberOfPagesPossibilities(SelectedOptionsContext selectedOptionsContext)
    {
        var map = ProductOptionMap.From(selectedOptionsContext);
        var pageRange = map.PhotoBookPageRange;

        var definitions = GetLogicalPageDefinitions(selectedOptionsContext).ToList();
        var lPages = new List<List<LogicalPage>>();
        if (pageRange is not null)
        {
            for (var x = pageRange.Min; x <= pageRange.Max; x++)
            {
                lPages.Add(GetLogicalPagesByNumberOfPages(selectedOptionsContext, x));
            }
        }
        else
        {
            lPages.Add(GetLogicalPagesByNumberOfPages(selectedOptionsContext, 0));
        }

        var minMaxPerLogicalPageType = new Dictionary<string, (int, int)>();
        if (map.Theme is not null)
        {
            foreach (var lPageDefinition in definitions)
            {
                // A theme narrows photos per logical page type to what its layouts hold. For
                // example, layouts taking (1,2) and (3,4) images give (1,4), and a definition
                // allowing (2,3) narrows that to (2,3).
                var pageDetails = map.Theme.GetPageDetails(lPageDefinition.LogicalPageType);
                var lMin = int.MaxValue;
                var lMax = 0;
                foreach (var layout in pageDetails.PageLayouts.Select(x => x.GetMinMaxUserImages()))
                {
                    lMin = Math.Min(lMin, layout.Item1);
                    lMax = Math.Max(lMax, layout.Item2);
                }

                lMin = Math.Max(lMin, lPageDefinition.MinPhotos);
                lMax = Math.Min(lMax, lPageDefinition.MaxPhotos);

                minMaxPerLogicalPageType[lPageDefinition.LogicalPageType] = (lMin, lMax);
            }
        }

        foreach (var thisLPages in lPages)
        {
            var (min, max) = (0, 0);
            // The count is the number of logical pages actually built, which can differ from the
            // requested count when pages were skipped. With step 2 and lists of 20, 21 and 22
            // pages, only 20 and 22 are yielded.
            var pages = thisLPages.Where(x => true).Count();

            if (pageRange is null || pages % pageRange.Step == 0)
            {
                foreach (var lPage in thisLPages)
                {
                    // The themed ranges are used when present. Every built page's type comes from
                    // the same definitions, so the lookup finds it.
                    if (minMaxPerLogicalPageType.Count > 0)
                    {
                        min += minMaxPerLogicalPageType[lPage.PageDefinition.LogicalPageType].Item1;
                        max += minMaxPerLogicalPageType[lPage.PageDefinition.LogicalPageType].Item2;
                    }
                    else
                    {
                        min += lPage.PageDefinition.MinPhotos;
                        max += lPage.PageDefinition.MaxPhotos;
                    }
                }

                yield return new ProductCreationDetails
                {
                    Pages = pages,
                    MinPhotos = min,
                    MaxPhotos = max
                };
            }
        }
    }

    /// <summary>
    /// Combines all page possibilities. Min is the smallest minimum, max is the largest maximum,
    /// and steps holds every photo count inside each finite range. With no possibilities the result
    /// is (0, int.MaxValue, empty set).
    /// </summary>
    public (int min, int max, HashSet<int> steps) GetNumberOfSelectableFiles(SelectedOptionsContext selectedOptionsContext)
    {
        var list = GetNumberOfPagesPossibilities(selectedOptionsContext).ToList();
        if (list.Any() == false)
        {
            return (0, int.MaxValue, new HashSet<int>());
        }

        var min = list.Min(d => d.MinPhotos);
        var max = list.Max(d => d.MaxPhotos);

        var steps = new HashSet<int>();
        foreach (var details in list)
        {
            // An open-ended range is skipped so the loop stays finite. It still makes max
            // int.MaxValue through the Max above.
            if (details.MaxPhotos != int.MaxValue)
            {
                for (var i = details.MinPhotos; i <= details.MaxPhotos; i++)
                {
                    steps.Add(i);
                }
            }
        }

        return (min, max, steps);
    }

    /// <summary>
    /// Default: a single physical page type named "Page", whose full layout is built with a null
    /// argument.
    /// </summary>
    public virtual IEnumerable<PhysicalPageDefinition> GetPhysicalPageDefinitions(SelectedOptionsContext productOptions)
    {
        yield return new("Page")
        {
            Layout = new PhysicalPageFullLayout(null)
        };
    }

    /// <summary>
    /// Groups flexy pages onto physical sheets in list order, then builds one PhysicalPage per
    /// group from the matching page possibility, with configuration defaults filled in. Groups
    /// whose physical type has no possibility, or no sheet for its options, are left out.
    /// </summary>
    public virtual List<PhysicalPage> GetPhysicalPages(SelectedOptionsContext selectedOptionsContext, List<FlexyPage> flexyPages)
    {
        var pPageDefinitions = GetPhysicalPageDefinitions(selectedOptionsContext);
        var pagePossibilities = GetPagePossibilities(selectedOptionsContext, true);

        var result = new List<PhysicalPage>();
        var physicalPageDefinitionDetail = new List<(PhysicalPageDefinition Item1, List<string?> Item2, List<FlexyPage> Item3)?>();

        // Overrides reorder the caller's list before grouping, because the grouping below follows
        // list order.
        SortFlexyPagesForPhysicalPages(selectedOptionsContext, flexyPages);

        foreach (var flexyPage in flexyPages)
        {
            // Each group keeps a list of its unfilled logical slots. A page joins the first group
            // with a free slot of its own type, else the first group with a null slot that takes
            // any type. Groups are never closed, so a later page can fill an earlier sheet.
            var result2 = physicalPageDefinitionDetail.FirstOrDefault(x => x.Value.Item2.Contains(flexyPage.LogicalPageType));
            result2 ??= physicalPageDefinitionDetail.FirstOrDefault(x => x.Value.Item2.Contains(null));

            if (result2 is null)
            {
                // No group had room, so a new group starts from the first physical definition
                // whose layout contains this page's type. First throws when none does.
                var physicalPageDefinition = pPageDefinitions.First(pd => pd.Layout.ContainsLogicalPageType(flexyPage.LogicalPageType));
                result2 = (physicalPageDefinition, physicalPageDefinition.Layout.GetLogicalPageTypes(), new List<FlexyPage>());
                physicalPageDefinitionDetail.Add(result2);
            }

            // Filling removes one slot. With slots [Left, Right], pages Left, Right, Left give one
            // full sheet and start a second for the last page.
            if (result2.Value.Item2.Contains(flexyPage.LogicalPageType))
            {
                result2.Value.Item2.Remove(flexyPage.LogicalPageType);
            }
            else
            {
                result2.Value.Item2.Remove(null);
            }

            result2.Value.Item3.Add(flexyPage);
        }

        foreach (var detail in physicalPageDefinitionDetail)
        {
            var physicalPageDefinition = detail.Value.Item1;
            var thisOutputProfileRule = pagePossibilities.FirstOrDefault(p => p.PhysicalPageType.SafeEquals(physicalPageDefinition.PhysicalPageType));

            if (thisOutputProfileRule != null)
            {
                var availableOutputSheet = thisOutputProfileRule.OutputProfile.GetSheetByOptions(thisOutputProfileRule.OutputProfileOptions);
                if (availableOutputSheet != null)
                {
                    var firstFlexyPage = detail.Value.Item3.First();
                    // The sheet size comes from the first page in the group, its logical type and
                    // its width and height. The layout items are placed within that size.
                    var physicalPageDefinitionSize = physicalPageDefinition.Layout.GetPhysicalPageSize(firstFlexyPage.LogicalPageType, new(firstFlexyPage.Width, firstFlexyPage.Height));
                    var items = physicalPageDefinition.Layout.GetItems(new(physicalPageDefinitionSize.Width, physicalPageDefinitionSize.Height)).ToList();

                    var physicalPage = new PhysicalPage
                    {
                        DpiX = availableOutputSheet.DpiX,
                        DpiY = availableOutputSheet.DpiY,
                        OutputProfile = thisOutputProfileRule.OutputProfile,
                        OutputProfileOptions = thisOutputProfileRule.OutputProfileOptions.ToImmutableDictionary(),
                        Width = physicalPageDefinitionSize.Width,
                        Height = physicalPageDefinitionSize.Height,
                        LayoutItems = items.ToImmutableList(),
                        FlexyPages = detail.Value.Item3.ToImmutableList()
                    };

                    result.Add(physicalPage);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Merges the product options of every page possibility for the current selection, without
    /// filling in configuration defaults.
    /// </summary>
    public PossibleOptions GetPossibleOptions(SelectedOptionsContext selectedOptionsContext)
    {
        var possibilities = new PossibleOptions();

        foreach (var outputProfilePossibility in GetPagePossibilities(selectedOptionsContext, false))
        {
            possibilities.Merge(outputProfilePossibility.ProductOptions);
        }

        return possibilities;
    }

    public abstract IEnumerable<LogicalPageDefinition> GetLogicalPageDefinitions(SelectedOptionsContext productOptions);

    public void GetPreviewSheets()
    {
    }

    /// <summary>
    /// Default: one spread per page, titled "1", "2" and so on in page order.
    /// </summary>
    public virtual IEnumerable<ProductSpread> GetSpreads(SelectedOptionsContext selectedOptionsContext, List<string> pages)
    {
        var index = 0;
        foreach (var page in pages)
        {
            yield return new()
            {
                Title = (++index).ToString(),
                Pages = [page]
            };
        }
    }

    /// <summary>
    /// Starts from the first logical page's suggested multiple, doubles it when PrintSides is
    /// Duplex, divides by the page count with integer division, and never returns less than 1. For
    /// example, 4 doubled to 8 over 3 pages gives 2. With no pages it returns 1.
    /// </summary>
    public int GetSuggestedQuantityMultiply(SelectedOptionsContext selectedOptionsContext)
    {
        var pages = GetLogicalPages(selectedOptionsContext);
        if (pages.Count > 0)
        {
            var multiply = pages.First().OutputProfileSuggestedQuantityMultiply;

            if (selectedOptionsContext.SelectedOptions.TryGetValue("PrintSides", out var printSides) && printSides.SafeEquals("Duplex"))
            {
                multiply *= 2;
            }

            return Math.Max(1, multiply / pages.Count);
        }

        return 1;
    }

    /// <summary>
    /// Translates each wanted option's value through the key optionKey.value.Name, falling back to
    /// the raw value, and joins the results with spaces. Options absent from the dictionary are
    /// skipped, giving an empty string when none are present.
    /// </summary>
    public string? GetVariantName(IDictionary<string, string> options, IEnumerable<string>? wantedOptions = null)
    {
        var translationService = ServiceLocator.GetService<TranslationService>();

        var result = new List<string>();

        // Without an explicit list, the configuration's OrderLineOptions decide which options
        // appear and in what order.
        wantedOptions ??= Configuration.OrderLineOptions;

        foreach (var optionKey in wantedOptions)
        {
            if (options.TryGetValue(optionKey, out var optionValue))
            {
                var translatedOptionValue = translationService.Get(new(optionKey + "." + optionValue + ".Name") { DefaultValue = optionValue }).OrDefault(optionValue);
                result.Add(translatedOptionValue);
            }
        }

        return string.Join(" ", result);
    }

    /// <summary>
    /// True when any logical page definition allows a range of quantities rather than one fixed
    /// count.
    /// </summary>
    public bool HasVariablePages(SelectedOptionsContext productOptions)
    {
        return GetLogicalPageDefinitions(productOptions).Any(x => x.MinQuantity != x.MaxQuantity);
    }

    public virtual bool PrintInReverseOrder() => false;

    /// <summary>
    /// Tries every combination of page orientation, content orientation and candidate layout, keeps
    /// each candidate page whose content fits, and returns the highest-scoring one. The result is
    /// null when the logical page is null or no combination fits.
    /// </summary>
    protected static FlexyPage? BuildFlexyPage(LogicalPage lPage, BuildFlexyPageArgs args)
    {
        // Sides no longer than the fixed side are candidates, and the longest of them is matched
        // to the fixed side. The other side is clamped to the min and max length, giving 0 when
        // neither side fits or the other side is not positive. Example: fixed 1000, target 800 x
        // 1500, range 500 to 1200 gives 1200.
        double GetVariableLength(double fixedSide, double minLength, double maxLength, Size targetSize)
        {
            var sidesOrderedDesc = new[] { targetSize.Width, targetSize.Height }.Where(x => fixedSide >= x).OrderByDescending(x => x);

            if (sidesOrderedDesc.HasContent())
            {
                var varSide = targetSize.Width == sidesOrderedDesc.First() ? targetSize.Height : targetSize.Width;
                if (varSide > 0)
                {
                    return Math.Min(Math.Max(varSide, minLength), maxLength);
                }
            }

            return 0;
        }

        if (lPage == null) return null;

        // Auto expands to both Horizontal and Vertical, so each orientation key adds one or two
        // choices to the combinations.
        var options = new Dictionary<string, List<object>>
        {
            {
                "Orientation",
                args.Orientation != ProductOrientationValue.Auto ? new List<object> { args.Orientation } : new List<object> { ProductOrientationValue.Horizontal, ProductOrientationValue.Vertical }
            },
            {
                "ContentOrientation",
                args.ContentOrientation != ProductOrientationValue.Auto ? new List<object> { args.ContentOrientation } : new List<object> { ProductOrientationValue.Horizontal, ProductOrientationValue.Vertical }
            },
            {
                "PageLayout", ((Func<List<object>>)(() =>
                {
                    var layouts = new List<ProductPageLayout?>();

                    // With a theme, the type's default layout is used when set, and Single throws
                    // unless exactly one layout has that id. Otherwise, with a desired content
                    // size, only layouts with at most one item size qualify, else all layouts.
                    // Without a theme or without layout application, a full-content layout is
                    // used.
                    if (args.ApplyLayout)
                    {
                        if (args.Theme is not null)
                        {
                            var details = args.Theme.GetPageDetails(lPage.PageDefinition.LogicalPageType);
                            if (details.DefaultPageLayoutId.HasContent())
                            {
                                layouts.Add(details.PageLayouts.Single(x => x.Id == details.DefaultPageLayoutId));
                            }
                            else if (args.DesiredContentSize is not null)
                            {
                                layouts.AddRange(details.PageLayouts.Where(x => CommonUtils.Use(x.GetItemSizes(), a => a is null || a.Count == 1)));
                            }
                            else
                            {
                                layouts.AddRange(details.PageLayouts);
                            }
                        }
                        else
                        {
                            layouts.Add(new FullContentPageLayout(String.Empty));
                        }
                    }
                    else
                    {
                        layouts.Add(new FullContentPageLayout(String.Empty));
                    }

                    // An empty layout list becomes a single null entry so the other combinations
                    // are still tried without a layout.
                    return layouts.Count > 0 ? layouts.OfType<object>().ToList() : new List<object> { null! };
                }))()
            }
        };

        var combinations = options.EnumerateCombinations();

        var thisResult = new List<(double score, FlexyPage page)>();

        foreach (var option in combinations)
        {
            var orientation = (ProductOrientationValue)option["Orientation"];
            var contentOrientation = (ProductOrientationValue)option["ContentOrientation"];
            var thisPageLayout = (ProductPageLayout?)option["PageLayout"];

            // Padding, binding margin and safe margin are converted to pixels at the page DPI.
            // Each falls back to a new ProductThickness when absent.
            var idealmargin = args.SheetPadding?.ToPixels(lPage.DpiX, lPage.DpiY) ?? new ProductThickness(string.Empty);
            // The page starts at its largest size, the fixed side by the maximum length, turned to
            // the tried orientation.
            var availableSize = ForceOrientation(new Size(lPage.FixedSide, lPage.MaxLength), orientation);

            var forceSize = args.BindingMargin?.ToPixels(lPage.DpiX, lPage.DpiY) ?? new ProductThickness(string.Empty);

            var safeMargin = args.SafeMargin?.ToPixels(lPage.DpiX, lPage.DpiY) ?? new ProductThickness(string.Empty);

            // Binding and crease lines are offsets from the top or left edge. A bottom or right
            // thickness is measured back from the far edge, so height 3000 with top 50 and bottom
            // 80 gives lines at 50 and 2920. Zero thicknesses add no line.
            var horizontalBindingLines = new List<double>();
            if (forceSize.Top > 0)
            {
                horizontalBindingLines.Add(forceSize.Top);
            }

            if (forceSize.Bottom > 0)
            {
                horizontalBindingLines.Add(availableSize.Height - forceSize.Bottom);
            }

            var verticalBindingLines = new List<double>();
            if (forceSize.Left > 0)
            {
                verticalBindingLines.Add(forceSize.Left);
            }

            if (forceSize.Right > 0)
            {
                verticalBindingLines.Add(availableSize.Width - forceSize.Right);
            }

            var horizontalCreaseLines = new List<double>();
            foreach (var item in args.HorizontalCreaseLines.Select(x => x.ToPixels(lPage.DpiX, lPage.DpiY) ?? new ProductThickness(string.Empty)))
            {
                if (item.Top > 0)
                {
                    horizontalCreaseLines.Add(item.Top);
                }

                if (item.Bottom > 0)
                {
                    horizontalCreaseLines.Add(availableSize.Height - item.Bottom);
                }
            }

            var verticalCreaseLines = new List<double>();
            foreach (var item in args.VerticalCreaseLines.Select(x => x.ToPixels(lPage.DpiX, lPage.DpiY) ?? new ProductThickness(string.Empty)))
            {
                if (item.Left > 0)
                {
                    verticalCreaseLines.Add(item.Left);
                }

                if (item.Right > 0)
                {
                    verticalCreaseLines.Add(availableSize.Width - item.Right);
                }
            }

            horizontalBindingLines.Sort();
            verticalBindingLines.Sort();
            horizontalCreaseLines.Sort();
            verticalCreaseLines.Sort();

            Rect sheetRect = new(0, 0, availableSize.Width, availableSize.Height);

            // A CenteredTrifold sheet with exactly two vertical creases keeps content on the
            // middle panel. With creases at 1000 and 2000 on a width of 3000, the sheet rectangle
            // spans x 1000 to 2000, adding 1000 pixels to both side margins.
            if (args.SheetLayout != null)
            {
                if (args.SheetLayout.Id.SafeEquals("CenteredTrifold") && verticalCreaseLines.Count == 2)
                {
                    sheetRect = new Rect(verticalCreaseLines[0], 0, verticalCreaseLines[1] - verticalCreaseLines[0], availableSize.Height);
                }
            }

            // Each margin adds the padding, the binding thickness and the space cut off by the
            // sheet rectangle on that side.
            var margin = new ProductThickness(string.Empty)
            {
                Unit = ProductUnitOfMeasure.Pixels,
                Top = idealmargin.Top + forceSize.Top + sheetRect.Y,
                Left = idealmargin.Left + forceSize.Left + sheetRect.X,
                Right = idealmargin.Right + forceSize.Right + (availableSize.Width - sheetRect.Width - sheetRect.X),
                Bottom = idealmargin.Bottom + forceSize.Bottom + (availableSize.Height - sheetRect.Height - sheetRect.Y)
            };

            var marginX = margin.Left + margin.Right;
            var marginY = margin.Top + margin.Bottom;

            var assignableSize = new Size(availableSize.Width - marginX, availableSize.Height - marginY);

            // Combinations leaving no positive room inside the margins produce no page.
            if (assignableSize.Width > 0 && assignableSize.Height > 0)
            {
                Size desiredContentSize = assignableSize;
                var forceContentSize = false;

                // A content format is turned to the tried content orientation, and it or a fixed
                // content size forces the content size. Otherwise the content fills the room
                // inside the margins.
                if (args.ContentFormat is not null && args.ContentFormat.Width > 0 && args.ContentFormat.Height > 0)
                {
                    desiredContentSize = ForceOrientation(args.ContentFormat.ToPixels(lPage.DpiX, lPage.DpiY), contentOrientation);
                    forceContentSize = true;
                }
                else if (args.FixedContentSize != null)
                {
                    desiredContentSize = args.FixedContentSize;
                    forceContentSize = true;
                }

                // For pages of variable length, the target content size is taken from the layout,
                // then the desired content size, then the room inside the margins. The page length
                // is then derived from that size plus the margins.
                if (lPage.MinLength != lPage.MaxLength)
                {
                    var size = desiredContentSize;
                    if (!forceContentSize)
                    {
                        if (thisPageLayout != null)
                        {
                            size = thisPageLayout.GetSize();

                            if (size is not null)
                            {
                                // A layout whose shape disagrees with the tried content
                                // orientation is skipped for this combination.
                                if (size.IsHorizontal && contentOrientation == ProductOrientationValue.Vertical ||
                                    size.IsVertical && contentOrientation == ProductOrientationValue.Horizontal)
                                {
                                    continue;
                                }
                            }
                        }

                        if (size is null && args.DesiredContentSize is not null)
                        {
                            size = args.DesiredContentSize;
                        }

                        if (size is null)
                        {
                            size = desiredContentSize;
                        }
                        else
                        {
                            size = desiredContentSize.Inner(size);
                        }
                    }

                    var unknownSideLen = GetVariableLength(lPage.FixedSide, lPage.MinLength, lPage.MaxLength, new Size(size.Width + marginX, size.Height + marginY));

                    // No usable length means this combination cannot hold the content.
                    if (unknownSideLen == 0)
                    {
                        continue;
                    }

                    // The page is rebuilt at the derived length, and unforced content again fills
                    // the room inside the margins.
                    availableSize = ForceOrientation(new Size(lPage.FixedSide, unknownSideLen), orientation);

                    assignableSize = new Size(availableSize.Width - marginX, availableSize.Height - marginY);
                    if (!forceContentSize)
                    {
                        desiredContentSize = assignableSize;
                    }
                }

                // The content must fit inside the margins, and the final page shape must agree
                // with the tried page orientation.
                if (assignableSize.Contains(desiredContentSize))
                {
                    if (availableSize.IsHorizontal && orientation == ProductOrientationValue.Vertical || availableSize.IsVertical && orientation == ProductOrientationValue.Horizontal)
                    {
                        continue;
                    }

                    // Pages without a layout score 0. A layout with a size must have an aspect
                    // ratio similar to the content, and scores the area of the desired content
                    // size fitted to its first item size. A layout without a size scores the area
                    // of the desired size fitted to the content.
                    double orderScore = 0;

                    if (thisPageLayout != null)
                    {
                        var pageLayout = thisPageLayout.GetSize();
                        if (pageLayout is not null)
                        {
                            if (!pageLayout.HasSimilarAspectRatio(desiredContentSize))
                            {
                                continue;
                            }

                            var itemSizes = thisPageLayout.GetItemSizes();
                            if (itemSizes?.First() is not null && args.DesiredContentSize is not null)
                            {
                                var itemSize = args.DesiredContentSize.Inner(itemSizes!.First());
                                orderScore = itemSize.Width * itemSize.Height;
                            }
                        }
                        else if (args.DesiredContentSize is not null)
                        {
                            var itemSize = args.DesiredContentSize.Inner(desiredContentSize);
                            orderScore = itemSize.Width * itemSize.Height;
                        }
                    }

                    // The safe margin becomes a rectangle inset from the page edges, while crease
                    // and binding lines are stored in sorted order.
                    var page = new FlexyPage
                    {
                        LogicalPageType = lPage.PageDefinition.LogicalPageType,
                        Width = availableSize.Width,
                        Height = availableSize.Height,
                        DpiX = lPage.DpiX,
                        DpiY = lPage.DpiY,
                        HorizontalCreaseLines = horizontalCreaseLines,
                        VerticalCreaseLines = verticalCreaseLines,
                        HorizontalBindingLines = horizontalBindingLines,
                        VerticalBindingLines = verticalBindingLines,
                        SafeMargin = new Rect(safeMargin.Left, safeMargin.Top, availableSize.Width - safeMargin.Left - safeMargin.Right, availableSize.Height - safeMargin.Top - safeMargin.Bottom)
                    };

                    // Content is placed at the left or right margin, or centred between the
                    // margins otherwise. Example: width 1000, margins 100 and 100, content 600
                    // gives x = 100 + 400 - 300 = 200.
                    var contentX = args.ContentHorizontalAlignment switch
                    {
                        ProductHorizontalAlignmentValue.Left => margin.Left,
                        ProductHorizontalAlignmentValue.Right => availableSize.Width - margin.Right - desiredContentSize.Width,
                        _ => margin.Left + (availableSize.Width - marginX) / 2.0 - desiredContentSize.Width / 2.0
                    };

                    var contentY = args.ContentVerticalAlignment switch
                    {
                        ProductVerticalAlignmentValue.Top => margin.Top,
                        ProductVerticalAlignmentValue.Bottom => availableSize.Height - margin.Bottom - desiredContentSize.Height,
                        _ => margin.Top + (availableSize.Height - marginY) / 2.0 - desiredContentSize.Height / 2.0
                    };

                    var contentRect = new Rect(contentX, contentY, desiredContentSize.Width, desiredContentSize.Height);
                    page.ContentArea = contentRect;
                    page.LayoutArea = contentRect;
                    page.OriginalLayoutArea = page.LayoutArea;
                    page.BackgroundArea = contentRect;

                    // A sheet background covers the whole page, while a content background covers
                    // only the content rectangle.
                    if (args.SheetBackground != null)
                    {
                        var pageItem = args.SheetBackground.GetPageItem();
                        pageItem.KnownType = FlexyPageItemKnownType.SheetBackground;

                        pageItem.X = 0;
                        pageItem.Y = 0;
                        pageItem.Width = page.Width;
                        pageItem.Height = page.Height;

                        page.Items.Add(pageItem);
                    }

                    if (args.ContentBackground != null)
                    {
                        var pageItem = args.ContentBackground.GetPageItem();
                        pageItem.KnownType = FlexyPageItemKnownType.ContentBackground;

                        pageItem.X = contentRect.X;
                        pageItem.Y = contentRect.Y;
                        pageItem.Width = contentRect.Width;
                        pageItem.Height = contentRect.Height;

                        page.Items.Add(pageItem);
                    }

                    // Layouts are applied with an empty image list, and the applied layout is
                    // recorded on the page.
                    if (args.ApplyLayout)
                    {
                        if (thisPageLayout != null)
                        {
                            thisPageLayout.Apply(page, new ApplyPageLayoutContext(new List<UserImage>()));
                            page.AppliedLayout = thisPageLayout;
                        }
                        else
                        {
                            var layout = new FullContentPageLayout(String.Empty);
                            layout.Apply(page, new ApplyPageLayoutContext(new List<UserImage>()));
                            page.AppliedLayout = layout;
                        }
                    }

                    // Height and margin are converted from millimetres using DpiX for both. The
                    // number sits along the bottom edge, inset by the margin on the left, right
                    // and bottom, and is padded with a space on each side. It is drawn with ZIndex
                    // 1000 and aligned right when requested.
                    if (args.PageNumberYesNo?.IsYes == true)
                    {
                        var pageNumberHeightMM = args.PageNumberHeight.Height;
                        var pageNumberMarginMM = args.PageNumberMargin.Margin;

                        var pageNumberHeightPix = ConversionUtils.MillimetersToPixels(pageNumberHeightMM, lPage.DpiX);
                        var pageNumberMarginPix = ConversionUtils.MillimetersToPixels(pageNumberMarginMM, lPage.DpiX);

                        var textElement = new FlexyText
                        {
                            KnownType = FlexyPageItemKnownType.PageNumber,
                            X = pageNumberMarginPix,
                            Y = page.Height - pageNumberHeightPix - pageNumberMarginPix,
                            Width = page.Width - (pageNumberMarginPix * 2),
                            Height = pageNumberHeightPix,
                            Text = " " + args.PageNumber + " ",
                            Bold = args.PageNumberBold.IsYes,
                            Italics = args.PageNumberItalic.IsYes,
                        };

                        textElement.IsHitTestVisible = false;
                        textElement.TextAlignment = TextAlignment.Left;
                        textElement.Font = args.PageNumberFont?.Font ?? "Roboto";
                        textElement.Color = args.PageNumberForegroundColor.Color;
                        textElement.BackgroundColor = args.PageNumberBackgroundColor.Color;
                        textElement.ZIndex = 1000;

                        var element = textElement;

                        if (args.PageNumberOnRightSide)
                        {
                            element.TextAlignment = TextAlignment.Right;
                        }

                        page.Items.Add(element);
                    }

                    thisResult.Add((orderScore, page));
                }
            }
        }

        // OrderByDescending is stable, so among equal scores the combination tried first wins.
        return thisResult.OrderByDescending(x => x.score).Select(x => x.page).FirstOrDefault();
    }

    /// <summary>
    /// Any value other than Horizontal, Auto included, yields the vertical form of the size.
    /// </summary>
    protected static Size ForceOrientation(Size size, ProductOrientationValue orientation)
    {
        return orientation == ProductOrientationValue.Horizontal ? size.ToHorizontal() : size.ToVertical();
    }

    /// <summary>
    /// Pairs new and existing pages by index, and Zip stops at the shorter list. A page keeps the
    /// background recorded on its existing counterpart. Otherwise it takes the next background in
    /// turn, drawn from all theme backgrounds in UseAllBackgrounds mode or else from the selected
    /// sheet background.
    /// </summary>
    protected void ApplyBackgrounds(ProductOptionMap map, List<FlexyPage> newPages, List<FlexyPage> existingPages)
    {
        var idx = 0;
        var backgrounds = new List<ProductBackground>();

        if (map.Theme != null && map.Theme.BackgroundMode == ProductThemeBackgroundMode.UseAllBackgrounds)
        {
            backgrounds.AddRange(map.Theme.Backgrounds);
        }

        if (backgrounds.Count == 0)
        {
            if (map.SheetBackground != null)
            {
                backgrounds.Add(map.SheetBackground);
            }
        }

        foreach (var pair in newPages.Zip(existingPages))
        {
            var newPage = pair.First;
            var oldPage = pair.Second;

            if (oldPage?.AppliedBackground is not null)
            {
                newPage.ApplyBackground(oldPage.AppliedBackground, FlexyPageItemKnownType.SheetBackground);
            }
            else if (backgrounds.Count > 0)
            {
                newPage.ApplyBackground(backgrounds[idx].GetPageItem(), FlexyPageItemKnownType.SheetBackground);
                // A background applied by cycling is not recorded as AppliedBackground, so only
                // carried-over backgrounds are passed on by a later call.
                newPage.AppliedBackground = null;
            }

            // The index advances for every pair, including pages that kept their old background.
            // With two backgrounds, pages 0, 1 and 2 would get backgrounds 0, 1 and 0.
            idx++;
            if (idx == backgrounds.Count)
            {
                idx = 0;
            }
        }
    }

    /// <summary>
    /// Default: every option key is supported, so AcceptOption rejects no key by support alone.
    /// </summary>
    protected virtual bool IsOptionSupported(string optionKey)
    {
        return true;
    }

    protected virtual void SortFlexyPagesForPhysicalPages(SelectedOptionsContext selectedOptionsContext, List<FlexyPage> flexyPages)
    {
        /* Default is no sorting */
    }

    /// <summary>
    /// For each physical page definition, output profile rule and output profile that match the
    /// selection, it searches for an output sheet and records one possibility. A possibility holds
    /// the product options it permits, the profile, the page type, the sheet options and the
    /// orientation. With useDefaults, missing selections are filled from the configuration's
    /// DefaultOptions first.
    /// </summary>
    private List<ProductPagePossibility> GetPagePossibilities(SelectedOptionsContext selectedOptionsContext, bool useDefaults)
    {
        var result = new List<ProductPagePossibility>();

        var selectedOptions = new SelectedOptions();
        foreach (var option in selectedOptionsContext.SelectedOptions)
        {
            selectedOptions[option.Key] = option.Value;
        }

        if (useDefaults)
        {
            foreach (var option in selectedOptionsContext.ProductConfiguration.DefaultOptions)
            {
                if (!selectedOptions.ContainsKey(option.Key))
                {
                    selectedOptions[option.Key] = option.Value;
                }
            }
        }

        var productConfiguration = selectedOptionsContext.ProductConfiguration;

        var availability = selectedOptionsContext.OutputProfileAvailability;

        foreach (var pPageDefinition in GetPhysicalPageDefinitions(selectedOptionsContext))
        {
            foreach (var outputProfileRule in OutputProfileRules)
            {
                // A rule counts only when its product options fit the configuration's available
                // options and accept the selection. It also needs no page type list, or a list
                // that contains this physical type.
                if (productConfiguration.AvailableOptions.Accept(outputProfileRule.ProductOptions) && outputProfileRule.ProductOptions.Accept(selectedOptions))
                {
                    if (outputProfileRule.PageTypes is null || outputProfileRule.PageTypes.Contains(pPageDefinition.PhysicalPageType))
                    {
                        foreach (var outputProfile in outputProfileRule.OutputProfiles)
                        {
                            var availableRules = new List<PossibleOptions>();

                            // Rules from online printers are used, and the profile's offline print
                            // rules are used only when no online printer supplies any rule.
                            foreach (var printer in availability.OnlinePrinters)
                            {
                                availableRules.AddRange(printer.Rules);
                            }

                            if (availableRules.Count == 0)
                            {
                                availableRules.AddRange(outputProfile.GetOfflinePrintRules());
                            }

                            var productOptions = new PossibleOptions();
                            var outputProfileOptions = new SelectedOptions();

                            var validOptions = new Dictionary<string, List<string>>();

                            ProductOutputProfileOptionRuleCollection validOutputProfileOptionRules = [];

                            var validOutputProfileOptionRulesCheck = new List<PossibleOptions>();
                            var invalidOutputProfileOptionRulesCheck = new List<PossibleOptions>();
                            foreach (var optionRule in CustomOutputProfileOptionRules)
                            {
                                // A custom rule is valid when it targets this profile and fits the
                                // available options. At least one printer rule must accept its
                                // output options, its page type must be unset or equal to this
                                // one, and its product options must accept the selection.
                                bool HasValidOutputProfileOptionRule(ProductOutputProfileOptionRule optionRule)
                                {
                                    if (optionRule.OutputProfile != outputProfile)
                                    {
                                        return false;
                                    }

                                    if (productConfiguration.AvailableOptions.Accept(optionRule.ProductOptions) == false)
                                    {
                                        return false;
                                    }

                                    if (availableRules.Any(x => x.Accept(optionRule.OutputProfileOptions)) == false)
                                    {
                                        return false;
                                    }

                                    if (optionRule.PageType != null && optionRule.PageType != pPageDefinition.PhysicalPageType)
                                    {
                                        return false;
                                    }

                                    if (!optionRule.ProductOptions.Accept(selectedOptions, true))
                                    {
                                        return false;
                                    }

                                    return true;
                                }

                                if (HasValidOutputProfileOptionRule(optionRule) == false)
                                {
                                    invalidOutputProfileOptionRulesCheck.Add(optionRule.ProductOptions);
                                    continue;
                                }

                                validOutputProfileOptionRulesCheck.Add(optionRule.ProductOptions);
                                validOutputProfileOptionRules.Add(optionRule);
                            }

                            var skipThis = false;

                            // If no valid custom rule fully matches the selection, a fully
                            // matching invalid custom rule excludes this profile. Example: valid
                            // {Paper: [Matte]}, invalid {Paper: [Glossy]}: Paper=Glossy skips the
                            // profile, and Paper=Matte keeps it. A rule with no product options
                            // counts as fully matching.
                            var validRulesIsSet = true;
                            foreach (var itemValue in validOutputProfileOptionRulesCheck)
                            {
                                if (itemValue.All(pair => selectedOptions.TryGetValue(pair.Key, out var selectedValue) && pair.Value.Contains(selectedValue)))
                                {
                                    validRulesIsSet = false;
                                    break;
                                }
                            }

                            if (validRulesIsSet)
                            {
                                foreach (var itemValue in invalidOutputProfileOptionRulesCheck)
                                {
                                    if (itemValue.All(pair => selectedOptions.TryGetValue(pair.Key, out var selectedValue) && pair.Value.Contains(selectedValue)))
                                    {
                                        if (itemValue.Any(pair => selectedOptions.TryGetValue(pair.Key, out var selectedValue) && pair.Value.Contains(selectedValue)))
                                        {
                                            skipThis = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Base rules pass the same checks as custom rules, but a failing base
                            // rule only drops out and never excludes the profile.
                            foreach (var optionRule in BaseOutputProfileOptionRules)
                            {
                                bool HasValidOutputProfileOptionRule(ProductOutputProfileOptionRule optionRule)
                                {
                                    if (optionRule.OutputProfile != outputProfile)
                                    {
                                        return false;
                                    }

                                    if (productConfiguration.AvailableOptions.Accept(optionRule.ProductOptions) == false)
                                    {
                                        return false;
                                    }

                                    if (availableRules.Any(x => x.Accept(optionRule.OutputProfileOptions)) == false)
                                    {
                                        return false;
                                    }

                                    if (optionRule.PageType != null && optionRule.PageType != pPageDefinition.PhysicalPageType)
                                    {
                                        return false;
                                    }

                                    if (!optionRule.ProductOptions.Accept(selectedOptions, true))
                                    {
                                        return false;
                                    }

                                    return true;
                                }

                                if (HasValidOutputProfileOptionRule(optionRule))
                                {
                                    validOutputProfileOptionRules.Add(optionRule);
                                }
                            }

                            // Every selected option starts as a single-value list, so the
                            // possibility only allows what is already selected for those keys.
                            foreach (var option in selectedOptions)
                            {
                                productOptions[option.Key] = [option.Value];
                            }

                            // validOptions gathers every output option value that valid rules
                            // allow, while outputProfileOptions keeps the first value seen per
                            // key. Together they give the first combination tried and the space
                            // searched after it.
                            foreach (var validOutputProfileOptionRule in validOutputProfileOptionRules)
                            {
                                foreach (var thisOption in validOutputProfileOptionRule.OutputProfileOptions)
                                {
                                    if (!validOptions.ContainsKey(thisOption.Key))
                                    {
                                        validOptions[thisOption.Key] = new List<string>();
                                    }

                                    if (!validOptions[thisOption.Key].Contains(thisOption.Value))
                                    {
                                        validOptions[thisOption.Key].Add(thisOption.Value);
                                    }

                                    if (!outputProfileOptions.ContainsKey(thisOption.Key))
                                    {
                                        outputProfileOptions[thisOption.Key] = thisOption.Value;
                                    }
                                }
                            }

                            // Succeeds only when the profile has a sheet for the combination. The
                            // product options are mutated only on success, and success ends the
                            // search, so one possibility at most is added per profile, rule and
                            // physical page.
                            bool HandleCombination(Dictionary<string, string> combination)
                            {
                                var outputProfileSelectedOptions = new SelectedOptions();
                                foreach (var item in combination)
                                {
                                    outputProfileSelectedOptions[item.Key] = item.Value;
                                }

                                var sheet = outputProfile.GetSheetByOptions(outputProfileSelectedOptions);
                                if (sheet != null)
                                {
                                    // The owning rule's product options are merged only while
                                    // iterating valid base rules, so they are added only when at
                                    // least one base rule is valid.
                                    foreach (var item in validOutputProfileOptionRules.Where(x => BaseOutputProfileOptionRules.Contains(x)))
                                    {
                                        productOptions.Merge(outputProfileRule.ProductOptions);
                                        productOptions.Merge(item.ProductOptions);
                                    }

                                    // Keys still unset take every value the configuration makes
                                    // available, and valid custom rules add their values for keys
                                    // the user has not selected.
                                    foreach (var item in productConfiguration.AvailableOptions)
                                    {
                                        if (!productOptions.ContainsKey(item.Key))
                                        {
                                            productOptions[item.Key] = item.Value.ToList();
                                        }
                                    }

                                    foreach (var validOutputProfileOptionRule in validOutputProfileOptionRules.Where(x => CustomOutputProfileOptionRules.Contains(x)))
                                    {
                                        foreach (var option in validOutputProfileOptionRule.ProductOptions)
                                        {
                                            if (!selectedOptions.ContainsKey(option.Key))
                                            {
                                                if (!productOptions.ContainsKey(option.Key))
                                                {
                                                    productOptions[option.Key] = new List<string>();
                                                }

                                                foreach (var item in option.Value)
                                                {
                                                    if (!productOptions[option.Key].Contains(item))
                                                    {
                                                        productOptions[option.Key].Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Orientation is landscape when the sheet option is "H",
                                    // portrait for any other value, and null when the combination
                                    // has no Orientation key.
                                    bool? isLandscapeOrientation;

                                    if (!outputProfileSelectedOptions.ContainsKey("Orientation"))
                                    {
                                        isLandscapeOrientation = null;
                                    }
                                    else
                                    {
                                        isLandscapeOrientation = (outputProfileSelectedOptions["Orientation"]) == "H";
                                    }

                                    result.Add(new ProductPagePossibility(productOptions, outputProfile, pPageDefinition.PhysicalPageType, outputProfileSelectedOptions, isLandscapeOrientation));
                                    return true;
                                }

                                return false;
                            }

                            // The first-value combination is tried first, and only if it has no
                            // sheet is every combination of valid values tried, stopping at the
                            // first that has one.
                            if (!skipThis)
                            {
                                if (!HandleCombination(outputProfileOptions))
                                {
                                    foreach (var combination in validOptions.EnumerateCombinations())
                                    {
                                        if (HandleCombination(combination))
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Page count and photo range for one possible page count. GetNumberOfPagesPossibilities sets
    /// all three values, replacing the default of 1.
    /// </summary>
    public class ProductCreationDetails
    {
        public int MaxPhotos { get; init; } = 1;
        public int MinPhotos { get; init; } = 1;

        public int Pages { get; init; } = 1;
    }
}
