using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Calendars.CalendarMonthLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// Ez a <see cref="ProductOptions"/> másolata erősen típusos címke-, illetve értékmezőkkel.
/// </summary>
public sealed class ProductOptionMap
{
    /// <summary>
    /// Termék háttérszíne.
    /// </summary>
    public ProductBackgroundGroup? BackgroundGroup { get; set; }
    /// <summary>
    /// Kezelés margóérték.
    /// </summary>
    public ProductBindingMargin? BindingMargin { get; set; }
    /// <summary>
    /// Naptár első hónapja.
    /// </summary>
    public ProductCalendarInitialMonth? CalendarInitialMonth { get; set; }
    /// <summary>
    /// Naptár első éve.
    /// </summary>
    public ProductCalendarInitialYear? CalendarInitialYear { get; set; }
    /// <summary>
    /// Naptár nyelve és megjelenési formája.
    /// </summary>
    public ProductCalendarLocale? CalendarLocale { get; set; }
    /// <summary>
    /// Naptár egy hónapjának az elhelyezkedése az oldalon.
    /// </summary>
    public ProductCalendarMonthLayout? CalendarMonthLayout { get; set; }
    /// <summary>
    /// Naptár egy hónapjának a stílusa.
    /// </summary>
    public ProductCalendarMonthStyle? CalendarMonthStyle { get; set; }
    /// <summary>
    /// Naptár ünnepnapjai.
    /// </summary>
    public ProductCalendarPublicHolidays? CalendarPublicHolidays { get; set; }
    /// <summary>
    /// Naptár indulási időpontja.
    /// </summary>
    public ProductCalendarType? CalendarType { get; set; }
    /// <summary>
    /// Kártya megnyitási módja.
    /// </summary>
    public ProductCardOpeningModeValue CardOpeningMode { get; set; }
    /// <summary>
    /// Kártya típusa.
    /// </summary>
    public ProductCardTypeValue CardType { get; set; }
    /// <summary>
    /// Tartalom háttérszíne.
    /// </summary>
    public ProductBackground? ContentBackground { get; set; }
    /// <summary>
    /// Tartalommérete.
    /// </summary>
    public ProductContentFormat? ContentFormat { get; set; }
    /// <summary>
    /// Az <see cref="ContentFormat"/> szélessége vagy magassága nagyobb mint 0.
    /// </summary>
    public bool HasContentFormat => ContentFormat != null && (ContentFormat.Width > 0 || ContentFormat.Height > 0);
    /// <summary>
    /// Tartalom vízszintes igazítása.
    /// </summary>
    public ProductHorizontalAlignmentValue ContentHorizontalAlignment { get; set; }
    /// <summary>
    /// Tartalom tájolása.
    /// </summary>
    public ProductOrientationValue ContentOrientation { get; set; }
    /// <summary>
    /// Tartalom belső margója.
    /// </summary>
    public ProductThickness? ContentPadding { get; set; }
    /// <summary>
    /// Tartalom függőleges igazítása.
    /// </summary>
    public ProductVerticalAlignmentValue ContentVerticalAlignment { get; set; }
    /// <summary>
    /// Termékkészítő mód.
    /// </summary>
    public ProductCreationModeValue CreationMode { get; set; }
    /// <summary>
    /// Kép igazítása laphoz.
    /// </summary>
    public ProductStretchValue ImageStretch { get; set; }
    /// <summary>
    /// Oldalak száma.
    /// </summary>
    public int NumberOfPages { get; set; }
    /// <summary>
    /// Termék tájolása.
    /// </summary>
    public ProductOrientationValue Orientation { get; set; }
    /// <summary>
    /// Oldal elrendezése.
    /// </summary>
    public ProductPageLayout? PageLayout { get; set; }
    /// <summary>
    /// Oldalszám-háttér színe.
    /// </summary>
    public ProductPageNumberBackgroundColor? PageNumberBackgroundColor { get; set; }
    /// <summary>
    /// Oldalszám félkövér.
    /// </summary>
    public ProductOption? PageNumberBold { get; set; }
    /// <summary>
    /// Oldalszám betűtípusa.
    /// </summary>
    public ProductPageNumberFont? PageNumberFont { get; set; }
    /// <summary>
    /// Oldalszám-előtér színe.
    /// </summary>
    public ProductPageNumberForegroundColor? PageNumberForegroundColor { get; set; }
    /// <summary>
    /// Oldalszám magassága.
    /// </summary>
    public ProductPageNumberHeight? PageNumberHeight { get; set; }
    /// <summary>
    /// Oldalszám dőlt.
    /// </summary>
    public ProductOption? PageNumberItalic { get; set; }
    /// <summary>
    /// Oldalszám margója.
    /// </summary>
    public ProductPageNumberMargin? PageNumberMargin { get; set; }
    /// <summary>
    /// Van oldalszám.
    /// </summary>
    public ProductOption? PageNumberYesNo { get; set; }

