/*
 * Builds the view models for a single-photo print product. SinglePhotoProductController turns the
 * product's order pages in the app State into sorted Photo items with quantity, selection,
 * low-quality warnings and menu actions, and lists Frame layouts that fit the current flexy page.
 * Its nested controller turns the current media entries into selectable Photos that add or remove
 * prints. Callbacks act through the AppFacade they receive. The DragBehavior subclasses name the
 * drop areas a dragged item may target and apply it to the drop target, reporting whether the drop
 * was taken.
 */
using Fit.Base;
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cliparts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.ZenmeNix.Domain.Standalone;

namespace Fit.ZenmeNix.Application.OrderCreator;

using Fit.Base.Comparers;
using Fit.Base.Utils;
using System.Collections.Immutable;

public class SinglePhotoProductController : ProductController
{
    /// <summary>
    /// Product and option set whose order pages this controller shows and creates.
    /// </summary>
    private ProductIdentification _productIdentification;

    public SinglePhotoProductController(ProductIdentification productIdentification)
    {
        _productIdentification = productIdentification;
    }

    public override int CountSelectedPhotos(State state)
    {
        // Counting enumerates GetSelectedPhotos fully, so every Photo is built just to be counted.
        return GetSelectedPhotos(state).Count();
    }

    /// <summary>
    /// Returns an empty list when there is no current flexy page. Otherwise it offers each Frame
    /// layout that CanApply to that page, and marks one selected when the page's applied layout has
    /// the same Id.
    /// </summary>
    public IEnumerable<ApplicableObject> GetFrames(State state)
    {
        List<ApplicableObject> frames = [];

        FlexyPage? page = state.GetCurrentFlexyPage();
        if (page == null)
            return frames;

        foreach (ProductPageLayout layout in state.Catalog.ProductOptions["Frame"].Values.OfType<ProductPageLayout>())
        {
            if (layout.CanApply(page))
                frames.Add(new()
                {
                    UniqueId = layout.Id,
                    SvgProvider = new FlexyPageSvgProvider(new(() => GetFlexyPageSample(state, flexyPage => flexyPage.ApplyLayout(layout)))),
                    GetAsync = true,
                    OnApply = async facade =>
                    {
                        await facade.OrderCreator.ModifyFlexyPage(state.GetCurrentFlexyPageId(), fp => fp.ApplyLayout(layout));
                    },
                    IsSelected = page.AppliedLayout?.Id == layout.Id,
                });
        }

        return frames;
    }

    public override IEnumerable<OrderPage> GetOrderPages(State state)
    {
        // The result is materialized, so later sorting and filtering work on a fixed snapshot of
        // the state's pages.
        return state.GetOrderPages(_productIdentification).ToList();
    }

