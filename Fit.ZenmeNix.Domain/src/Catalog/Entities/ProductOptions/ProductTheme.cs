/*
 * Describes a theme option: a background mode that decides whether a background can be chosen, the
 * backgrounds offered, and per-page-type details that list backgrounds and page layouts with
 * default ids. GetPageDetails looks up details by page type and falls back to the entry under the
 * empty-string key, so that entry works as the theme-wide default. Each collection starts empty
 * and can be replaced through a setter, so callers fill them after construction.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;

public record class ProductTheme : ProductOption
{

    /// <summary>
    /// Per-page-type settings. The constructor creates both lists empty, while the two default ids
    /// stay null unless an initializer sets them.
    /// </summary>
    public record PageDetails
    {
        public PageDetails()
        {
            this._backgrounds = new List<ProductBackground>();
            this._pageLayouts = new List<ProductPageLayout>();
        }

        public List<ProductBackground> Backgrounds { get => this._backgrounds; init => this._backgrounds = value; }
        public List<ProductPageLayout> PageLayouts { get => this._pageLayouts; init => this._pageLayouts = value; }
        public string DefaultBackgroundId { get => this._defaultBackgroundId; init => this._defaultBackgroundId = value; }
        public string DefaultPageLayoutId { get => this._defaultPageLayoutId; init => this._defaultPageLayoutId = value; }

        private readonly List<ProductBackground> _backgrounds;
        private readonly List<ProductPageLayout> _pageLayouts;
        private readonly string _defaultBackgroundId;
        private readonly string _defaultPageLayoutId;
    }

    public ProductTheme(string Id) : base(Id) { }

    /// <summary>
    /// Returns false only for UseAllBackgrounds and true for every other mode value.
    /// </summary>
    public virtual bool CanSelectBackground()
    {
        if (this.BackgroundMode == ProductThemeBackgroundMode.UseAllBackgrounds) { return false; }
        return true;
    }

    public ProductThemeBackgroundMode BackgroundMode { get => this._backgroundMode; set => this._backgroundMode = value; }

    public List<ProductBackground> Backgrounds { get => this._backgrounds; set => this._backgrounds = value; }

    public ProductTheme.PageDetails? GetPageDetails(string pageType)
    {
        // Tries the exact page type first, then the empty key. A null pageType makes TryGetValue
        // throw ArgumentNullException. A key that maps to null returns null at once, without
        // trying the fallback.
        foreach (var key in new string?[] { pageType, string.Empty })
        {
            if (this.PageDetailsByPageType.TryGetValue(key, out var details))
            {
                return details;
            }
        }
        return null;
    }

    public Dictionary<string, ProductTheme.PageDetails?> PageDetailsByPageType { get => this._pageDetailsByPageType; set => this._pageDetailsByPageType = value; }

    public void Deconstruct(out string Id)
    {
        Id = this.Id;
    }

    private ProductThemeBackgroundMode _backgroundMode;
    private List<ProductBackground> _backgrounds = new List<ProductBackground>();
    private Dictionary<string, ProductTheme.PageDetails?> _pageDetailsByPageType = new Dictionary<string, ProductTheme.PageDetails?>();
}