    /// <summary>
    /// Igazolványkép ország.
    /// </summary>
    public ProductPassportPhotoCountry? PassportPhotoCountry { get; set; }
    /// <summary>
    /// Igazolványkép adatok.
    /// </summary>
    public ProductPassportPhotoData? PassportPhotoData { get; set; }
    /// <summary>
    /// Igazolványkép dokumentum.
    /// </summary>
    public ProductPassportPhotoDocument? PassportPhotoDocument { get; set; }

    /// <summary>
    /// Fotókönyv kötéstípus.
    /// </summary>
    public ProductPhotoBookBindingType? PhotoBookBindingType { get; set; }
    /// <summary>
    /// Fotókönyv borító típus.
    /// </summary>
    public ProductOption? PhotoBookCoverType { get; set; }
    /// <summary>
    /// Fotókönyv ponyvaborító.
    /// </summary>
    public bool PhotoBookDustJacket { get; set; }
    /// <summary>
    /// Fotókönyv záróívek.
    /// </summary>
    public bool PhotoBookEndsheets { get; set; }
    /// <summary>
    /// Fotókönyv oldalak száma.
    /// </summary>
    public ProductPhotoBookPageRange? PhotoBookPageRange { get; set; }
    /// <summary>
    /// Fotókönyv címe.
    /// </summary>
    public string? PhotoBookTitle { get; set; }

    /// <summary>
    /// Biztonsági margó.
    /// </summary>
    public ProductSafeMargin? SafeMargin { get; set; }
    /// <summary>
    /// Lap háttérszíne.
    /// </summary>
    public ProductBackground? SheetBackground { get; set; }
    /// <summary>
    /// Lap elrendezése.
    /// </summary>
    public ProductOption? SheetLayout { get; set; }
    /// <summary>
    /// Lap margója.
    /// </summary>
    public ProductThickness? SheetPadding { get; set; }
    /// <summary>
    /// Téma.
    /// </summary>
    public ProductTheme? Theme { get; set; }

    /// <summary>
    /// The cache is static and shared by all callers in the process. It holds at most 2000 built
    /// maps.
    /// </summary>
    private static readonly LruCache<string, ProductOptionMap> fromCache = new(2000);

    public static void ClearCache() => fromCache.Clear();

    /// <summary>
    /// A megadott <paramref name="selectedOptionsContext"/> alapján készít egy <see cref="ProductOptionMap"/> példányt.
    /// </summary>
    /// <param name="selectedOptionsContext">Az <see cref="SelectedOptionsContext"/> példány, aminek a <see cref="ProductOptions"/> értékei alapján felépül a visszatérési érték.</param>
    /// <returns>Az új <see cref="ProductOptionMap"/> példány.</returns>
    public static ProductOptionMap From(SelectedOptionsContext selectedOptionsContext)
    {
        // The cache key is the selected options' DebuggerDisplay text, so two selections whose
        // DebuggerDisplay strings are equal share one map. SelectedOptions must be non-null here
        // or this line throws.
        var key = selectedOptionsContext.SelectedOptions!.DebuggerDisplay;
        if (fromCache.TryGet(key, out var result))
        {
            // A cache hit returns the same instance that earlier callers received, so setting a
            // property on the returned map changes it for every later caller with the same key.
            return result;
        }

        result = new();
        // Every public property is visited, including the read-only HasContentFormat. If an option
        // or value is found under that name, SetValue throws because the property has no setter.
        foreach (var prop in typeof(ProductOptionMap).GetProperties())
        {
            // A typed option found under the property's name wins over the raw string in
            // SelectedOptions. The raw string is consulted only when GetOption yields null.
            if (selectedOptionsContext.GetOption(prop.Name) is { } productOption)
            {
                // An option type with a public Value property supplies that value. Otherwise the
                // option object itself is assigned, so the property's type must accept the
                // option's runtime type.
                var valueProperty = productOption.GetType().GetProperty("Value");
                if (valueProperty != null)
                {
                    // A null Value leaves the property at its default rather than clearing it.
                    if (valueProperty.GetValue(productOption) is { } value)
                    {
                        prop.SetValue(result, value);
                    }
                }
                else
                {
                    prop.SetValue(result, productOption);
                }
            }
            else
            {
                // Enum, bool and int properties fall back to TypeDescriptor conversion of the
                // invariant string. A string that cannot be converted makes the converter throw,
                // and the whole From call fails without caching.
                var converter = TypeDescriptor.GetConverter(prop.PropertyType);
                if (selectedOptionsContext.SelectedOptions.TryGetValue(prop.Name, out var valueString) &&
                    valueString is not null)
                {
                    prop.SetValue(result, converter.ConvertFromInvariantString(valueString));
                }
            }
        }

        // The map is cached after it is built. Two callers missing the cache at the same time each
        // build a map, and whichever sets last wins; both maps hold the same values.
        fromCache.Set(key, result);

        return result;
    }

