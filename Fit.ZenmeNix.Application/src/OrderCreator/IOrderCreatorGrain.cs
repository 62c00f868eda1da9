/*
 * Declares the asynchronous contract of an order-editing grain. Callers address it by an integer
 * key and drive it with commands that carry IDs, option dictionaries, media files, coordinates or
 * delegates. The commands cover prints, order compositions, flexy pages, media directories,
 * sorting, preloading, saving and PDF export. The interface holds no state or logic of its own, so
 * any order of calls, and what each call does on missing IDs, is decided by the implementing
 * grain.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.CompositionProduct;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Application.OrderCreator;

/// <summary>
/// Extending IGrainWithIntegerKey makes the grain's identity a single integer, so every caller that
/// uses the same key reaches the same activation and its state. IFlushable adds members that are
/// declared elsewhere.
/// </summary>
public interface IOrderCreatorGrain: IGrainWithIntegerKey, IFlushable
{
  Task AddAllPhotosAsPrints(ProductIdentification productIdentification);
  Task AddAllPhotosToOrderComposition(string orderCompositionId);
  Task AddDirectory(MediaDirectoryLoader loader);
  Task AddOrderImage(MediaFile mediaFile, string pageId);
  Task AddPrint(MediaFile mediaFile, ProductIdentification productIdentification);
  Task AdjustOrderCompositionQuantity(string orderCompositionId, int quantity);
  Task AdjustPrintQuantity(ICollection<string> mediaFileIds, int quantity);
  Task ApplyCompositionTemplate(string id, string templateId);
  Task<bool> CanExportAsPdf(string orderCompositionId);
  Task ChangeCompositionProductOptions(string categoryId, IDictionary<string, string> compositionProductOptions);
  Task ChangeCurrentProductOptions(IDictionary<string, string> currentProductOptions);
  Task ChangeDirectory(string directoryPath);
  Task ChangeMediaEntriesSorting(MediaEntrySortPropertyValue value, bool reverseDirection);
  Task ChangeSinglePhotoProductOptions(ICollection<string> mediaFileIds, IDictionary<string, string> singlePhotoProductOptions);
  Task ChangeSortingPosition(string targetId, string pivotId, bool placeAfter);
  /// <summary>
  /// The caller passes a function from the old State to the new one rather than a finished value.
  /// The change is therefore computed from the State the grain holds when the call runs, not from a
  /// copy the caller read earlier.
  /// </summary>
  Task ChangeState(Func<State, State> newState);
  Task ConfirmSelectedOrderPages(bool fromPageNavigator);
  Task ConsolidateLoadingMediaFiles();
  Task CreateComposition();
  /// <summary>
  /// The x and y doubles give the drop position, and pageId names the flexy page being dropped
  /// onto.
  /// </summary>
  Task DropApplicableObjectOnFlexyObject(string pageId, double x, double y);
  Task DropApplicableObjectOnWorkingArea();
  Task DropFlexyObject(string targetPageId, FlexyDragSourceType sourceType, string sourceId, double x, double y);
  Task DuplicateAndChangeSinglePhotoProductOptions(ICollection<string> mediaFileIds, IDictionary<string, string> singlePhotoProductOptions);
  Task EnqueueAsyncImageGeneration(AsyncImageGenerator asyncImageGenerator, AsyncImageGenerator.ImageArgs imageArgs);
  Task EnsureFilterPreviewsPreparation(bool onDemandWhenStateIsNotInitialized);
  Task ExecuteCommand(OrderCreatorCommandType type);
  Task ExecuteCompositionProductPageCommand(string pageId, CompositionProductPageCommandType type);
  Task ExecuteFlexyImageCommand(string imageId, FlexyImageCommandType type);
  Task ExecuteFlexyPageItemCommand(string FlexyPageItemId, FlexyPageItemCommandType type);
  Task ExecuteSinglePhotoProductPageCommand(ICollection<string> mediaFileIds, SinglePhotoProductPageCommandType type);
  Task ExportAsPdf(string orderCompositionId, string fileName, double customDpi);
  Task LoadOrder(string orderCompositionId);
  /// <summary>
  /// The modifier delegate is applied to each image whose id is listed, so a single call can edit
  /// several images in the same way.
  /// </summary>
  Task ModifyFlexyImage(ICollection<string> imageIds, Action<FlexyImage> modifier);
  Task ModifyFlexyPage(string pageId, Action<FlexyPage> modifier);
  Task ModifyFlexyPageItem(string pageItemId, Action<FlexyPageItem> modifier);
  /// <summary>
  /// Unlike ModifyFlexyPage, this modifier also receives a FlexyPageContext alongside the page.
  /// </summary>
  Task ModifyFlexyPageWithContext(string pageId, Action<FlexyPage, FlexyPageContext> modifier);
  Task ModifyFlexyText(string textId, Action<FlexyText> modifier);
  Task PreloadCurrentMediaFiles();
  Task PreloadSelectedMediaFiles();
  Task Promote(List<string> list);
  Task PromoteFilesByVisibility(List<string> list);
  Task PromoteSelectedFiles();
  Task ReloadCatalog();
  Task RemoveAllPhotosFromOrderComposition(string orderCompositionId);
  Task RemoveAllPhotosFromPrints(ProductIdentification productIdentification);
  Task RemoveOrderImage(string mediaFileId);
  Task RemovePrint(string mediaFileId);
  Task RemoveProduct(ProductIdentification productIdentification);
  Task Reset();
  /// <summary>
  /// The @ prefix lets the C# keyword override be used as the parameter name.
  /// </summary>
  Task Save(bool @override);
  Task SelectFlexyPageItem(string FlexyPageItemId);
  Task SetCurrentPage(string pageId);
  Task SetCurrentProduct(Product product);
  Task SetCurrentProductOptions(ImmutableDictionary<string, string> options);
  Task SetOrderCompositionQuantity(string orderCompositionId, int quantity);
  Task SetPrintQuantity(string mediaFileId, int quantity);
  Task StartDrag(ApplicableObject applicableObject);
  Task StopLoadingMediaFiles();
  Task StoreOpenedOrderPages();
  Task StoreSelectedMediaFiles();
  Task ToggleOrderPage(string pageId);
  Task UpdateFiles(List<MediaFile> liste);
  Task UpdateImagesCorrections();
}