    public IEnumerable<Photo> GetSelectedPhotos(State state)
    {
        AppFacade facade = ServiceLocator.GetService<AppFacade>();
        IEnumerable<OrderPage> pages = GetOrderPages(state);

        // In this mode the list is replaced by every order page whose Product equals this product,
        // regardless of its options, so all variants appear together.
        if (state.ShowAllSinglePhotoProductVariants)
            pages = state.OrderPages.Values.Where(x => x.Product == _productIdentification.Product);

        // Sortieren
        NaturalOrderComparer stringComparer = new();
        // Name is always the ascending tie-breaker, even in descending date order. Two photos with
        // the same date, named "b" and "a", come out as a, b either way.
        if (state.CurrentMediaEntrySortProperty == MediaEntrySortPropertyValue.TakenDate)
        {
            pages = state.CurrentMediaEntrySortByAscending ?
                        pages.OrderBy(x => x.MediaFile.TakenDate).ThenBy(x => x.MediaFile.Name, stringComparer) :
                        pages.OrderByDescending(x => x.MediaFile.TakenDate).ThenBy(x => x.MediaFile.Name, stringComparer);
        }
        else
        {
            // Without TakenDate sorting, the name alone decides the order, in the chosen
            // direction.
            pages = state.CurrentMediaEntrySortByAscending ?
                        pages.OrderBy(x => x.MediaFile.Name, stringComparer) :
                        pages.OrderByDescending(x => x.MediaFile.Name, stringComparer);
        }

        // This is an iterator, so the facade lookup, sorting and Photo creation run on each
        // enumeration and yield fresh Photo objects every time.
        foreach (OrderPage page in pages)
        {
            // Bei variablem Format lässt sich die Qualität erst bestimmen, wenn die Seite angelegt wurde.
            double qualityFactor = facade.Settings.ImageQualityValue / 100.0;
            bool showWarning = false;
            // The check is skipped when the file has no size information, when the page isn't
            // created yet, or when the quality setting is zero or less.
            if (page.MediaFile.HasInformation && page.FlexyPage != null && qualityFactor > 0)
            {
                double minLen = Math.Min(page.FlexyPage.Width, page.FlexyPage.Height);
                double maxLen = Math.Max(page.FlexyPage.Width, page.FlexyPage.Height);
                uint minFileLen = Math.Min(page.MediaFile.Width, page.MediaFile.Height);
                uint maxFileLen = Math.Max(page.MediaFile.Width, page.MediaFile.Height);
                // Short and long sides are compared separately. With ImageQualityValue 1000
                // (factor 10), a 150×100 page needs a short side of at least 1000 and a long side
                // of at least 1500. A 1200×900 image fails because 900 < 1000, so it gets the
                // "LowQuality" warning.
                double minLengthRequired = minLen * qualityFactor;
                double maxLengthRequired = maxLen * qualityFactor;
                showWarning = minFileLen < minLengthRequired || maxFileLen < maxLengthRequired;
            }

            // Photo
            Photo p = new()
            {
                MediaFile = page.MediaFile,

                Id = page.Id.ToString(),
                Name = page.MediaFile.DisplayName,

                FlexyPage = page.FlexyPage,
                SvgProvider = page.FlexyPage?.GetSvgProvider(),


                OrderPageId = page.Id,
                Quantity = page.Quantity,
                SupportsQuantity = true,
                OnIncrementQuantity = facade => facade.OrderCreator.AdjustPrintQuantity([page.Id], 1),
                OnDecrementQuantity = async facade => await facade.OrderCreator.AdjustPrintQuantity([page.Id], -1),

                LoadingException = page.MediaFile.LoadingException,
                IsLoading = page.FlexyPage == null,

                IsSelected = state.ToggledOrderPageIds.Contains(page.Id),
                IsHighlighted = state.CurrentOrderPageId == page.Id && state.ToggledOrderPageIds.Count == 0,
                OnToggle = (facade) => facade.OrderCreator.SetCurrentPage(page.Id),
                OnMultiSelectToggle = (facade) => facade.OrderCreator.ToggleOrderPage(page.Id),

                PrimaryTag = page.Product.GetVariantName((IDictionary<string, string>)page.ProductOptions, page.Product.Configuration.OverlayOptions),
                Warning = showWarning ? "LowQuality" : null,
            };

            // Edit, slideshow and context-menu actions are attached only while nothing is
            // multi-selected. In the same case the current page is highlighted, so a
            // multi-selection suppresses both.
            if (state.ToggledOrderPageIds.Count == 0)
            {
                p.OnEdit = facade => facade.UserInterface.OpenFlow(new EditSinglePhotoPageFlow(page.Id));
                // The slideshow rebuilds its photos from whatever state it is given, through
                // GetSelectedSlideshowPhotos, and starts at this page's Id.
                p.OnSlideshow = facade => facade.UserInterface.OpenFlow(new SlideshowFlow((cm) => GetSelectedSlideshowPhotos(cm).ToList().AsReadOnly(), page.Id.ToString()));
                p.ContextMenuItems.Add(new("Action.AddVariant", null, facade => facade.UserInterface.OpenFlow(new AddSinglePhotoProductVariantFlow(page.Product, page.ProductOptions, [page.Id]))));
                p.ContextMenuItems.Add(new("Action.Duplicate", null, facade => facade.OrderCreator.ExecuteSinglePhotoProductPageCommand([page.Id], SinglePhotoProductPageCommandType.Duplicate)));
                p.ContextMenuItems.Add(null);
                p.ContextMenuItems.Add(new("Remove", null, facade => facade.OrderCreator.ExecuteSinglePhotoProductPageCommand([page.Id], SinglePhotoProductPageCommandType.Remove)));
            }

            yield return p;
        }
    }

