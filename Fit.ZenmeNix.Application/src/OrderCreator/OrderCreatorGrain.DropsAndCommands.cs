/*
 * Handles the order editor's page confirmation, composition building, drag-and-drop of page items,
 * single-photo duplication, background image generation and the undo, clipboard, page and item
 * commands. Most handlers edit the mutable order pages in pOrderState in place and queue immutable
 * State updates as delegates in stateChanges. A handler that changes page content usually ends
 * with DoApplyImages(true) followed by DoUpdateOrderPages, in that order. Handlers that must be
 * undoable call DoRegisterUndoableState before they mutate anything, and the undo commands swap
 * whole snapshots of State and order pages.
 */
using System.Collections.Immutable;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Fit.Flazor;
using NLog;
using Force.DeepCloner;

namespace Fit.ZenmeNix.Application.OrderCreator;

public partial class OrderCreatorGrain : FlazorGrain, IOrderCreatorGrain
{
    /// <summary>
    /// Either discards every unconfirmed order page and image, or marks all of them confirmed, and
    /// then republishes the pages.
    /// </summary>
    Task IOrderCreatorGrain.ConfirmSelectedOrderPages(bool doConfirm)
    {
        // A rejection keeps only what was confirmed before; confirmed pages and images survive.
        if (!doConfirm)
        {
            // delete all media files and state images associated to the
            // unconfirmed order pages
            foreach (var kvp in pOrderState.OrderPages.ToList())
            {
                // Pages that are already confirmed stay in place; only the pending ones are
                // dropped from the mutable page map.
                if (!kvp.Value.Confirmed)
                {
                    pOrderState.OrderPages.Remove(kvp.Key);
                }
                
                // The immutable image map is cleaned separately from the page map. This delegate
                // is queued on each pass of the loop, and passes after the first find no
                // unconfirmed images left to remove.
                stateChanges.Add(fState => fState with
                    { OrderImages = fState.OrderImages.RemoveRange(fState.OrderImages.Where(x => !x.Value.Confirmed).Select(x => x.Key)) });
            }
        }
        else
        {
            // Confirmation marks every page, not only the selected ones, because every page is
            // flagged in place.
            foreach (var kvp in pOrderState.OrderPages.ToList())
                kvp.Value.Confirmed = true;
            
            // The loop walks the dictionary that fState held when the loop began. Reassigning
            // fState inside the loop does not disturb that walk, because each SetItem returns a
            // new immutable map.
            stateChanges.Add(fState =>
            {
                foreach (var image in fState.OrderImages)
                    fState = fState with { OrderImages = fState.OrderImages.SetItem(image.Key, image.Value with { Confirmed  = true }) };
                return fState;
            });
        }
        
        // The page list is republished on both the reject and the confirm paths.
        DoUpdateOrderPages();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds the current composition's pages from its user images, replacing any pages it
    /// already had, and stores the composition in State.
    /// </summary>
    async Task IOrderCreatorGrain.CreateComposition()
    {
        var state = await GetState();
        var product = state.CurrentProduct;
        // Single-photo products keep one page per photo and are never composed.
        if (product is SinglePhotoProduct)
            return;

        // The selected options are resolved once. They feed both the quantity and the page
        // generator, so those two always agree.
        var selectedOptions = state.GetSelectedOptionsContextFor(product, state.CurrentProductOptions[product]);
        // Quantity starts equal to the suggested multiple, and both values come from the same call
        // with the same options.
        var composition = new OrderComposition
        {
            Id = state.CurrentOrderCompositionId!,
            Product = state.CurrentProduct!,
            ProductOptions = state.CurrentProductOptions[state.CurrentProduct]!,
            Quantity = product.GetSuggestedQuantityMultiply(selectedOptions),
            SuggestedQuantityMultiply = product.GetSuggestedQuantityMultiply(selectedOptions)
        };
        
        // create fresh composition (of flexy pages)

        var allUserImages = new List<UserImage>();
        
        // Only the composition's images whose media file is still known are used, and they are
        // taken in their Position order. The photo sequence of the generated pages follows that order.
        foreach (var mediaFile in state.OrderImages
                     .Where(x => x.Value.OrderCompositionId == composition.Id && pOrderState.AllMediaFiles.ContainsKey(x.Value.MediaFile.Id))
                     .Select(x => x.Value)
                     .OrderBy(x => x.SortingPosition)
                     .Select(x => x.MediaFile)
                     .ToList())
            allUserImages.Add(new UserImage(mediaFile.Id, mediaFile.Width, mediaFile.Height, mediaFile.CreationTime));
        
        // A product that is not a CompositionProduct yields no flexy pages, yet the old pages
        // below are still removed. Such a composition ends up with no pages.
        var cpProduct = product as CompositionProduct;
        
        var allFlexyPages = new List<FlexyPage>();
        if (cpProduct != null)
        {
            // The product decides how many pages to create and how the ordered user images are
            // spread over them.
            foreach (var flexyPage in cpProduct.CreateFlexyPagesFromUserImages(selectedOptions, allUserImages))
                allFlexyPages.Add(flexyPage);
        }

        // always begin by removing all order pages having composition id of the new composition
        foreach (var alreadyExistingOrderPage in pOrderState.OrderPages.ToList())
            if (alreadyExistingOrderPage.Value.OrderCompositionId == composition.Id)
                pOrderState.OrderPages.Remove(alreadyExistingOrderPage.Key);
        
        // prepare order pages with the flexy pages composition created above
        var pos = 0;
        var ids = new List<string>();
        foreach (var flexyPage in allFlexyPages)
        {
            // Each page gets a new id and a position in generation order. For example, three
            // generated pages get positions 0, 1 and 2 under the same composition id.
            var orderPageId = IdGenerator.GenerateId();
            ids.Add(orderPageId);
            var orderPage = new OrderPageInfo
                { Id = orderPageId, FlexyPage = flexyPage, Position = pos++, OrderCompositionId = composition.Id };
            pOrderState.OrderPages[orderPageId] = orderPage;
        }
        
        // CurrentGroupId is read from the rebuilt page map when the delegate runs. If the current
        // page was among the removed ones, or no page is current (looked up as an empty key), the
        // group becomes null.
        stateChanges.Add(fState =>
        {
            fState = fState with
            {
                OrderCompositions = fState.OrderCompositions.SetItem(composition.Id, composition),
                CurrentGroupId = this.pOrderState.OrderPages.GetValueOrDefault(fState.CurrentOrderPageId ?? string.Empty)?.GroupId
            };

            return fState;
        });

        // Images are applied before the pages are published, so the new pages already show their
        // photos.
        await DoApplyImages(true);
        DoUpdateOrderPages();
    }

    /// <summary>
    /// Drops the object currently being dragged from the working area onto a flexy page or item
    /// given by its id.
    /// </summary>
    async Task IOrderCreatorGrain.DropApplicableObjectOnFlexyObject(string dropTargetId, double normX,
        double normY)
    {
        var applicationObject = pState.ApplicationObjectUnderDrag;
        // This needs both a dragged object and a drag behaviour; without a behaviour there is
        // nothing that can carry out the drop.
        if (applicationObject is not { DragBehavior: { } })
            return;

        if (pOrderState.TryGetFlexyObjectById(dropTargetId, out var dropTargetResult))
        {
            // The behaviour reports whether the target took the drop. Only an accepted object
            // leaves the working area, and the Contains check keeps the removal harmless if it is
            // already gone.
            if (applicationObject.DragBehavior.DropOnTarget(dropTargetResult.FoundObject, normX, normY))
                stateChanges.Add(fState =>
                {
                    if (fState.WorkingAreaItems.Contains(applicationObject))
                        fState = fState with { WorkingAreaItems = fState.WorkingAreaItems.Remove(applicationObject) };
                    return fState;
                });

            // Images are reapplied whenever the target id resolves, whether or not the drop was
            // accepted.
            await DoApplyImages(true);
            DoUpdateOrderPages();
        }
    }

    /// <summary>
    /// Parks the dragged object in the working area and ends the drag.
    /// </summary>
    Task IOrderCreatorGrain.DropApplicableObjectOnWorkingArea()
    {
        var applicationObject = pState.ApplicationObjectUnderDrag;
        if (applicationObject == null)
            return Task.CompletedTask;

        // The drag is cleared at once, before the queued state change runs.
        pState.ApplicationObjectUnderDrag = null;

        stateChanges.Add(fState =>
        {
            // The Contains check keeps the working area free of duplicates when the same object is
            // dropped there twice.
            if (!fState.WorkingAreaItems.Contains(applicationObject))
                fState = fState with { WorkingAreaItems = fState.WorkingAreaItems.Add(applicationObject) };
            return fState;
        });
        return Task.CompletedTask;
    }

    /// <summary>
    /// Moves a flexy item, or its content, onto another item or page, or out to the working area
    /// when no target id is given.
    /// </summary>
    async Task IOrderCreatorGrain.DropFlexyObject(string dragSourceId, FlexyDragSourceType dragSourceType, string? dropTargetId, double normX, double normY)
    {
        if (!pOrderState.TryGetFlexyObjectById(dragSourceId, out var dragSourceResult))
            return;
        
        var relatedPageIds = new HashSet<string> { dragSourceResult.OrderPage.Id };
        
        // An empty target means the drop happened outside every page. The item becomes a
        // working-area object that can later be dropped again through
        // DropApplicableObjectOnFlexyObject.
        if (StringUtils.IsNullOrEmpty(dropTargetId))
        {
            // The working-area copy gets its own id, so lookups by id never confuse it with the
            // original still on the page.
            var clonedFlexyPageItem = CloneWithNewId(dragSourceResult.FlexyPageItem);
            var newApplicableObject = new ApplicableObject
            {
                DragBehavior = new FlexyPageItemDragBehavior(clonedFlexyPageItem, dragSourceType),
                SvgProvider = clonedFlexyPageItem.GetSvgProvider()
            };
            stateChanges.Add(fState =>
            {
                fState = fState with
                {
                    WorkingAreaItems = fState.WorkingAreaItems.Add(newApplicableObject)
                };
                return fState;
            });
            
            // The origin is changed only after the copy exists. RemoveAfterDrop uses the source
            // type to decide what to take away from the source item or page.
            dragSourceResult.FlexyPageItem.RemoveAfterDrop(dragSourceType, dragSourceResult.FlexyPage);
        }
        else
        {
            // A target id that no longer resolves ends the drop with no change at all, and images
            // are not reapplied.
            if (!pOrderState.TryGetFlexyObjectById(dropTargetId, out var dropTargetResult))
                return;
        
            relatedPageIds.Add(dropTargetResult.OrderPage.Id);
            var dragSource = dragSourceResult.FoundObject;
            var dropTarget = dropTargetResult.FoundObject;

            // An item target is tried first. Only when it is not an item, or refuses the drop, is
            // a page target considered.
            if (dropTarget is FlexyPageItem flexyPageItem &&
                flexyPageItem.AcceptDrop(new FlexyAcceptDropArgs
                {
                    DragSource = dragSource,
                    DragSourceType = dragSourceType,
                    NormX = normX,
                    NormY = normY
                }))
            {
                // The source is emptied only after the target has accepted, so a refused drop
                // leaves everything as it was.
                dragSourceResult.FlexyPageItem.RemoveAfterDrop(dragSourceType, dragSourceResult.FlexyPage);
                
                // The receiving item becomes the selected one.
                stateChanges.Add(fState =>
                {
                    return fState with
                    {
                        SelectedFlexyPageItemId = flexyPageItem.Id
                    };
                });
            }
            // A content drag places a copy of the content, with its own id, as the item it comes
            // from stays where it is, emptied.
            else if (dropTarget is FlexyPage flexyPage && flexyPage.AcceptDrop(new FlexyAcceptDropArgs
                     {
                         DragSource = dragSourceType == FlexyDragSourceType.Content ? CloneWithNewId(dragSourceResult.FlexyPageItem) : dragSource,
                         DragSourceType = dragSourceType,
                         NormX = normX,
                         NormY = normY
                     }))
            {
                dragSourceResult.FlexyPageItem.RemoveAfterDrop(dragSourceType, dragSourceResult.FlexyPage);
                // Dropping on a page also makes that page the current one.
                stateChanges.Add(fState => fState with
                {
                    CurrentOrderPageId = dropTargetResult.OrderPage.Id
                });
            }
        }
        
        await DoApplyImages(true);        
        DoUpdateOrderPages();

        // Deep-copies an item and gives only the copy's own Id a new value. Every other property
        // is kept as the deep clone made it.
        static FlexyPageItem CloneWithNewId(FlexyPageItem item)
        {
            var clone = item.DeepClone();
            clone.Id = IdGenerator.GenerateId();
            return clone;
        }
    }

    /// <summary>
    /// For each given single-photo page, adds a copy carrying the changed options and hands it to
    /// DoChangeSinglePhotoProductOptions.
    /// </summary>
    Task IOrderCreatorGrain.DuplicateAndChangeSinglePhotoProductOptions(ICollection<string> orderPageIds,
        IDictionary<string, string> changedOptions)
    {
        return StackDuplicateAndChangeSinglePhotoProducts(orderPageIds, changedOptions);
        
        async Task StackDuplicateAndChangeSinglePhotoProducts(ICollection<string> orderPageIds, IDictionary<string, string> changedOptions)
        {
            var state = await GetState();
            // One undo snapshot is taken before the loop, so the whole batch undoes in one step.
            await DoRegisterUndoableState();
            
            // do for each selected order page
            foreach (var orderPageId in orderPageIds)
            {
                // Each id must exist; the dictionary indexer throws KeyNotFoundException for an
                // unknown one.
                var orderPage = this.pOrderState.OrderPages[orderPageId];
                var product = orderPage.Product;
                
                // remove the unused orderPageId option from the previous selected options
                var previousSelectedOptions = ProductOptionMap.From(state.GetSelectedOptionsContextFor(product,
                    orderPage.ProductOptions.ToImmutableDictionary()));
                
                // create a new page on the basis of the original one
                var clonedFlexyPage = orderPage.FlexyPage.DeepClone();
                // The cloned page and every one of its items get new ids, so id lookups do not hit
                // the original page's objects.
                clonedFlexyPage.Id = IdGenerator.GenerateId();
                foreach (var opItem in clonedFlexyPage.GetAllFlexyPageItems())
                    opItem.Id = IdGenerator.GenerateId();
                    
                // The copy shares the original's media file, position, product, options and
                // quantity. Only the options change afterwards.
                var newOrderPage = new OrderPageInfo
                {
                    Id = IdGenerator.GenerateId(),
                    MediaFile = orderPage.MediaFile,
                    FlexyPage = clonedFlexyPage,
                    Position = orderPage.Position,
                    Product = orderPage.Product,
                    ProductOptions = orderPage.ProductOptions,
                    Quantity = orderPage.Quantity
                };
                
                // add the new page to the list of pages
                this.pOrderState.OrderPages[newOrderPage.Id] = newOrderPage;

                // force the new page to have the changed product options, and remove the current one
                await DoChangeSinglePhotoProductOptions(newOrderPage.Id, changedOptions);
            }

            // deselect all order pages following page changes
            if (orderPageIds.Count > 1)
                stateChanges.Add(fState => fState with
                {
                    ToggledOrderPageIds = fState.ToggledOrderPageIds.Clear()
                });
        }
    }

    /// <summary>
    /// Queues generation of one dynamic image on a shared worker processor and notifies the client
    /// in batches when images are ready.
    /// </summary>
    Task IOrderCreatorGrain.EnqueueAsyncImageGeneration(AsyncImageGenerator generator, AsyncImageGenerator.ImageArgs args)
    {
        // The processor is created on first use and started with one worker per logical processor.
        // Later calls reuse it.
        if (pState.DynamicImageGeneratorProcessor == null!)
        {
            pState.DynamicImageGeneratorProcessor = new Processor();
            pState.DynamicImageGeneratorProcessor.Start(Environment.ProcessorCount);
        }

        pState.DynamicImageGeneratorProcessor.Enqueue(false, async () =>
        {
            // image exists, it is already generated, so do nothing
            if (generator.GetFile(args).Exists)
                return;

            // image file doesn't exist, so do generate it
            try
            {
                // generate image and get image id
                await generator.GenerateImage(args);
                // The image id is read only after generation succeeded; a failed generation never
                // reaches the notification.
                var imageId = generator.GetImageId(args);

                // aggregate multiple notifications in order to reduce callings to NotifyImageGenerationComplete
                Batch("EnqueueAsyncImageGeneration", TimeSpan.FromMilliseconds(100), imageId, async items =>
                {
                    // notify client that image was generated
                    // changing DynamicImageState on ZenmeNix.Application.AppFacade triggers a call to
                    //      component.StateHasChanged() and a reload to all the requested images
                    await appFacade.ChangeState<DynamicImageState>(fState =>
                    {
                        // Each image gets a fresh Guid string as its refresh token. The value
                        // changes on every notification, so the client always sees a change.
                        foreach (var item in items)
                        {
                            fState = fState with
                            {
                                Refresh = fState.Refresh.SetItem(item, Guid.NewGuid().ToString())
                            };
                        }

                        return fState;
                    });
                });
            }
            catch (Exception ex)
            {
                // A failure is only logged. Because no file was written, a later request for the
                // same image passes the Exists check and tries again.
                LogManager.GetCurrentClassLogger().Error(ex);
            }
        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// Starts or stops the named background task that prepares filter previews for the current
    /// flexy image.
    /// </summary>
    async Task IOrderCreatorGrain.EnsureFilterPreviewsPreparation(bool start)
    {
        if (start)
        {
            var state = await GetState();

            var fImage = state.GetCurrentFlexyImage();
            
            // There is nothing to preview when the current image has no source, or when that
            // source is not a known media file.
            if (StringUtils.IsNullOrEmpty(fImage.SourceId))
                return;
            
            if (!pOrderState.AllMediaFiles.TryGetValue(fImage.SourceId, out var mediaFile))
                return;
            
            // The task name must match the one passed to StopTask below for the stop call to reach
            // this task.
            StartTask("EnsureFilterPreviewsPreparation", async cancellationToken =>
            {
                // The cancellation token supplied by StartTask is passed through to the preview
                // preparation.
                await DoPrepareFilterPreviews(appFacade, fImage, mediaFile, 300, cancellationToken);
            });
        }
        else
        {
            StopTask("EnsureFilterPreviewsPreparation");
        }
    }

    /// <summary>
    /// Runs an editor-wide command: undo history, undo, redo, copy, cut or paste.
    /// </summary>
    async Task IOrderCreatorGrain.ExecuteCommand(OrderCreatorCommandType action)
    {
        var state = await GetState();
        
        // Only commands that change page content set this flag; ResetUndo and Copy leave the
        // rendering untouched.
        bool doApplyImages = false;
        
        switch (action)
        {
            case OrderCreatorCommandType.ResetUndo:
            {
                // Clears the undo history without changing the current pages or State.
                pOrderState.UndoRedo.Reset();
                break;
            }
            case OrderCreatorCommandType.Undo:
            {
                if (pOrderState.UndoRedo.CanUndo())
                {
                    // Undo receives the present State and a clone of the pages, so that this
                    // moment can be redone, and it returns the snapshot to restore.
                    var pastState2Change = pOrderState.UndoRedo.Undo((state, pOrderState.CloneOrderPages()));
                    // The page map is emptied and refilled in place, so the same dictionary
                    // instance stays in use.
                    pOrderState.OrderPages.Clear();
                    foreach (var kvp in pastState2Change.OrderPages)
                        pOrderState.OrderPages[kvp.Key] = kvp.Value;
                    
                    // The queued delegate ignores the State it is given and replaces it entirely
                    // with the restored one.
                    stateChanges.Add(_ => pastState2Change.State);

                    doApplyImages = true;
                }
                break;
            }
            case OrderCreatorCommandType.Redo:
            {
                if (pOrderState.UndoRedo.CanRedo())
                {
                    // Redo mirrors Undo: it hands over the present snapshot and restores the one
                    // it returns.
                    var pastState2Change = pOrderState.UndoRedo.Redo((state, pOrderState.CloneOrderPages()));
                    pOrderState.OrderPages.Clear();
                    foreach (var kvp in pastState2Change.OrderPages)
                        pOrderState.OrderPages[kvp.Key] = kvp.Value;
                    stateChanges.Add(_ => pastState2Change.State);
                    
                    doApplyImages = true;
                }
                break;
            }
            case OrderCreatorCommandType.Copy:
            {
                var selectedFlexyPageItemId = state.SelectedFlexyPageItemId;
                // When nothing resolves for the selected id, the lookup fails and the clipboard
                // keeps its previous item.
                if (pOrderState.TryGetFlexyObjectById(selectedFlexyPageItemId!, out var result))
                    pOrderState.ClipboardFlexyPageItem = result.FlexyPageItem;
                break;
            }
            case OrderCreatorCommandType.Cut:
            {
                var selectedFlexyPageItemId = state.SelectedFlexyPageItemId;
                if (pOrderState.TryGetFlexyObjectById(selectedFlexyPageItemId!, out var result))
                {
                    // The clipboard holds a reference to the page item itself. Paste clones it
                    // each time, so a paste reflects the item as it is at paste time.
                    pOrderState.ClipboardFlexyPageItem = result.FlexyPageItem;
                    // Cut removes the item from its page's item list, while the clipboard keeps it
                    // for later pastes.
                    result.FlexyPage.Items.Remove(result.FlexyPageItem);
                    doApplyImages = true;
                }

                break;
            }
            case OrderCreatorCommandType.Paste:
            {
                // Paste needs both a clipboard item and a current page that still exists.
                if (pOrderState.ClipboardFlexyPageItem != null &&
                    pOrderState.OrderPages.TryGetValue(state.CurrentOrderPageId, out var orderPage))
                {
                    var clonedPageItem = pOrderState.ClipboardFlexyPageItem.DeepClone();
                    clonedPageItem.Id = IdGenerator.GenerateId();
                    // Each paste is offset by a tenth of the item's size. For example, a 200 by
                    // 100 item moves 20 right and 10 down from its source, and a new id keeps
                    // repeated pastes distinct.
                    clonedPageItem.X += clonedPageItem.Width / 10.0;
                    clonedPageItem.Y += clonedPageItem.Height / 10.0;

                    orderPage.FlexyPage.Items.Add(clonedPageItem);

                    // The pasted copy becomes the selected item.
                    stateChanges.Add(fState => fState with { SelectedFlexyPageItemId = clonedPageItem.Id });
                    
                    doApplyImages = true;
                }

                break;
            }
        }
        
        if (doApplyImages)
        {
            await DoApplyImages(true);
            DoUpdateOrderPages();
        }
    }

    /// <summary>
    /// Runs a page-level command on a composition product: move to the previous or next page,
    /// insert a page before the given one, or remove it.
    /// </summary>
    async Task IOrderCreatorGrain.ExecuteCompositionProductPageCommand(string orderPageId, CompositionProductPageCommandType action)
    {
        // The page id must exist, because the dictionary indexer throws for an unknown one.
        var orderPage = pOrderState.OrderPages[orderPageId];
        
        var state = await GetState();

        switch (action)
        {
            case CompositionProductPageCommandType.NavigateToPreviousPage:
            {
                var orderPages = state.GetCurrentCompositionProductController().GetOrderPages(state).ToList();
                // First throws InvalidOperationException if the current page is not among the
                // composition's pages. The index of that page is the starting point for the move.
                var currentPageIndex = orderPages.IndexOf(orderPages.First(x => x.Id == state.CurrentOrderPageId));
                if (currentPageIndex > 0)
                {
                    var newOrderPage = orderPages[currentPageIndex - 1];
                    // Navigation is applied straight through appFacade instead of being queued.
                    // The page number shown is the 1-based Position plus one.
                    await appFacade.ChangeState<State>(fState => fState with
                    {
                        CurrentOrderPageId = newOrderPage.Id,
                        CurrentOrderPageNumber = newOrderPage.Position + 1,
                        CurrentGroupId = newOrderPage.GroupId
                    });
                }

                break;
            }
            case CompositionProductPageCommandType.NavigateToNextPage:
            {
                var orderPages = state.GetCurrentCompositionProductController().GetOrderPages(state).ToList();
                var currentPageIndex = orderPages.IndexOf(orderPages.First(x => x.Id == state.CurrentOrderPageId));
                if (currentPageIndex < orderPages.Count - 1)
                {
                    var newOrderPage = orderPages[currentPageIndex + 1];
                    await appFacade.ChangeState<State>(fState => fState with
                    {
                        CurrentOrderPageId = newOrderPage.Id,
                        CurrentOrderPageNumber = newOrderPage.Position + 1,
                        CurrentGroupId = newOrderPage.GroupId
                    });
                }

                break;
            }
            case CompositionProductPageCommandType.InsertPage:
            {
                // The new page copies the layout of the given page.
                var newFlexyPage = orderPage.FlexyPage!.DeepClone();
                newFlexyPage.Id = IdGenerator.GenerateId();
                // Clipart images and texts are dropped from the copy. ToList takes a snapshot
                // first, so removing items does not break the enumeration.
                foreach (var flexyPageItem in newFlexyPage.GetAllFlexyPageItems().ToList())
                    if (flexyPageItem is FlexyImage { Source: FlexyImageSource.Clipart } or FlexyText)
                        newFlexyPage.Items.Remove(flexyPageItem);
                foreach (var flexyPageItem in newFlexyPage.GetAllFlexyPageItems())
                    flexyPageItem.Id = IdGenerator.GenerateId();
                foreach (var flexyImage in newFlexyPage.GetAllFlexyImages())
                {
                    flexyImage.Id = IdGenerator.GenerateId();
                    // User photos are emptied, so the inserted page keeps its frames but has no
                    // pictures.
                    if (flexyImage.Source == FlexyImageSource.User)
                        flexyImage.ClearContent();
                }
                var pos = 0;
                var orderPagesX = pOrderState.OrderPages.Values
                    .Where(x => x.OrderCompositionId == state.CurrentOrderCompositionId)
                    .OrderBy(x => x.Position).ToList();
                // Positions are spread to even numbers to open a gap. For example, pages A, B and
                // C at 0, 1 and 2 become 2, 4 and 6.
                foreach (var opInfo in orderPagesX)
                    opInfo.Position = pos += 2;
                // Position − 1 falls into the gap just before the given page. Inserting before B,
                // which is now at 4, gives 3.
                var newOrderPage = new OrderPageInfo
                    { Id = IdGenerator.GenerateId(), FlexyPage = newFlexyPage, Position = orderPage.Position - 1, 
                        OrderCompositionId = state.CurrentOrderCompositionId! };
                pOrderState.OrderPages[newOrderPage.Id] = newOrderPage;
                orderPagesX = pOrderState.OrderPages.Values
                    .Where(x => x.OrderCompositionId == state.CurrentOrderCompositionId)
                    .OrderBy(x => x.Position).ToList();
                pos = 0;
                // The positions are closed up again. In the example that gives A 0, new page 1, B
                // 2, C 3.
                foreach (var opInfo in orderPagesX)
                    opInfo.Position = pos++;
                var orderComposition = state.OrderCompositions[state.CurrentOrderCompositionId!];
                
                stateChanges.Add(fState =>
                {
                    fState = fState with
                    {
                        CurrentOrderPageId = newOrderPage.Id, 
                        CurrentOrderPageNumber = newOrderPage.Position + 1, 
                        CurrentGroupId = newOrderPage.GroupId,
                        UserMessages = fState.UserMessages.Clear(),
                        OrderCompositions = fState.OrderCompositions.SetItem(orderComposition.Id, orderComposition
                            with { 
                                // The composition's page list is rebuilt from the renumbered pages
                                // in position order.
                                OrderPages = ImmutableArray.ToImmutableArray<OrderPage>(orderPagesX.Select(x => new OrderPage(x.Id))) })
                    };
                    fState = fState with { WaitUntilApply = false };

                    return fState;
                });
                
                // The composition's page count is updated after the insert.
                DoUpdateCompositionNumberOfPages(state, orderComposition);
                
                break;
            }
            case CompositionProductPageCommandType.RemovePage:
            {
                // The composition is read from the State obtained before the removal.
                var orderComposition = state.OrderCompositions[state.CurrentOrderCompositionId!];
                var opToRemove = pOrderState.OrderPages[orderPage.Id];
                var pos = 0;
                // The page is removed before renumbering, so the gap closes up. For example,
                // removing B from A 0, B 1, C 2 leaves A 0 and C 1.
                pOrderState.OrderPages.Remove(orderPage.Id);
                var orderPagesX = pOrderState.OrderPages.Values
                        .Where(x => x.OrderCompositionId == state.CurrentOrderCompositionId)
                        .OrderBy(x => x.Position).ToList();
                foreach (var opInfo in orderPagesX)
                    opInfo.Position = pos++;

                stateChanges.Add(fState =>
                {
                    // Removing a page clears the current group and the current page number, and
                    // the composition's page list is rebuilt without the removed page.
                    fState = fState with
                    {
                        CurrentGroupId = null,
                        CurrentOrderPageNumber = 0,
                        UserMessages = fState.UserMessages.Clear(),
                        OrderCompositions = fState.OrderCompositions.SetItem(orderComposition.Id, orderComposition
                            with { 
                                OrderPages = ImmutableArray.ToImmutableArray<OrderPage>(orderPagesX.Select(x => new OrderPage(x.Id))) }),
                    };
                    fState = fState with { WaitUntilApply = false };

                    return fState;
                });

                DoUpdateCompositionNumberOfPages(state, orderComposition);
                
                break;
            }
        }
        
        // Every page command ends by reapplying images and publishing the pages, navigation
        // included.
        await DoApplyImages(true);
        DoUpdateOrderPages();
    }

    /// <summary>
    /// Runs an image-specific command on the item with the given id.
    /// </summary>
    async Task IOrderCreatorGrain.ExecuteFlexyImageCommand(string flexyPageItemId, FlexyImageCommandType action)
    {
        if (!pOrderState.TryGetFlexyObjectById(flexyPageItemId, out var result))
            return;
        
        // The undo snapshot is taken only after the item is found, so unknown ids add no undo
        // entry.
        await DoRegisterUndoableState();
        
        switch (action)
        {
            case FlexyImageCommandType.ApplyAsBackground:
            {
                // ApplyAsBackground leaves the original image in place and uses a copy of it as
                // the page's sheet background.
                var clonedFlexyPageItem = result.FlexyPageItem.DeepClone();

                clonedFlexyPageItem.Id = IdGenerator.GenerateId();
                // The background copy is half transparent and sits at zIndex −1. It is also marked
                // as not layout specific.
                clonedFlexyPageItem.Opacity = 0.5;
                clonedFlexyPageItem.ZIndex = -1;
                clonedFlexyPageItem.IsLayoutSpecific = false;
                result.FlexyPage.ApplyBackground(clonedFlexyPageItem, FlexyPageItemKnownType.SheetBackground);
                break;
            }
        }
        
        await DoApplyImages(true);
        DoUpdateOrderPages();
    }

    /// <summary>
    /// Removes an item, moves it to the front or back, or changes its transparency, with one undo
    /// snapshot taken beforehand.
    /// </summary>
    async Task IOrderCreatorGrain.ExecuteFlexyPageItemCommand(string flexyPageItemId, FlexyPageItemCommandType action)
    {
        if (!pOrderState.TryGetFlexyObjectById(flexyPageItemId, out var result))
            return;
        
        await DoRegisterUndoableState();

        switch (action)
        {
            case FlexyPageItemCommandType.Remove:
            {
                result.FlexyPage.Items.Remove(result.FlexyPageItem);
                break;
            }
            case FlexyPageItemCommandType.BringToFront:
            {
                // int.MaxValue and int.MinValue serve only as front or back flags for ResetZIndex;
                // neither is ever stored as a zIndex.
                ResetZIndex(int.MaxValue);
                break;
            }
            case FlexyPageItemCommandType.SendToBack:
            {
                ResetZIndex(int.MinValue);
                break;
            }
            case FlexyPageItemCommandType.IncrementTransparency:
            {
                // Raising transparency means lowering opacity, so the step is −1.
                ResetTransparency(-1);
                break;
            }
            case FlexyPageItemCommandType.DecrementTransparency:
            {
                ResetTransparency(1);
                break;
            }
        }

        await DoApplyImages(true);
        DoUpdateOrderPages();
        
        // Background items are left out of the reordering. For example, if the other items sit at
        // 0 and 5, bringing an item to the front gives it 15.
        void ResetZIndex(int width)
        {
            // An item alone on its page keeps its zIndex.
            var newZIndex = result.FlexyPageItem.ZIndex;
            // Every zIndex change moves items in steps of 10.
            const int offsetIndex = 10;
                
            // select all other flexy page items but the backgrounds, which stay behind everything
            var otherFlexyPageItems = result.FlexyPage.GetAllFlexyPageItems()
                .Where(x => x != result.FlexyPageItem && x.KnownType is not (FlexyPageItemKnownType.SheetBackground or FlexyPageItemKnownType.ContentBackground)).ToList();
                
            // bring to front (int.MaxValue) puts the item above the highest of them
            if (otherFlexyPageItems.Count > 0 && width == int.MaxValue)
                newZIndex = otherFlexyPageItems.Max(x => x.ZIndex) + offsetIndex;
            // send to back (int.MinValue) gives it the lowest zIndex and shifts them above it
            else if (otherFlexyPageItems.Count > 0)
            {
                // Sending an item to the back gives it the lowest zIndex and moves the others up
                // by 10. With others at 0 and 5, the item gets 0 and the others become 10 and 15.
                newZIndex = otherFlexyPageItems.Min(x => x.ZIndex);
                foreach (var flexyImage in otherFlexyPageItems)
                    flexyImage.ZIndex = flexyImage.ZIndex + offsetIndex;
            }
            
            // apply the new zIndex to the selected flexy page item
            result.FlexyPageItem.ZIndex = newZIndex;
        }

        // Adds the step to the opacity and keeps the result within 0 to 1.
        void ResetTransparency(int opacityStep)
        {
            var newValue = (result.FlexyPageItem.Opacity + opacityStep);
            // A result below zero leaves the opacity as it was. For example, 0.5 − 1 gives −0.5,
            // so nothing changes.
            if (newValue < 0)
                return;
            // A result above one is capped. For example, 0.5 + 1 gives 1.5, which is stored as 1.
            if (newValue > 1)
                newValue = 1;
            result.FlexyPageItem.Opacity = newValue;
        }
    }
}