    /// <summary>
    /// Eldönti, hogy a <paramref name="product"/>-beli opciók illeszkednek-e bármilyen elrendezési kombinációhoz a <paramref name="lPage"/> adatai alapján.
    /// </summary>
    /// <param name="product">Termék az <see cref="ProductOption"/> halmazokkal.</param>
    /// <param name="lPage">Logikai oldal, amin a termék található.</param>
    /// <returns><see langword="true"/>, ha bármilyen elrendezési kombinációhoz illeszkedik, egyébként <see langword="false"/>.</returns>
    public bool IsApplicableTo(Product product, LogicalPage lPage)
    {
        // layoutSizes holds the page sizes the layout may take. contentSizes holds the candidate
        // content areas. Both lists are narrowed step by step, and the page fits if any layout
        // size still contains any content size.
        var layoutSizes = new List<Size>();
        var contentSizes = new List<Size>();

        #region layoutSizes meghatározása

        // Oldalra elmehető max méretek
        if (lPage.CanChangeOrientation)
        {
            // Változhat
            layoutSizes.Add(new Size(lPage.FixedSide, lPage.MaxLength).ToHorizontal());
            // When orientation can change, both the horizontal and the vertical variant are
            // candidates.
            layoutSizes.Add(new Size(lPage.FixedSide, lPage.MaxLength).ToVertical());
        }
        else
        {
            // Rögzített
            layoutSizes.Add(new Size(lPage.FixedSide, lPage.MaxLength));
        }

        // Content candidates always start in both orientations, even when the page orientation is
        // fixed. The fixed case is enforced later, when contents are checked against layoutSizes.
        contentSizes.Add(new Size(lPage.FixedSide, lPage.MaxLength).ToHorizontal());
        contentSizes.Add(new Size(lPage.FixedSide, lPage.MaxLength).ToVertical());

        // Layout padding
        if (SheetPadding != null)
        {
            // Padding is converted to pixels at the page's DPI, so it uses the same units as
            // FixedSide and MaxLength. Padding larger than the page gives negative sizes, which
            // then contain nothing.
            var sheetPadding = SheetPadding.ToPixels(lPage.DpiX, lPage.DpiY);
            var result = contentSizes.Select(x => new Size
                                                  (
                                                  x.Width - sheetPadding.Left - sheetPadding.Right,
                                                  x.Height - sheetPadding.Top - sheetPadding.Bottom
                                                  )).ToList();
            contentSizes.Clear();
            contentSizes.AddRange(result);
        }

        #endregion

        #region contentSizes meghatározása

        // Tartalom méret
        if (ContentFormat is { } contentFormat)
        {
            // Only Width is tested here, unlike HasContentFormat, which also accepts a Height-only
            // format. A format with Width 0 and Height > 0 takes the else branch below.
            if (contentFormat.Width > 0)
            {
                var formatSize = contentFormat.ToPixels(lPage.DpiX, lPage.DpiY);
                var optionSizes = new List<Size> { formatSize.ToHorizontal(), formatSize.ToVertical() };
                var newContentSizes = new List<Size>();
                foreach (var newSize in optionSizes)
                {
                    // A format orientation survives only if some padded candidate can hold it. For
                    // example, a 100×150 format on a 120×200 padded page keeps the vertical
                    // variant and drops the horizontal 150×100 one.
                    if (contentSizes.Any(x => x.Contains(newSize)))
                    {
                        newContentSizes.Add(newSize);
                    }
                }

                if (newContentSizes.Count > 0)
                {
                    contentSizes.Clear();
                    contentSizes.AddRange(newContentSizes);
                }
                else
                {
                    // No orientation of the requested content format fits the padded page, so no
                    // combination can apply.
                    return false;
                }
            }
            else
            {
                // Ha nincs megadva méret, akkor az Orientation, a ContentHorizontalAlignment és a
                // ContentVerticalAlignment alapértékre kell legyen, és háttér nem lehet megadva
                if (ContentOrientation != ProductOrientationValue.Auto) { return false; }
                if (ContentHorizontalAlignment != ProductHorizontalAlignmentValue.Center) { return false; }
                if (ContentVerticalAlignment != ProductVerticalAlignmentValue.Center) { return false; }
                if (ContentBackground != null) { return false; }
            }
        }

        #endregion

        #region layoutSizes szűkítése

        // Kínálkozó layout méret és tartalom méret összhangolása
        // Layout tájolás
        if (Orientation == ProductOrientationValue.Horizontal)
        {
            // A page fixed to the other orientation can leave layoutSizes empty here, which makes
            // the final check return false.
            layoutSizes.RemoveAll(x => x.IsHorizontal == false);
        }

        if (Orientation == ProductOrientationValue.Vertical)
        {
            layoutSizes.RemoveAll(x => x.IsVertical == false);
        }

        // Tartalom tájolás
        if (ContentOrientation == ProductOrientationValue.Horizontal)
        {
            contentSizes.RemoveAll(x => x.IsHorizontal == false);
        }

        if (ContentOrientation == ProductOrientationValue.Vertical)
        {
            contentSizes.RemoveAll(x => x.IsVertical == false);
        }

        #endregion

        #region contentSizes szűkítése

        // Ha a layoutSizes-ban nincs olyan méret, ami belefoglalja a contentSizes-beli méretet, akkor
        // ki kell törölni, mivel nem lehet akkora tartalmat elhelyezni oldalra
        foreach (var contentSize in contentSizes.ToList())
        {
            // Snapshotting contentSizes with ToList lets items be removed while iterating.
            if (!(layoutSizes.Any(x => x.Contains(contentSize))))
            {
                contentSizes.Remove(contentSize);
            }
        }

        // Ha a választott theme-ben nincs PageLayout, ami az adott contentSize-ra alkalmazható lenne, akkor
        // azt a contentSize-t ki kell törölni a contentSizes-ból
        if (Theme != null)
        {
            // The theme's layouts for this logical page type are read in their stored order. The
            // order does not affect the result here.
            var orderedPageLayouts = Theme
                                     .GetPageDetails(lPage.PageDefinition.LogicalPageType)
                                     .PageLayouts
                                     .ToList();

            var possibleLayoutSizes = new List<ProductPageLayout>();
            foreach (var contentSize in contentSizes.ToList())
            {
                var applicable = orderedPageLayouts.Where(x => x.CanApply(contentSize)).ToList();
                if (applicable.Any())
                {
                    possibleLayoutSizes.AddRange(applicable);
                }
                else
                {
                    // A content size that no theme layout can apply to is dropped, even if it fits
                    // the page.
                    contentSizes.Remove(contentSize);
                }
            }

            // A chosen PageLayout must be one that some surviving content size can use. With no
            // Theme, PageLayout is not checked at all.
            if (PageLayout != null && !possibleLayoutSizes.Any(x => x.Id == PageLayout.Id))
            {
                return false;
            }
        }

        #endregion

        // Ha van olyan layout méret, ami belefoglal egy tartalom méretet, akkor igaz, egyébként hamis
        foreach (var layoutSize in layoutSizes)
        {
            foreach (var contentSize in contentSizes)
            {
                if (layoutSize.Contains(contentSize))
                {
                    // Any single layout/content pair that fits is enough; no particular
                    // combination is preferred.
                    return true;
                }
            }
        }

        // An empty layoutSizes or contentSizes list after narrowing ends here as not applicable.
        return false;
    }
}