    public IEnumerable<Photo> GetSelectedSlideshowPhotos(State state)
    {
        foreach (Photo photo in GetSelectedPhotos(state))
        {
            // Clearing OnSlideshow stops a slideshow photo from offering another slideshow. Only
            // the fresh copies yielded here are affected, because each enumeration builds new
            // Photo objects.
            photo.OnSlideshow = null;
            yield return photo;
        }
    }

    public override SelectFilesController GetSelectFilesController(State state)
    {
        // A new controller is created on every call, carrying the same product identification.
        return new SinglePhotoProductSelectFilesController(_productIdentification);
    }

    public async Task ToggleAllSelectedPhotos(AppFacade facade, bool toggle)
    {
        if (toggle)
        {
            // Selecting all uses GetSelectedPhotos on the state being changed, so it follows the
            // all-variants mode. Both branches clear the current page so no single page stays
            // highlighted.
            await facade.ChangeState((State fState) => fState with
            {
                CurrentOrderPageId = null,
                ToggledOrderPageIds = GetSelectedPhotos(fState).Select(x => x.OrderPageId).ToImmutableList()
            });
        }
        else
        {
            await facade.ChangeState((State fState) => fState with
            {
                CurrentOrderPageId = null,
                ToggledOrderPageIds = fState.ToggledOrderPageIds.Clear()
            });
        }
    }

    /// <summary>
    /// Lists the current folder's media for picking. Files already used by an order page of this
    /// product show as selected with quantity controls; the rest offer to add a print.
    /// </summary>
    public class SinglePhotoProductSelectFilesController : SelectFilesController
    {
        private ProductIdentification _productIdentification;

        public SinglePhotoProductSelectFilesController(ProductIdentification productIdentification)
        {
            _productIdentification = productIdentification;
        }

        public override bool CanSelectAll()
        {
            return true;
        }

