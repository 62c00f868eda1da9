/*
 * Base for per-product controllers in the order creator. Subclasses supply the order pages, the
 * file-selection controller and the photo count. The shared methods turn catalog backgrounds,
 * cliparts, option values, configured image filters and page layouts into ApplicableObject
 * entries. Each entry has an SVG preview and an OnApply callback that routes the change through
 * the facade's OrderCreator. The callbacks capture the given State, so they act on whatever page,
 * image or composition it reports as current when applied.
 */
using System.Drawing;
using Fit.Base.Abstractions;
using Force.DeepCloner;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cliparts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.ZenmeNix.Domain.Standalone;

namespace Fit.ZenmeNix.Application.OrderCreator;

public abstract class ProductController
{
    public abstract IEnumerable<OrderPage> GetOrderPages(State state);

    public abstract SelectFilesController GetSelectFilesController(State state);

    public abstract int CountSelectedPhotos(State state);

    public IEnumerable<ApplicableObject> GetBackgrounds(State state)
    {
        // Backgrounds are ordered by Position. IsSelected compares each Id with the KnownTypeId of
        // the current page's first SheetBackground item, which is null when there is no page or no
        // such item.
        return state.Catalog.GetProductOptionValues<ProductBackground>("SheetBackground").OrderBy(x => x.Position).Select(x => new ApplicableObject
        {
            UniqueId = x.Id,
            GetAsync = true,
            SvgProvider = x.GetSvgProvider(null),
            OnApply = (AppFacade facade) => facade.OrderCreator.ModifyFlexyPage(
                StateExtensions.GetCurrentFlexyPageId(state), flexyPage => flexyPage.ApplyBackground(x.GetPageItem(), FlexyPageItemKnownType.SheetBackground)),
            IsSelected = (state.GetCurrentFlexyPage()?.Items.FirstOrDefault(l => l.KnownType == FlexyPageItemKnownType.SheetBackground))?.KnownTypeId == x.Id,
            DragBehavior = new BackgroundDragBehavior(x)
        });
    }

    public IEnumerable<ApplicableObject> GetCliparts(State state)
    {
        var result = new List<ApplicableObject>();

        // Only ProductClipart values of the "Clipart" option are listed. Applying one adds it at
        // 0.5, 0.5 on the current page, and no entry sets IsSelected.
        foreach (var clipart in state.Catalog.ProductOptions["Clipart"].Values.OfType<ProductClipart>().OrderBy(x => x.Position))
            result.Add(new ApplicableObject
            {
                UniqueId = clipart.Id,
                BackgroundColor = "var(--mud-palette-action-default-hover);",
                GetAsync = true,
                SvgProvider = clipart.GetSvgProvider(null),
                OnApply = async facade => await facade.OrderCreator.ModifyFlexyPage(
                    StateExtensions.GetCurrentFlexyPageId(state), fp => fp.AddClipart(clipart, 0.5, 0.5)),
                DragBehavior = new ClipartDragBehavior(clipart)
            });

        return result;
    }

    public IEnumerable<ApplicableObject> GetImageFilters(AppFacade facade, State state)
    {
        // Only filters that already have an entry in state.FilterPreviews get a preview.
        // IsSelected reads the current image's FilterId while the list is built, so a current
        // flexy image must exist then.
        return facade.Configuration.Imaging.Filters.Select(x => new ApplicableObject
        {
            Name = x.Name,
            UniqueId = x.Id,
            GetAsync = true,
            SvgProvider = state.FilterPreviews.ContainsKey(x.Id) ? new FileInfoSvgProvider(state.FilterPreviews[x.Id]) : null,
            OnApply = async facade => await facade.OrderCreator.ModifyFlexyImage([state.GetCurrentFlexyImage().UniqueId], flexyImage => flexyImage.Correction.FilterId = x.Id),
            IsSelected = state.GetCurrentFlexyImage().Correction.FilterId == x.Id,
        });
    }

    public IEnumerable<ApplicableObject> GetOptionValues(AppFacade facade, State state, string optionKey)
    {
        // Because this method is an iterator, nothing here runs until the result is enumerated,
        // and it runs again on each enumeration.
        var selectedOptionContext = state.GetSelectedOptionsContextFor(state.CurrentProduct, state.GetCurrentOrderComposition().ProductOptions);
        // optionKey is passed as the composition product option id, and the first combo returned
        // is used.
        var combo = CommonUtils.Use(optionKey, orderCompositionProductOptionId => orderCompositionProductOptionId == null
            ? null
            : state.GetOrderCompositionCombos(null, [orderCompositionProductOptionId]).FirstOrDefault());
        // Combo values with no matching entry in the catalog option for this key are skipped.
        foreach (var comboValue in combo.OptionValues)
            if (state.Catalog.ProductOptions[optionKey].TryGetValue(comboValue.Id, out var val))
                yield return new ApplicableObject
                {
                    UniqueId = comboValue.Id,
                    GetAsync = true,
                    SvgProvider = val.GetSvgProvider(new ProductOption.GetSvgProviderArgs(state.CurrentProduct, selectedOptionContext, state.GetCurrentFlexyPage())),
                    OnApply = async facade => await facade.OrderCreator.ChangeCompositionProductOptions(null, new Dictionary<string, string> { [optionKey] = comboValue.Id }),
                    IsSelected = combo.SelectedValue == comboValue.Id
                };
    }

    public IEnumerable<ApplicableObject> GetPageLayouts(AppFacade facade, State state)
    {
        var flexyPageContext = state.GetFlexyPageContext(state.GetCurrentFlexyPageId());
        var result = new List<ApplicableObject>();

        // Previews are built lazily from a sample copy of the current page, so the real page is
        // only changed by OnApply. IsSelected is always false.
        foreach (var l in flexyPageContext.AvailablePageLayouts)
            result.Add(new ApplicableObject
            {
                UniqueId = l.Id,
                SvgProvider = new FlexyPageSvgProvider(new Lazy<FlexyPage>(() => GetFlexyPageSample(state, flexyPage => flexyPage.ApplyLayout(l)))),
                GetAsync = true,
                OnApply = async (AppFacade facade) => await facade.OrderCreator.ModifyFlexyPage(state.GetCurrentFlexyPageId(),
                        flexyPage => flexyPage.ApplyLayout(l)),
                IsSelected = false,
                DragBehavior = new PageLayoutDragBehavior(l)
            });

        return result;
    }

    /// <summary>
    /// Deep-clones the current page and lets the caller modify the clone. It then applies catalog
    /// assets and replaces user image slots with no source by gray rectangles of the same position,
    /// size and angle.
    /// </summary>
    protected static FlexyPage GetFlexyPageSample(State state, Action<FlexyPage> createSample)
    {
        var flexyPage = state.GetCurrentFlexyPage().DeepClone();
        createSample(flexyPage);
        state.Catalog.ApplyAssetsTo(flexyPage);
        // ToList snapshots Items so they can be removed inside the loop. Replacements are
        // appended, so they move to the end.
        foreach (var item in flexyPage.Items.ToList())
            if (item is FlexyImage { Source: FlexyImageSource.User, KnownType: FlexyPageItemKnownType.None } img &&
                img.SourceId.IsNullOrEmpty())
            {
                flexyPage.Items.Remove(item);
                flexyPage.Items.Add(new FlexyRectangle { X = item.X, Y = item.Y, Width = item.Width, Height = item.Height, Angle = item.Angle, Color = Color.Gray });
            }

        return flexyPage;
    }
}
