/*
 * Holds the application's configuration as a tree of plain classes: catalog products and product
 * templates, virtual SDK printers, imaging settings and the language list. Every collection
 * property starts as an empty instance, so a new configuration has empty lists and dictionaries,
 * not nulls. Products and templates share one base class of option rules; products add an identity
 * and category, and templates are looked up by string key. `Language.Name` is the only computed
 * member.
 */
namespace Fit.ZenmeNix.Application
{
    using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Virtual;
    using Fit.ZenmeNix.Domain.Catalog.Entities;
    using Newtonsoft.Json.Linq;
    using System.Globalization;

    public class AppConfiguration
    {
        public CatalogConfiguration Catalog { get; set; } = new CatalogConfiguration();
        public IxvonoSdkConfiguration IxvonoSdk { get; set; } = new IxvonoSdkConfiguration();
        public ImagingConfiguration Imaging { get; set; } = new ImagingConfiguration();
        public List<Language> Languages { get; set; } = new List<Language>();

        public class CatalogConfiguration
        {
            public CatalogConfiguration()
            {
            }
            public List<ProductConfiguration> Products { get; set; } = new List<ProductConfiguration>();
            public Dictionary<string, ProductTemplateConfiguration> ProductTypes { get; set; } = new Dictionary<string, ProductTemplateConfiguration>();
            /// <summary>
            /// Option rules shared by concrete products and by templates; the two subclasses differ
            /// only in that products carry `Category`, `Id` and `Type`.
            /// </summary>
            public abstract class ProductBaseConfiguration
            {
                protected ProductBaseConfiguration()
                {
                }
                /// <summary>
                /// These two are init-only and start as `null!`, unlike the other members, so they
                /// stay null unless set when the object is created.
                /// </summary>
                public IReadOnlyList<string> ConfigurableOptions { get; init; } = null!;
                public string ConfigurableTypeOptionKey { get; init; } = null!;
                public PossibleOptions AvailableOptions { get; set; } = new PossibleOptions();
                public List<ConditionalRule> ConditionalRules { get; set; } = new List<ConditionalRule>();
                public PossibleOptions DefaultOptions { get; set; } = new PossibleOptions();
                public List<string> EditOptions { get; set; } = new List<string>();
                public List<Fit.ZenmeNix.Domain.Catalog.Entities.ProductConfiguration.EditPage> EditPages { get; set; } = new List<Fit.ZenmeNix.Domain.Catalog.Entities.ProductConfiguration.EditPage>();
                public List<PossibleOptions> ExclusiveRules { get; set; } = new List<PossibleOptions>();
                public List<OptionDisplayRule> OptionDisplayRules { get; set; } = new List<OptionDisplayRule>();
                public List<string> OrderLineOptions { get; set; } = new List<string>();
                public List<OutputRule> Output { get; set; } = new List<OutputRule>();
                public List<string> OverlayOptions { get; set; } = new List<string>();
                public List<string> WorkflowOptions { get; set; } = new List<string>();
                /// <summary>
                /// `Edit` and `Workflow` default to true while `OrderLine` defaults to false, so a
                /// rule that sets only `Id` shows the option in edit and workflow but not on the
                /// order line.
                /// </summary>
                public class OptionDisplayRule
                {
                    public string Id { get; set; }
                    public bool OrderLine { get; set; }
                    public bool Edit { get; set; } = true;
                    public List<string> Products { get; set; } = new List<string>();
                    public bool Workflow { get; set; } = true;
                }
                /// <summary>
                /// Pairs a `PossibleOptions` condition with the `SelectedOptions` it produces.
                /// </summary>
                public class OutputRule
                {
                    public PossibleOptions If { get; set; } = new PossibleOptions();
                    public SelectedOptions Then { get; set; } = new SelectedOptions();
                }
            }

            public class ProductConfiguration : ProductBaseConfiguration
            {
                public string Category { get; set; }
                public string Id { get; set; }
                public string Type { get; set; }
            }

            /// <summary>
            /// Adds no members; instances live in `ProductTypes` under their string key.
            /// </summary>
            public class ProductTemplateConfiguration : ProductBaseConfiguration
            {
            }
        }

        public class IxvonoSdkConfiguration
        {
            public IxvonoSdkConfiguration()
            {
            }
            public List<VirtualIxvonoSdkPrinter> VirtualPrinters { get; set; } = new List<VirtualIxvonoSdkPrinter>();
        }

        public class ImagingConfiguration
        {
            /// <summary>
            /// `Beryl` and `Jade` key lists of raw `JObject` by integer, so their contents are not
            /// typed here.
            /// </summary>
            public Dictionary<int, List<JObject>> Beryl { get; set; } = new Dictionary<int, List<JObject>>();
            /// <summary>
            /// The default string comparer is ordinal and case-sensitive, so ".JPG" and ".jpg" are
            /// separate entries; duplicate adds are ignored.
            /// </summary>
            public HashSet<string> Extensions { get; set; } = new HashSet<string>();
            public List<FilterConfiguration> Filters { get; set; } = new List<FilterConfiguration>();
            public Dictionary<int, List<JObject>> Jade { get; set; } = new Dictionary<int, List<JObject>>();
            public class FilterConfiguration
            {
                public string Id { get; set; }
                public string Name { get; set; }
                public List<JObject> Modifications { get; set; } = new List<JObject>();
            }
        }

        public class Language
        {
            public string Id { get; set; }
            /// <summary>
            /// Rebuilt on every read from two `CultureInfo` objects, for example Id "fr" gives
            /// "français - French", title-cased to "Français - French". A null `Id` or an unknown
            /// culture name makes the getter throw.
            /// </summary>
            public string Name => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(new CultureInfo(this.Id).NativeName.Trim() + " - " + new CultureInfo(this.Id).EnglishName.Trim());
        }
    }
}