        public override IEnumerable<Photo> GetSelectableFiles(State state)
        {
            AppFacade facade = ServiceLocator.GetService<AppFacade>();
            IReadOnlyList<OrderPage> actualOrderPages = state.GetOrderPages(_productIdentification);

            // With no order page yet, the quality check uses the first logical page for the
            // product's selected options. Its short and long sizes are the min and max of
            // MinLength, MaxLength and FixedSide: for 100, 150 and 120 that gives 100 and 150.
            LogicalPage lp = _productIdentification.Product.GetLogicalPages(state.GetSelectedOptionsContextFor(_productIdentification.Product, _productIdentification.ProductOptions.ToImmutableDictionary()))
                                       .FirstOrDefault();
            double lPageMinSize = Math.Min(lp.MinLength, Math.Min(lp.MaxLength, lp.FixedSide));
            double lPageMaxSize = Math.Max(lp.MinLength, Math.Max(lp.MaxLength, lp.FixedSide));
            double qualityFactor = facade.Settings.ImageQualityValue / 100.0;

            foreach (MediaEntry mediaEntry in state.CurrentMediaEntries)
            {
                // MediaFile
                if (mediaEntry is MediaFile mediaFile)
                {
                    // A file counts as selected when any order page of this product already
                    // references it by Id; the first such page is used.
                    OrderPage? page = actualOrderPages.FirstOrDefault(x => x.MediaFile?.Id == mediaFile.Id);

                    // Check image quality
                    bool showWarning = false;
                    // This follows the same short-side and long-side rule as GetSelectedPhotos,
                    // but against the logical page sizes, since there is no flexy page yet.
                    if (mediaFile.HasInformation && qualityFactor > 0)
                    {
                        uint minFileLen = Math.Min(mediaFile.Width, mediaFile.Height);
                        uint maxFileLen = Math.Max(mediaFile.Width, mediaFile.Height);
                        double minLengthRequired = lPageMinSize * qualityFactor;
                        double maxLengthRequired = lPageMaxSize * qualityFactor;
                        showWarning = minFileLen < minLengthRequired || maxFileLen < maxLengthRequired;
                    }

                    // Photo
                    Photo p = new()
                    {
                        Id = mediaEntry.Id,
                        MediaFile = mediaFile,
                        IsLoading = mediaFile.IsLoading,
                        LoadingException = mediaFile.LoadingException,
                        Name = mediaFile.DisplayName,
                        SvgProvider = new FileInfoSvgProvider(mediaFile.Files),
                        CanSelect = true,
                        OnSlideshow = (facade) => facade.UserInterface.OpenFlow(new SlideshowFlow((t) => GetSlideshowFiles(t).ToList().AsReadOnly(), mediaEntry.Id)),
                        Warning = showWarning ? "LowQuality" : null,
                    };

                    // Toggling reuses the select or unselect callback, so a click adds a print for
                    // an unused file and removes the page for a used one.
                    if (page == null)
                    {
                        p.IsSelected = false;
                        p.OnSelect = facade => facade.OrderCreator.AddPrint(mediaFile, _productIdentification);
                        p.OnToggle = p.OnSelect;
                    }
                    else
                    {
                        p.IsSelected = true;
                        p.OnUnselect = facade => facade.OrderCreator.RemovePrint(page.Id);
                        p.OnToggle = p.OnUnselect;

                        // Quantity
                        p.OrderPageId = page.Id;
                        p.Quantity = page.Quantity;
                        p.SupportsQuantity = true;
                        p.OnIncrementQuantity = facade => facade.OrderCreator.AdjustPrintQuantity([page.Id], 1);
                        p.OnDecrementQuantity = facade => facade.OrderCreator.AdjustPrintQuantity([page.Id], -1);
                    }

                    yield return p;
                }
                else if (mediaEntry is MediaDirectory mediaDirectory)
                {
                    // Directories in the current entries are yielded as directory items, keeping
                    // the folder listing in its original order alongside the files.
                    yield return GetMediaDirectoryPhoto(mediaDirectory);
                }
            }
        }

        public override Task OnSelectAll(AppFacade facade)
        {
            // Bulk selection is delegated to OrderCreator for this product identification rather
            // than looping over the Photos built above.
            return facade.OrderCreator.AddAllPhotosAsPrints(_productIdentification);
        }

        public override Task OnUnselectAll(AppFacade facade)
        {
            return facade.OrderCreator.RemoveAllPhotosFromPrints(_productIdentification);
        }
    }
}

/// <summary>
/// Dropping a background onto a flexy page applies it as that page's SheetBackground item. Any
/// other target is rejected.
/// </summary>
public class BackgroundDragBehavior : DragBehavior
{
    private ProductBackground _background;

    public BackgroundDragBehavior(ProductBackground background)
    {
        _background = background;
    }

    /// <summary>
    /// Backgrounds, cliparts and layouts all target only the page drop area.
    /// </summary>
    public override IEnumerable<string> CanDragToTypes()
    {
        yield return "flexy-page-drop-area";
    }

    public override bool DropOnTarget(object target, double normX, double normY)
    {
        if (target is FlexyPage fl)
        {
            fl.ApplyBackground(_background.GetPageItem(), FlexyPageItemKnownType.SheetBackground);
            return true;
        }

        return false;
    }
}

/// <summary>
/// Adds the clipart to a flexy page at the normalized drop coordinates. Other targets are rejected.
/// </summary>
public class ClipartDragBehavior : DragBehavior
{
    private ProductClipart _clipart;

    public ClipartDragBehavior(ProductClipart clipart)
    {
        _clipart = clipart;
    }

    public override IEnumerable<string> CanDragToTypes()
    {
        yield return "flexy-page-drop-area";
    }

