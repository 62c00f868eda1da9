/*
 * Declares the Orleans grain contract for building a photo order, plus the enums its calls take.
 * Callers reach the grain by an integer key. Its awaitable calls add or remove photos as prints or
 * in compositions, change product options, quantities and sorting, and edit flexy pages and their
 * items. Other calls run undo and clipboard commands and load, save, reset or export the order.
 */
using System.Collections.Immutable;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Orleans;

namespace Fit.ZenmeNix.Application.OrderCreator;

/// <summary>
/// Besides its own members, the grain also exposes whatever IFlushable declares.
/// </summary>
public interface IOrderCreatorGrain : IGrainWithIntegerKey, IFlushable
{
    Task AddAllPhotosAsPrints(ProductIdentification productIdentification);
    Task AddAllPhotosToOrderComposition(string orderCompositionId);
    Task AddDirectory(MediaDirectoryLoader directory);
    Task AddOrderImage(MediaFile mediaFile, string orderCompositionId);
    Task AddPrint(MediaFile MediaFile, ProductIdentification productIdentification);
    /// <summary>
    /// Takes a signed change, whereas SetOrderCompositionQuantity takes a quantity outright.
    /// </summary>
    Task AdjustOrderCompositionQuantity(string orderCompositionId, int quantityChange);
    /// <summary>
    /// Accepts several order page ids, so one change can target many prints in a single call,
    /// unlike SetPrintQuantity, which takes one id.
    /// </summary>
    Task AdjustPrintQuantity(ICollection<string> orderPageIds, int quantityChange);
    Task ApplyCompositionTemplate(string orderCompositionId, string templateId);
    Task<bool> CanExportAsPdf(string orderCompositionId);
    Task ChangeCompositionProductOptions(string orderCompositionId, IDictionary<string, string> changedOptions);
    Task ChangeCurrentProductOptions(IDictionary<string, string> changedOptions);
    Task ChangeDirectory(string mediaDirectoryId);
    Task ChangeMediaEntriesSorting(MediaEntrySortPropertyValue property, bool byAscending);
    Task ChangeSinglePhotoProductOptions(ICollection<string> orderPageId, IDictionary<string, string> changedOptions);
    Task ChangeSortingPosition(string sourceOrderImageId, string targetOrderImageId, bool before);
    /// <summary>
    /// Takes a mapping from one State to another rather than a replacement State value.
    /// </summary>
    Task ChangeState(Func<State, State> function);
    Task ConfirmSelectedOrderPages(bool t);
    Task ConsolidateLoadingMediaFiles();
    Task CreateComposition();
    Task DropApplicableObjectOnFlexyObject(string dropTargetId, double normX, double normY);
    Task DropApplicableObjectOnWorkingArea();
    /// <summary>
    /// The drag source is identified by both an id and a FlexyDragSourceType, and the drop position
    /// is passed as two doubles alongside the target id.
    /// </summary>
    Task DropFlexyObject(string dragSourceId, FlexyDragSourceType dragSourceType, string dropTargetId, double normX, double normY);
    Task DuplicateAndChangeSinglePhotoProductOptions(ICollection<string> orderPageIds, IDictionary<string, string> changedOptions);
    /// <summary>
    /// The arguments are the nested ImageArgs type of the generator being passed.
    /// </summary>
    Task EnqueueAsyncImageGeneration(AsyncImageGenerator generator, AsyncImageGenerator.ImageArgs args);
    Task EnsureFilterPreviewsPreparation(bool start);
    Task ExecuteCommand(OrderCreatorCommandType action);
    Task ExecuteCompositionProductPageCommand(string orderPageId, CompositionProductPageCommandType action);
    Task ExecuteFlexyImageCommand(string flexyPageItemId, FlexyImageCommandType action);
    Task ExecuteFlexyPageItemCommand(string flexyPageItemId, FlexyPageItemCommandType action);
    Task ExecuteSinglePhotoProductPageCommand(ICollection<string> orderPageIds, SinglePhotoProductPageCommandType action);
    Task ExportAsPdf(string orderCompositionId, string path, double dpi);
    Task LoadOrder(string orderId);
    /// <summary>
    /// Takes a collection of ids, so the same update action can be applied to several flexy images
    /// at once.
    /// </summary>
    Task ModifyFlexyImage(ICollection<string> flexyPageItemIds, Action<FlexyImage> updateAction);
    Task ModifyFlexyPage(string flexyPageId, Action<FlexyPage> updateAction);
    Task ModifyFlexyPageItem(string flexyPageItemId, Action<FlexyPageItem> updateAction);
    /// <summary>
    /// Like ModifyFlexyPage, but the update action also receives a FlexyPageContext.
    /// </summary>
    Task ModifyFlexyPageWithContext(string flexyPageId, Action<FlexyPage, FlexyPageContext> updateAction);
    Task ModifyFlexyText(string flexyPageItemId, Action<FlexyText> updateAction);
    Task PreloadCurrentMediaFiles();
    Task PreloadSelectedMediaFiles();
    Task Promote(List<string> ids);
    Task PromoteFilesByVisibility(List<string> ids);
    Task PromoteSelectedFiles();
    Task ReloadCatalog();
    Task RemoveAllPhotosFromOrderComposition(string orderCompositionId);
    Task RemoveAllPhotosFromPrints(ProductIdentification productIdentification);
    Task RemoveOrderImage(string orderImageId);
    Task RemovePrint(string orderPageId);
    Task RemoveProduct(ProductIdentification productIdentification);
    Task Reset();
    Task Save(bool process);
    Task SelectFlexyPageItem(string flexyPageItemId);
    Task SetCurrentPage(string orderPageId);
    Task SetCurrentProduct(Product product);
    Task SetCurrentProductOptions(ImmutableDictionary<string, string> options);
    Task SetOrderCompositionQuantity(string orderCompositionId, int quantity);
    Task SetPrintQuantity(string orderPageId, int quantity);
    Task StartDrag(ApplicableObject applicableObject);
    Task StopLoadingMediaFiles();
    Task StoreOpenedOrderPages();
    Task StoreSelectedMediaFiles();
    Task ToggleOrderPage(string orderPageId);
    Task UpdateFiles(List<MediaFile> mediaFiles);
    Task UpdateImagesCorrections();
}

/// <summary>
/// Selects the property that ChangeMediaEntriesSorting sorts by; direction is a separate flag.
/// </summary>
public enum MediaEntrySortPropertyValue
{
    Name, TakenDate
}

/// <summary>
/// Passed to ExecuteSinglePhotoProductPageCommand together with one or more order page ids.
/// </summary>
public enum SinglePhotoProductPageCommandType
{
    ApplyUniformToFill,
    ApplyUniform,
    RotateCrop,
    Duplicate,
    Remove
}

/// <summary>
/// Passed to ExecuteCommand and covers undo history and clipboard operations.
/// </summary>
public enum OrderCreatorCommandType
{
    ResetUndo,
    Undo,
    Redo,
    Copy,
    Cut,
    Paste
}
