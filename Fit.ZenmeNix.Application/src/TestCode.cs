/*
 * Builds the whole catalog in memory and publishes it to Global.Catalog; ReloadCatalog is the
 * entry point and needs BaseDir set first. It makes the single Ixvono output profile from services
 * and settings. It then builds every option type from printer options, enums, fixed lists and the
 * catalog folders, and turns each configured product into a Product merged with its type's
 * template. Only once all of that is built does it swap the static productOptions and
 * Global.Catalog. ClearCache and GetProductOptions read the same static state between reloads.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Xml.Linq;
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing.Ixvono;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars.CalendarMonthLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cards;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cliparts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Microsoft.Extensions.DependencyInjection;
using static Fit.ZenmeNix.Application.AppConfiguration.CatalogConfiguration;

namespace Fit.ZenmeNix.Application;

/// <summary>
/// Builds the catalog: the option values are defined here and read from the catalog folders under
/// BaseDir (Themes, Cliparts, Frames, Calendars/Styles); the products come from the configuration,
/// each made from its template in ProductTypes and printed through the Ixvono output profile.
/// </summary>
public static class TestCode
{
    /// <summary>
    /// Id of the one output profile; it stays the same over reloads so that stored envelopes and
    /// queue pages still find their profile.
    /// </summary>
    public const string IxvonoOutputProfileId = "Ixvono";

    /// <summary>
    /// Empty until the first ReloadCatalog; each reload assigns a new dictionary rather than
    /// filling this one.
    /// </summary>
    private static Dictionary<string, ProductOptionType> productOptions = new();

    /// <summary>
    /// The catalog folder (D3Data/Program/Catalog).
    /// </summary>
    public static string BaseDir { get; set; }

    /// <summary>
    /// Empties the option maps and the products' combo caches, so the next reload or selection is
    /// worked out again.
    /// </summary>
    public static void ClearCache()
    {
        ProductOptionMap.ClearCache();
        // Before the first reload Global.Catalog may be null, and then only the option map cache
        // is emptied.
        foreach (var product in Global.Catalog?.Products ?? [])
        {
            product.ClearCache();
        }
    }

    /// <summary>
    /// Hands out the live dictionary of the last reload. A caller that keeps it still holds the
    /// previous one after a later reload replaces the field.
    /// </summary>
    public static Dictionary<string, ProductOptionType> GetProductOptions() => productOptions;

    public static void ReloadCatalog(IServiceProvider sp, AppConfiguration.CatalogConfiguration configuration)
    {
        // The printer system options are required, and resolving them throws when they are not
        // registered. The settings fall back to defaults when no AppFacade is registered or it has
        // no settings.
        var systemOptions = sp.GetRequiredService<IxvonoSystemOptions>();
        var settings = sp.GetService<AppFacade>()?.Settings ?? new AppSettings();
        // The colour profile chosen in the settings applies to every page printed.
        var outputProfile = new IxvonoOutputProfile(sp.GetRequiredService<IxvonoService>(), systemOptions)
        {
            Id = IxvonoOutputProfileId,
            PropertyRules = settings.CustomColorProfile.HasContent()
                ? [new OutputProfilePropertyRule { ColorProfileFile = sp.GetRequiredService<AppFileSystem>().CustomFilesDirectory.GetChildFile(settings.CustomColorProfile) }]
                : [],
        };
        // BaseDir must be set before a reload; new DirectoryInfo throws on a null path.
        var catalogDirectory = new DirectoryInfo(BaseDir);

        // Options are built before products because CreateProduct looks up options[key] for every
        // option key listed with no values. A key that is missing here throws
        // KeyNotFoundException.
        var options = CreateProductOptions(catalogDirectory, systemOptions, sp.GetRequiredService<AppConfiguration>().Languages);
        // A product whose Type has no entry in ProductTypes gets a null template and is built from
        // its own settings alone.
        var products = configuration.Products
            .Select(x => CreateProduct(x, configuration.ProductTypes.GetValueOrDefault(x.Type), outputProfile, options, settings))
            .ToImmutableList();

        // The caches are cleared and the shared state is replaced only after every option and
        // product has been built. An exception above therefore leaves the previous catalog in
        // place.
        ProductOptionMap.ClearCache();
        productOptions = options;
        Global.Catalog = new CatalogData
        {
            OutputProfiles = [outputProfile],
            ProductOptions = options.ToImmutableDictionary(),
            ProductPresentation = new TileButton(),
            Products = products,
        };
    }

    /// <summary>
    /// The product class is named by Type; the product's own settings win over its template's.
    /// An option key listed with no values offers every value of that option.
    /// </summary>
    private static Product CreateProduct(AppConfiguration.CatalogConfiguration.ProductConfiguration configuration, ProductTemplateConfiguration? template,
        IxvonoOutputProfile outputProfile, Dictionary<string, ProductOptionType> options, AppSettings settings)
    {
        // All or nothing: the template's collection is used only when a template exists and the
        // product's own collection is empty. For example, a product with no AvailableOptions whose
        // template lists {Format: [A4]} takes the template's list. A product listing just {Theme:
        // []} keeps only that and gets nothing from the template.
        T Pick<T>(Func<ProductBaseConfiguration, T> get) where T : System.Collections.IEnumerable =>
            template is not null && !get(configuration).Cast<object>().Any() ? get(template) : get(configuration);

        var availableOptions = new PossibleOptions();
        foreach (var (key, values) in Pick(x => x.AvailableOptions))
        {
            // For example, {Format: ["A4"], Theme: []} keeps "A4" for Format and gives Theme every
            // theme id built in CreateProductOptions, in their Position order.
            availableOptions[key] = values.Count > 0 ? values : options[key].Values.Select(x => x.Id).ToList();
        }

        // The class is looked up by name in PrintProduct's namespace within Product's assembly. An
        // unknown Type throws TypeLoadException, and the class needs a parameterless constructor
        // for Activator.
        var product = (Product)Activator.CreateInstance(typeof(Product).Assembly.GetType($"{typeof(PrintProduct).Namespace}.{configuration.Type}", true)!)!;
        Set(product, nameof(Product.Id), configuration.Id);
        Set(product, nameof(Product.Category), configuration.Category);
        // ConfigurableOptions and ConfigurableTypeOptionKey use ?? rather than Pick, so an empty
        // but non-null list on the product still wins over the template's. For DefaultOptions,
        // keys with no values are dropped and the first value is taken. For example, {Format:
        // ["A4", "A5"], Theme: []} gives {Format: "A4"}.
        Set(product, nameof(Product.Configuration), new Domain.Catalog.Entities.ProductConfiguration
        {
            AllOptions = availableOptions.Keys.ToList(),
            AvailableOptions = availableOptions,
            ConditionalRules = Pick(x => x.ConditionalRules),
            ConfigurableOptions = (configuration.ConfigurableOptions ?? template?.ConfigurableOptions) ?? [],
            ConfigurableTypeOptionKey = configuration.ConfigurableTypeOptionKey ?? template?.ConfigurableTypeOptionKey,
            CustomConditionalRules = GetSettingsRules(configuration.Id, settings),
            DefaultOptions = Pick(x => x.DefaultOptions).Where(x => x.Value.Count > 0).ToSelectedOptions(x => x.Value[0]),
            EditOptions = Pick(x => x.EditOptions),
            EditPages = Pick(x => x.EditPages),
            ExclusiveRules = Pick(x => x.ExclusiveRules),
            OrderLineOptions = Pick(x => x.OrderLineOptions),
            OverlayOptions = Pick(x => x.OverlayOptions),
            WorkflowOptions = Pick(x => x.WorkflowOptions),
        });
        // A single rule with an empty option set and the one output profile.
        Set(product, nameof(Product.OutputProfileRules), new ProductOutputProfileRuleCollection { new(new PossibleOptions(), null, [outputProfile]) });
        // Each output profile option brings the product options it goes with; pages are printed at
        // the resolution of the settings.
        var baseRules = new ProductOutputProfileOptionRuleCollection();
        // Each value of each output profile option becomes a rule that applies that value together
        // with the product options the value names as its defaults.
        foreach (var (key, values) in outputProfile.Options)
        {
            // Only the Resolution key is filtered, by comparing the value Id with the setting in
            // invariant form. With PrintResolution 600, only the value "600" yields a rule. If no
            // value matches, the product gets no Resolution rule at all.
            baseRules.AddRange(values.Values
                .Where(x => key != "Resolution" || x.Id == settings.PrintResolution.ToString(CultureInfo.InvariantCulture))
                .Select(x => new ProductOutputProfileOptionRule(x.DefaultProductOptions, outputProfile, null, new SelectedOptions { [key] = x.Id })));
        }
        Set(product, nameof(Product.BaseOutputProfileOptionRules), baseRules);
        var customRules = new ProductOutputProfileOptionRuleCollection();
        // Each If/Then pair of Output, from the product or else its template, becomes one rule
        // against the output profile.
        customRules.AddRange(Pick(x => x.Output).Select(x => new ProductOutputProfileOptionRule(x.If, outputProfile, null, x.Then)));
        Set(product, nameof(Product.CustomOutputProfileOptionRules), customRules);
        return product;
    }

    /// <summary>
    /// Sets a public property of Product by name through reflection; a name that Product lacks
    /// fails with a NullReferenceException.
    /// </summary>
    private static void Set(Product product, string name, object? value) => typeof(Product).GetProperty(name)!.SetValue(product, value);

    /// <summary>
    /// Keys are written in input order, so a key that appears twice keeps the value chosen last.
    /// </summary>
    private static SelectedOptions ToSelectedOptions(this IEnumerable<KeyValuePair<string, List<string>>> options, Func<KeyValuePair<string, List<string>>, string> value)
    {
        var result = new SelectedOptions();
        foreach (var option in options)
        {
            result[option.Key] = value(option);
        }
        return result;
    }

    /// <summary>
    /// The values ticked in the settings are the only ones offered for their option (under their
    /// parent option value, when they have one); an option with nothing ticked offers all.
    /// </summary>
    private static List<ConditionalRule> GetSettingsRules(string productId, AppSettings settings)
    {
        // Only ticked entries for this product id are used, compared case-insensitively. Entries
        // sharing parent key, parent value and option key make one rule. For example, Theme=Summer
        // and Theme=Winter with no parent give If {} and Then {Theme: [Summer, Winter]}. With a
        // parent Format=A4, the If becomes {Format: [A4]}.
        return (settings.AvailableOptions ?? [])
            .Where(x => x.Value && x.ProductId.SafeEquals(productId, StringComparison.OrdinalIgnoreCase))
            .GroupBy(x => (x.ParentOptionKey, x.ParentOptionValue, x.OptionKey))
            .Select(x => new ConditionalRule
            {
                If = x.Key.ParentOptionKey.HasContent() ? new PossibleOptions { [x.Key.ParentOptionKey] = [x.Key.ParentOptionValue] } : new PossibleOptions(),
                Then = new PossibleOptions { [x.Key.OptionKey] = x.Select(y => y.OptionValue).ToList() },
            })
            .ToList();
    }

    private static Dictionary<string, ProductOptionType> CreateProductOptions(DirectoryInfo catalogDirectory, IxvonoSystemOptions systemOptions, List<AppConfiguration.Language> languages)
    {
        var result = new Dictionary<string, ProductOptionType>();
        // Position is the index in the order given, so that order is the display order. Adding a
        // key a second time replaces the earlier values.
        void Add(string key, IEnumerable<ProductOption> values)
        {
            var list = values.ToList();
            for (var i = 0; i < list.Count; i++)
            {
                list[i].Position = i;
            }
            result[key] = new ProductOptionType { Values = list };
        }
        // Ids are the enum member names, in the order Enum.GetValues returns them, which is by
        // underlying value.
        IEnumerable<ProductOption> Enums<TEnum>(Func<string, TEnum, ProductOption> create) where TEnum : struct, Enum =>
            Enum.GetValues<TEnum>().Select(x => create(x.ToString(), x));

        // Options that pick what the printer does: their values are the printer options' own.
        Add(ProductOptionKeys.Format, systemOptions.MediaSizes.Where(x => x.ProductFormat.HasContent()).Select(x => x.ProductFormat).Distinct().Select(x => new ProductFormat(x)));
        // Several overcoat finishes can share a paper, so papers are deduplicated.
        Add(ProductOptionKeys.PaperFinish, systemOptions.OvercoatFinishes.Select(x => x.ProductPaper).Distinct().Select(x => new ProductPaper(x)));
        Add(ProductOptionKeys.PaperType, systemOptions.MediaClasses.Select(x => new ProductOption(x.Id)));
        Add(ProductOptionKeys.PrinterModel, systemOptions.Models.Select(x => new ProductOption(x.Id)));
        // Fixed values, not read from the printer.
        Add(ProductOptionKeys.PrintSides, new[] { "Simplex", "Duplex" }.Select(x => new ProductOption(x)));
        Add(ProductOptionKeys.PrintResolution, new[] { "300", "600" }.Select(x => new ProductOption(x)));

        // Orientations go by their first letter (A, H, V, S), as the order creator sets and reads them.
        Add(ProductOptionKeys.Orientation, Enums<ProductOrientationValue>((id, x) => new ProductOrientation(id[..1], x)));
        Add(ProductOptionKeys.ContentOrientation, Enums<ProductOrientationValue>((id, x) => new ProductOrientation(id[..1], x)));
        Add(ProductOptionKeys.ImageStretch, Enums<ProductStretchValue>((id, x) => new ProductStretch(id, x)));
        Add("CreationMode", Enums<ProductCreationModeValue>((id, x) => new ProductCreationMode(id, x)));
        Add(ProductOptionKeys.CardType, Enums<ProductCardTypeValue>((id, x) => new ProductCardType(id, x)));
        Add(ProductOptionKeys.CardOpeningMode, Enums<ProductCardOpeningModeValue>((id, x) => new ProductCardOpeningMode(id, x)));

        // Ids are built from the two page counts, such as "12-24".
        Add(ProductOptionKeys.PhotoBookPageRange, new[] { (12, 24), (24, 40) }.Select(x => new ProductPhotoBookPageRange($"{x.Item1}-{x.Item2}", x.Item1, x.Item2, 2)));
        Add(ProductOptionKeys.PhotoBookBindingType, [new ProductPhotoBookBindingType("Standard"), new ProductPhotoBookFoldedBindingType("Folded")]);

        // Calendars: one month or a whole year per page, starting any month of this year or the next.
        var year = DateTime.Today.Year;
        Add(ProductOptionKeys.CalendarType, [new ProductCalendarType("Monthly", 1), new ProductCalendarType("Yearly", 12)]);
        Add(ProductOptionKeys.CalendarMonthLayout, [new ProductCalendarGridMonthLayout("Grid1", 1, 1), new ProductCalendarGridMonthLayout("Grid12", 3, 4)]);
        // Month ids are "1" to "12", written in invariant culture.
        Add(ProductOptionKeys.CalendarInitialMonth, Enumerable.Range(1, 12).Select(x => new ProductCalendarInitialMonth(x.ToString(CultureInfo.InvariantCulture), x)));
        // The year is read once per reload, so a year Y gives Y and Y+1 until the next reload.
        Add(ProductOptionKeys.CalendarInitialYear, new[] { year, year + 1 }.Select(x => new ProductCalendarInitialYear(x.ToString(CultureInfo.InvariantCulture), x)));
        // One locale per configured language, identified by its Id.
        Add(ProductOptionKeys.CalendarLocale, languages.Select(x => new ProductCalendarLocale(x.Id)));
        // A single entry offering no public holidays.
        Add(ProductOptionKeys.CalendarPublicHolidays, [new ProductCalendarPublicHolidays("None", string.Empty, [])]);
        // A missing Styles folder gives no month styles. Each XML file is loaded in full-path
        // order, and a file that fails to load aborts the whole reload.
        Add(ProductOptionKeys.CalendarMonthStyle, ImageFiles(catalogDirectory.GetChildDirectory("Calendars", false).GetChildDirectory("Styles", false), "*.xml")
            .Select(x => new ProductCalendarMonthStyle(x.NameWithoutExtension(), FlexyMonthStyle.FromXElement(XElement.Load(x.FullName)))));

        // Catalog folders: a theme per folder of backgrounds (pictures outside any folder belong to
        // the default theme), cliparts and frames from theirs.
        var themesDirectory = catalogDirectory.GetChildDirectory("Themes", false);
        // The default theme takes only files lying directly in Themes. Each subfolder's theme
        // takes its files at any depth, so the two never share a file.
        var themes = new List<ProductTheme> { CreateTheme("Default", themesDirectory, SearchOption.TopDirectoryOnly) };
        themes.AddRange(SubDirectories(themesDirectory).Select(x => CreateTheme(x.Name, x, SearchOption.AllDirectories)));
        Add(ProductOptionKeys.Theme, themes);
        // Backgrounds are deduplicated by Id, which is the file name without extension, and the
        // first one wins. Two same-named pictures in different themes give one sheet background,
        // taken from the earlier theme, with Default first.
        Add(ProductOptionKeys.SheetBackground, themes.SelectMany(x => x.Backgrounds).DistinctBy(x => x.Id));
        // Each clipart maps its single file under key 0.
        Add(ProductOptionKeys.Clipart, ImageFiles(catalogDirectory.GetChildDirectory("Cliparts", false), "*.png")
            .Select(x => new ProductImageClipart(x.NameWithoutExtension(), new Dictionary<int, FileInfo> { [0] = x })));
        // Each frame gets its own folder, named after it, inside a "cache" folder beside the frame
        // file.
        var frames = ImageFiles(catalogDirectory.GetChildDirectory("Frames", false), "*.png")
            .Select(x => new FrameProductPageLayout(x.NameWithoutExtension(), x, x.Directory!.GetChildDirectory("cache", false).GetChildDirectory(x.NameWithoutExtension(), true)))
            .ToList();
        // Preparation runs synchronously during the reload, and only for frames that report they
        // need it.
        frames.Where(x => x.HasToPrepare()).ToList().ForEach(x => x.Prepare());
        Add(ProductOptionKeys.Frame, frames);
        // Auto comes first, so it gets Position 0 and the frames follow from 1.
        Add(ProductOptionKeys.PageLayout, frames.Prepend<ProductPageLayout>(new AutoProductPageLayout("Auto")));
        Add(ProductOptionKeys.GenericPageLayout, [new EmptyPageLayout("Empty"), new AutoProductPageLayout("Auto"),
            new UniformGridProductPageLayout("1x2", 1, 2), new UniformGridProductPageLayout("2x2", 2, 2)]);
        return result;
    }

    /// <summary>
    /// "*.jp*g" matches both .jpg and .jpeg. Unlike ImageFiles, the result is not sorted, so
    /// backgrounds follow the order in which GetFiles returns them.
    /// </summary>
    private static ProductTheme CreateTheme(string id, DirectoryInfo directory, SearchOption searchOption)
    {
        // A missing folder gives a theme with no backgrounds and a null IconFile.
        var files = (directory.Exists ? directory.GetFiles("*.jp*g", searchOption) : []).Where(x => !IsInCache(x)).ToList();
        // Each background maps its single file under key 0, and its Id is the file name without
        // extension.
        var backgrounds = files
            .Select(x => (ProductBackground)new ProductImageBackground(x.NameWithoutExtension(), new Dictionary<int, FileInfo> { [0] = x }))
            .ToList();
        // A theme's tile shows its first background.
        return new ProductTheme(id)
        {
            IconFile = files.FirstOrDefault(),
            Backgrounds = backgrounds,
            PageDetailsByPageType = { [string.Empty] = new ProductTheme.PageDetails { Backgrounds = backgrounds, PageLayouts = [new AutoProductPageLayout(id)] } },
        };
    }

    /// <summary>
    /// The files of a catalog folder and its subfolders, leaving out the "cache" folders where
    /// previews are kept.
    /// </summary>
    private static IEnumerable<FileInfo> ImageFiles(DirectoryInfo directory, string pattern) =>
        directory.Exists ? directory.GetFiles(pattern, SearchOption.AllDirectories).Where(x => !IsInCache(x)).OrderBy(x => x.FullName) : [];

    /// <summary>
    /// Theme folders are taken in name order, which fixes their order after Default.
    /// </summary>
    private static IEnumerable<DirectoryInfo> SubDirectories(DirectoryInfo directory) =>
        directory.Exists ? directory.GetDirectories().Where(x => !x.Name.SafeEquals("cache")).OrderBy(x => x.Name) : [];

    /// <summary>
    /// Every segment of the full path is checked, so a file such as Themes/Summer/cache/x.jpg is
    /// left out at any depth.
    /// </summary>
    private static bool IsInCache(FileInfo file) =>
        file.FullName.Split(Path.DirectorySeparatorChar).Any(x => x.SafeEquals("cache"));
}