    public override bool DropOnTarget(object target, double normX, double normY)
    {
        if (target is FlexyPage f)
        {
            f.AddClipart(_clipart, normX, normY);
            return true;
        }

        return false;
    }
}

/// <summary>
/// CanDragToTypes names the drop-area types a drag may hover over. DropOnTarget applies the drop
/// and returns true only if the target took it.
/// </summary>
public abstract class DragBehavior
{
    public abstract IEnumerable<string> CanDragToTypes();

    public abstract bool DropOnTarget(object target, double normX, double normY);
}

/// <summary>
/// Moves an existing page item. Every item may go onto a page, but only user-sourced images may
/// also go onto an image drop area.
/// </summary>
public sealed class FlexyPageItemDragBehavior : DragBehavior
{
    private FlexyPageItem _dragSource;
    private FlexyDragSourceType _dragSourceType;

    public FlexyPageItemDragBehavior(FlexyPageItem dragSource, FlexyDragSourceType dragSourceType)
    {
        _dragSource = dragSource;
        _dragSourceType = dragSourceType;
    }

    public override IEnumerable<string> CanDragToTypes()
    {
        yield return "flexy-page-drop-area";
        if (_dragSource is FlexyImage fl && fl.Source == FlexyImageSource.User)
            yield return "flexy-image-drop-area";
    }

    public override bool DropOnTarget(object target, double normX, double normY)
    {
        // Both branches hand the same source, kind and position to the target's AcceptDrop. When
        // the target is an item, the args also set FromApplicableObject, and the target decides
        // the outcome.
        if (target is FlexyPage f)
            return f.AcceptDrop(new FlexyAcceptDropArgs(){ DragSourceType = _dragSourceType, DragSource = _dragSource, NormX = normX, NormY = normY});

        if (target is FlexyPageItem flx)
            return flx.AcceptDrop(new FlexyAcceptDropArgs(){ DragSourceType = _dragSourceType, DragSource = _dragSource, NormX = normX, NormY = normY, FromApplicableObject = true});

        return false;
    }
}

/// <summary>
/// Dropping a layout onto a flexy page applies it to that page. Any other target is rejected.
/// </summary>
public class PageLayoutDragBehavior : DragBehavior
{
    private ProductPageLayout _pageLayout;

    public PageLayoutDragBehavior(ProductPageLayout pageLayout)
    {
        _pageLayout = pageLayout;
    }

    public override IEnumerable<string> CanDragToTypes()
    {
        yield return "flexy-page-drop-area";
    }

    public override bool DropOnTarget(object target, double normX, double normY)
    {
        if (target is FlexyPage f)
        {
            f.ApplyLayout(_pageLayout);
            return true;
        }

        return false;
    }
}

/// <summary>
/// The state is kept so a file dropped onto a page can be given that page's flexy context.
/// </summary>
public class MediaFileDragBehavior : DragBehavior
{
    private MediaFile _mediaFile;
    private State _state;

    public MediaFileDragBehavior(MediaFile mediaFile, State state)
    {
        _mediaFile = mediaFile;
        _state = state;
    }

    public override IEnumerable<string> CanDragToTypes()
    {
        yield return "flexy-page-drop-area";
        yield return "flexy-image-drop-area";
    }

    public override bool DropOnTarget(object target, double normX, double normY)
    {
        if (target is FlexyPage fl)
        {
            fl.AddUserImage(_mediaFile.Id, _mediaFile.Width, _mediaFile.Height, _state.GetFlexyPageContext(fl.Id));
            return true;
        }

        // Dropping onto an image replaces its source and size with this file's, then calls Fill.
        // Images whose source is not User refuse the drop.
        if (target is FlexyImage f)
        {
            if (f.Source == FlexyImageSource.User)
            {
                f.SourceId = _mediaFile.Id;
                f.SourceWidth = _mediaFile.Width;
                f.SourceHeight = _mediaFile.Height;
                f.Fill();
                return true;
            }
            else
                return false;
        }

        return false;
    }
}
