/*
 * Keeps the order creator's media files and page images in step with what is on disk, and queues
 * the work that fills in anything missing. DoApplyImages binds each Flexy page image to cached
 * files in the order session directory and hands the work for missing images to the image
 * correction processor. Media file loaders run their steps under a per-loader lock, and each
 * changed MediaFile is written back into pState.Files. DoUpdateFiles then merges those files into
 * pOrderState, patches the displayed entries and pages, and reapplies images. UI changes are added
 * to stateChanges as functions that turn one State record into the next, so they run when the
 * changes are published, not when they are added.
 */
using Fit.Base;
using Fit.Base.Comparers;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Fit.Flazor;
using Microsoft.JSInterop;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.IO;
using System.Runtime.InteropServices;

namespace Fit.ZenmeNix.Application.OrderCreator;

public partial class OrderCreatorGrain : FlazorGrain, IOrderCreatorGrain
{
    #region Private methods

    /// <summary>
    /// Walks every order page, current page first, and binds dynamic and user images to cached
    /// files that already exist. Work for missing files is collected as closures. When
    /// supportsBackgroundFunctions is false that work is never queued, so only files already on
    /// disk are applied.
    /// </summary>
    private async Task DoApplyImages(bool supportsBackgroundFunctions = true)
    {
        State state = await GetState();
        DirectoryInfo orderDir = appFileSystem.OrderSessionDirectory;
        List<Func<Task>> processItems = [];

        #region Process FlexyPage images

        List<OrderPageInfo> items = [];
        // The current page goes first so its missing images are queued ahead of the others. With
        // no current page, or an unknown id, the order follows Position alone.
        if (StringUtils.HasContent(state.CurrentOrderPageId) && pOrderState.OrderPages.ContainsKey(state.CurrentOrderPageId))
        {
            items.Add(pOrderState.OrderPages[state.CurrentOrderPageId]);
        }
        // Except drops the current page so it is not handled twice; the remaining pages follow in
        // Position order.
        items.AddRange(pOrderState.OrderPages.Values.OrderBy(x => x.Position).Except(items));

        foreach (OrderPageInfo info in items)
        {
            if (info.FlexyPage is not null)
            {
                foreach (FlexyDynamicImage fDynamicImage in info.FlexyPage.Items.OfType<FlexyDynamicImage>())
                {
                    string fileName = fDynamicImage.GetCachedFileName();
                    // The cached name always gets a .png extension, whatever extension
                    // GetCachedFileName returns.
                    FileInfo cachedFile = orderDir.GetChildFile(fileName).WithChangedExtension(".png");
                    if (cachedFile.Exists)
                    {
                        fDynamicImage.OriginalFile = cachedFile;
                        // The pattern also matches the cached .png itself. Corrected variants
                        // share its base name with a dash suffix.
                        FileInfo[] correctedFiles = cachedFile.Directory.GetFiles(Path.GetFileNameWithoutExtension(cachedFile.Name) + "*.*");
                        foreach (FileInfo correctedFile in correctedFiles)
                        {
                            string[] parts = correctedFile.NameWithoutExtension().Split("-");
                            // Only names that split into exactly two dash parts are stored. For
                            // example, "abc-2" goes to key 2, and the plain "abc" has one part and
                            // is skipped. int.Parse throws if the suffix is not a number.
                            if (parts.Length == 2)
                            {
                                fDynamicImage.Files[int.Parse(parts[1])] = correctedFile;
                            }
                        }
                    }
                    else
                    {
                        // Nothing is generated here. The closure runs later on the image
                        // correction processor, and only if the list is enqueued.
                        processItems.Add(async () =>
                        {
                            #region Create the corrected cached image

                            // Scales a size down uniformly to fit maxW by maxH and never scales
                            // up. For example, 3000x1500 in 1000x1000 uses min(0.333, 0.667),
                            // giving (1000, 500).
                            static (uint width, uint height) resizeRatio(uint w, uint h, uint maxW, uint maxH)
                            {
                                if (w <= maxW && h <= maxH)
                                {
                                    return (w, h);
                                }
                                else
                                {
                                    double ratio2 = Math.Min((double)maxW / w, (double)maxH / h);
                                    return (
                                            (uint)Math.Round(w * ratio2),
                                            (uint)Math.Round(h * ratio2)
                                        );
                                }
                            }

                            Channels channel = Channels.Undefined;
                            int i = 0;
                            double ratio = 1;
                            foreach (KeyValuePair<Channels, ImagePageSize> pair in fDynamicImage.ChannelPageSizes)
                            {
                                (uint TargetWidth, uint TargetHeight) target = resizeRatio(pair.Value.Width, pair.Value.Height, 1000, 1000);
                                // Compares the original size with the fitted size. For 3000x1500
                                // fitted to 1000x500 both ratios are 3.0; a page that already fits
                                // gives 1.0.
                                double ratioX = (double)pair.Value.Width / target.TargetWidth;
                                double ratioY = (double)pair.Value.Height / target.TargetHeight;
                                double ratioMin = Math.Min(ratioX, ratioY);
                                // Keeps the channel whose factor is closest to 1. The first entry
                                // is taken unconditionally through i == 0, and ties keep the
                                // earlier channel because the comparison is strict.
                                if (i == 0 || Math.Abs(ratioMin - 1) < Math.Abs(ratio - 1))
                                {
                                    channel = pair.Key;
                                    ratio = ratioMin;
                                }
                                i++;
                            }

                            #endregion

                            // Order matters: the image is rendered into cachedFile, the
                            // corrections are derived from that file into fDynamicImage.Files, and
                            // only then is the order creator told to update.
                            await fDynamicImage.GenerateImage(cachedFile);
                            await Images.ProcessCorrectionAndStore(cachedFile, fDynamicImage.Files);
                            await appFacade.OrderCreator.UpdateImagesCorrections();
                        });
                    }
                }

                foreach (FlexyImage fImage in info.FlexyPage.AllUsedImages)
                {
                    // User images without a source id, or whose media file is missing, still
                    // loading or has no files, are left as they are until a later pass.
                    if (StringUtils.HasContent(fImage.SourceId))
                    {
                        if (pOrderState.AllMediaFiles.TryGetValue(fImage.SourceId, out MediaFile mediaFile) && !mediaFile.IsLoading && mediaFile.Files.Count > 0)
                        {
                            fImage.OriginalFile = mediaFile.OriginalFile;
                            if (fImage.Correction == FlexyImageCorrection.Default)
                            {
                                // With the default correction the media file's own files are
                                // copied per key, overwriting any existing keys in the image's
                                // map.
                                mediaFile.Files.ToList().ForEach(x => fImage.Files[x.Key] = x.Value);
                            }
                            else
                            {
                                FlexyImageCorrection correction = fImage.Correction;
                                // The correction hash is part of the cached name, so each
                                // differently corrected use of the same photo gets its own files.
                                string correctionUniqueId = correction.Hash();

                                FileInfo GetCorrectedCachedFile(FileInfo file, string usage)
                                {
                                    // For example, /x/photo.jpg with usage "F" and hash h1 gives
                                    // /x/photo-F-h1 followed by Images.IntermediateFormat.
                                    string path = Path.Combine(file.DirectoryName, file.NameWithoutExtension()) + $"-{usage}-{correctionUniqueId}" + Images.IntermediateFormat;
                                    return new FileInfo(path);
                                }

                                // IsLoading becomes true as soon as any key lacks its "F" file,
                                // even when a "P" file stands in for it.
                                fImage.IsLoading = false;
                                foreach (KeyValuePair<int, FileInfo> pair in mediaFile.Files)
                                {
                                    FileInfo cachedFile = GetCorrectedCachedFile(pair.Value, "F");
                                    if (cachedFile.Exists)
                                    {
                                        fImage.Files[pair.Key] = cachedFile;
                                    }
                                    else
                                    {
                                        fImage.IsLoading = true;
                                        FileInfo previewCachedFile = GetCorrectedCachedFile(pair.Value, "P");
                                        if (previewCachedFile.Exists)
                                        {
                                            fImage.Files[pair.Key] = previewCachedFile;
                                        }
                                    }
                                }
                                if (fImage.IsLoading)
                                {
                                    // When any source file of the media file is missing on disk,
                                    // DoCorrelation is queued ahead of UpdateImagesFiles. When it
                                    // runs, it first clears whatever is still pending on the
                                    // correction processor. By then the block below has already
                                    // created that processor.
                                    if (!mediaFile.Files.All(x => x.Value.Exists))
                                    {
                                        processItems.Add(() =>
                                        {
                                            pState.ImageCorrectionProcessor.Clear();
                                            return mediaFile.DoCorrelation();
                                        });
                                    }
                                    // UpdateImagesFiles is queued whenever any key still lacks its
                                    // "F" file, whether or not correlation was also queued.
                                    processItems.Add(() =>
                                    {
                                        return UpdateImagesFiles(mediaFile, correction, orderDir);
                                    });
                                }
                            }
                        }
                    }
                }

                // processItems is declared outside the page loop and never reset, so each page's
                // enqueue repeats the items of earlier pages. Clear drops whatever was still
                // queued before the new batch is added. The processor is created lazily and
                // started once with Start(1).
                if (supportsBackgroundFunctions && processItems.Count > 0)
                {
                    if (pState.ImageCorrectionProcessor is null)
                    {
                        pState.ImageCorrectionProcessor = new();
                        pState.ImageCorrectionProcessor.Start(1);
                    }
                    pState.ImageCorrectionProcessor.Clear();
                    pState.ImageCorrectionProcessor.Enqueue(true, processItems);
                }

                // Catalog images are applied for every page that has a Flexy page, whether or not
                // background work was queued.
                DoApplyCatalogImages(info.FlexyPage);
            }
        }

        #endregion
    }

    /// <summary>
    /// Rebuilds one single-photo page from its merged options, then reapplies images and
    /// republishes the pages. A null orderPageId means the current page. The page's product is
    /// expected to be a SinglePhotoProduct.
    /// </summary>
    private async Task DoChangeSinglePhotoProductOptions(string orderPageId, IDictionary<string, string> changedOptions)
    {
        State state = await GetState();

        orderPageId = orderPageId ?? state.CurrentOrderPageId;

        OrderPageInfo info = pOrderState.OrderPages[orderPageId];
        Product product = info.Product;
        SinglePhotoProduct productPh = product as SinglePhotoProduct;

        Dictionary<string, string> productOptions = info.ProductOptions;

        Dictionary<string, string> options = GetUpdatedOptions(state, product, productOptions, changedOptions);

        FlexyPage fp = info.FlexyPage;

        // The existing page is passed in so the product can rebuild from it rather than start
        // fresh.
        FlexyPage newPage = productPh.RecreateFlexyPageByOptions(state.GetSelectedOptionsContextFor(product, options.ToImmutableDictionary()), fp);

        info.ProductOptions = options.ToDictionary();
        info.FlexyPage = newPage;
        // Images are reapplied before DoUpdateOrderPages so the published pages carry files bound
        // to the new Flexy page.
        await DoApplyImages();

        DoUpdateOrderPages();
    }

    /// <summary>
    /// Runs loading step 0, in parallel, for each listed file that still lacks information, then
    /// publishes the files that changed. The main processor is suspended for the whole call and
    /// resumed in finally, including on the empty-ids return and on exceptions.
    /// </summary>
    private async Task DoPreloadMediaFiles(HashSet<string> ids)
    {
        pState.Processor.Suspend();

        try
        {
            if (ids.IsNullOrEmpty())
            {
                return;
            }

            // A ConcurrentBag is used because the parallel bodies add to it at the same time.
            ConcurrentBag<MediaFile> changedFiles = [];

            await Parallel.ForEachAsync(ids, async (id, _) =>
            {
                // Each id must map to a MediaFileLoader or the cast throws. The per-loader lock
                // serializes this with other steps and stores on the same loader.
                MediaFileLoader loader = (MediaFileLoader) pState.Loaders[id];
                using IDisposable lockInfo = await loader.Locker.LockAsync();

                MediaFile previous = pState.Files[id];
                // Files that already have information are skipped, so a repeated preload costs
                // only taking the lock.
                if (previous.HasInformation)
                {
                    return;
                }

                MediaFile file = await loader.ExecuteStep(previous, 0);
                if (file != previous)
                {
                    // TryUpdate replaces the stored file only if it still equals previous, so a
                    // concurrent change is not overwritten.
                    pState.Files.TryUpdate(id, file, previous);
                    changedFiles.Add(file);
                }
            });

            if (changedFiles.Count > 0)
            {
                // DoUpdateFiles receives its own list and may remove entries from it.
                await DoUpdateFiles(changedFiles.ToList());
            }
        }
        finally
        {
            pState.Processor.Resume();
        }
    }

    /// <summary>
    /// Queues loading steps for the given ids on the main processor. Ids whose loader is not a
    /// MediaFileLoader are skipped. Every loader is run for the same number of steps, the maximum
    /// across them.
    /// </summary>
    private void DoPromote(List<string> ids, bool oneFilePerAction)
    {
        if (ids.Count == 0)
        {
            return;
        }

        List<Func<Task>> processItems = [];
        // This sequence is lazy: Any, Max and each foreach re-run the lookups in pState.Loaders.
        IEnumerable<MediaFileLoader> mediaFileLoaders = ids.Select(x => pState.Loaders[x]).OfType<MediaFileLoader>();
        if (mediaFileLoaders.Any())
        {
            int loadingSteps =  mediaFileLoaders.Max(x => x.CountLoadingSteps());
            // With oneFilePerAction, each file gets one item that awaits its steps in order.
            // Otherwise the items are step-major: files A and B with 2 steps give A0, B0, A1, B1,
            // so every file finishes its first step before any file starts its second.
            if (oneFilePerAction)
            {
                foreach (MediaFileLoader mediaFileLoader in mediaFileLoaders)
                {
                    processItems.Add(async () =>
                    {
                        for (int i = 0; i < loadingSteps; i++)
                        {
                            int stepNumber = i;
                            await ExecuteMediaFileLoadingStep(mediaFileLoader, stepNumber);
                        }
                    });
                }
            }
            else
            {
                for (int i = 0; i < loadingSteps; i++)
                {
                    foreach (MediaFileLoader mediaFileLoader in mediaFileLoaders)
                    {
                        // Copying i is required here because the lambdas run later. Captured
                        // directly, they would all read the loop variable after it had reached
                        // loadingSteps.
                        int stepNumber = i;
                        processItems.Add(() => ExecuteMediaFileLoadingStep(mediaFileLoader, stepNumber));
                    }
                }
            }
        }

        if (processItems.Count > 0)
        {
            pState.Processor.Enqueue(true, processItems);
        }
    }

    /// <summary>
    /// Pushes the current State, together with the result of CloneOrderPages, onto the undo/redo
    /// history as one pair.
    /// </summary>
    private async Task DoRegisterUndoableState()
    {
        State oldState = await GetState();
        pOrderState.UndoRedo.Add((oldState, pOrderState.CloneOrderPages()));
    }

    /// <summary>
    /// Directories come first, sorted by name in ascending natural order regardless of the sort
    /// direction. Files follow, sorted by the property and direction in pState.
    /// </summary>
    private async Task DoSortAndUpdateCurrentMediaEntries(ICollection<MediaEntry> entries)
    {
        List<MediaEntry> newEntries = [];

        NaturalOrderComparer nameComparer = new();
        newEntries.AddRange(entries.OfType<MediaDirectory>().OrderBy(x => x.Name, nameComparer));

        IEnumerable<MediaFile> files = entries.OfType<MediaFile>();
        // Sorting by taken date needs file information, so step 0 is preloaded for all listed
        // files before ordering.
        if (new[] { MediaEntrySortPropertyValue.TakenDate }.Contains(pState.MediaEntrySortProperty))
        {
            //preload the required informations
            HashSet<string> ids = entries.OfType<MediaFile>().Select(x => x.Id).ToHashSet();
            await DoPreloadMediaFiles(ids);
        }


        if (pState.MediaEntrySortProperty == MediaEntrySortPropertyValue.TakenDate)
        {
            // Files with equal taken dates fall back to name order, which stays ascending even
            // when the dates descend.
            files = pState.MediaEntrySortByAscending ?
                files.OrderBy(x => x.TakenDate).ThenBy(x => x.Name, nameComparer) :
                files.OrderByDescending(x => x.TakenDate).ThenBy(x => x.Name, nameComparer);
        }
        else
        {
            files = pState.MediaEntrySortByAscending ?
                files.OrderBy(x => x.Name, nameComparer) :
                files.OrderByDescending(x => x.Name, nameComparer);
        }

        #region Add files to new entries

        newEntries.AddRange(files);

        #endregion

        // The sorted list and the current sort settings are queued in stateChanges, while
        // ChangeState empties CurrentMediaEntries straight away. The list is therefore cleared
        // first and refilled when the queued changes are published.
        stateChanges.Add(fState => fState with
        {
            CurrentMediaEntries = ImmutableList.Create(newEntries.ToArray()),
            CurrentMediaEntrySortByAscending = pState.MediaEntrySortByAscending,
            CurrentMediaEntrySortProperty = pState.MediaEntrySortProperty
        });
        await appFacade.ChangeState((State fState) => fState with
        {
            CurrentMediaEntries = ImmutableList.Create<MediaEntry>()
        });
    }

    /// <summary>
    /// The sequential counterpart of the preload. Each file is stored through its loader under that
    /// loader's lock, and only changed files are published. Null or empty ids do nothing, and the
    /// main processor is not suspended here.
    /// </summary>
    private async Task DoStoreMediaFiles(HashSet<string> ids)
    {
        if (ids.IsNullOrEmpty())
        {
            return;
        }

        List<MediaFile> changedFiles = [];

        foreach (string id in ids)
        {
            MediaFileLoader loader = (MediaFileLoader) pState.Loaders[id];
            using IDisposable lockInfo = await loader.Locker.LockAsync();

            MediaFile previous = pState.Files[id];

            MediaFile file = await loader.Store(previous);

            if (file != previous)
            {
                pState.Files.TryUpdate(id, file, previous);
                changedFiles.Add(file);
            }
        }

        if (changedFiles.Count > 0)
        {
            await DoUpdateFiles(changedFiles);
        }
    }

    /// <summary>
    /// Rebuilds a composition's pages with NumberOfPages set to its current page count; for
    /// example, 12 pages give "12". Zip assigns the new pages by Position and stops at the shorter
    /// sequence. Surplus new pages are dropped, and if fewer come back, the trailing pages keep
    /// their old FlexyPage.
    /// </summary>
    private void DoUpdateCompositionNumberOfPages(State state, OrderComposition orderComposition)
    {
        List<OrderPageInfo> allCompositionPages = pOrderState.OrderPages.Values
            .Where(x => x.OrderCompositionId == orderComposition.Id).OrderBy(x => x.Position).ToList();
        CompositionProduct productPh = orderComposition.Product as CompositionProduct;
        List<FlexyPage> pages = allCompositionPages.OrderBy(x => x.Position).Select(x => x.FlexyPage).ToList();
        List<FlexyPage> newPages = productPh.RecreateFlexyPagesByOptions(
            state.GetSelectedOptionsContextFor(orderComposition.Product,
                orderComposition.ProductOptions.SetItem("NumberOfPages",
                    pages.Count.ToString())), pages).ToList();
        foreach ((FlexyPage newPage, OrderPageInfo orderPage) in newPages.Zip(pOrderState.OrderPages.Values
                     .Where(x => x.OrderCompositionId == orderComposition.Id)
                     .OrderBy(x => x.Position)))
        {
            orderPage.FlexyPage = newPage;
        }
    }

    /// <summary>
    /// Merges changed media files into the order state and the UI. It then fills the images of
    /// pages that reference those files and reapplies images if any page was affected. The caller's
    /// list is changed in place.
    /// </summary>
    private async Task DoUpdateFiles(List<MediaFile> mediaFiles)
    {
        State state = await appFacade.GetState<State>();

        #region Update instances

        //anyway do not overwrite files with already existing information
        foreach (MediaFile mediaFile in mediaFiles.ToList())
        {
            // A file that already has an OriginalFile is not replaced by an incoming version
            // without one, and that version is removed from mediaFiles as well.
            if (pOrderState.AllMediaFiles.TryGetValue(mediaFile.Id, out MediaFile file) && file.OriginalFile != null && mediaFile.OriginalFile == null)
            {
                mediaFiles.Remove(mediaFile);
            }
        }

        foreach (MediaFile mediaFile in mediaFiles.ToList())
        {
            pOrderState.AllMediaFiles[mediaFile.Id] = mediaFile;
        }

        #endregion

        #region Update UI

        // The UI patch is queued only when a changed file is currently displayed. It then swaps
        // each matching entry for the new instance at the time the change is applied.
        if (state.CurrentMediaEntries.Select(x => x.Id).Intersect(mediaFiles.Select(x => x.Id)).ToList().Count > 0)
        {
            stateChanges.Add(fState =>
            {
                foreach (MediaFile mediaFile in mediaFiles)
                {
                    MediaEntry entry = fState.CurrentMediaEntries.FirstOrDefault(x => x.Id == mediaFile.Id);
                    if (entry != null)
                    {
                        fState = fState with { CurrentMediaEntries = fState.CurrentMediaEntries.Replace(entry, mediaFile) };
                    }
                }

                return fState;
            });
        }

        #endregion

        HashSet<string> orderPagesNeedingUpdate = [];
        foreach (MediaFile mediaFile in mediaFiles)
        {
            foreach (OrderPageInfo info in pOrderState.OrderPages.Values)
            {
                if (info.FlexyPage is not null)
                {
                    foreach (FlexyImage image in info.FlexyPage.UserImages)
                    {
                        if (image.SourceId == mediaFile.Id)
                        {
                            // Only empty file maps are filled here. Images that already have files
                            // keep them until DoApplyImages runs.
                            if (image.Files.Count == 0)
                            {
                                mediaFile.Files.ToList().ForEach(x => image.Files[x.Key] = x.Value);
                            }
                            orderPagesNeedingUpdate.Add(info.Id);
                        }
                    }
                }

                // A single-photo page without a Flexy page gets one built once its media file has
                // information. The page's width, height and creation time are taken from that
                // file. Other product types are left alone.
                if (info.FlexyPage is null)
                {
                    switch (info.Product)
                    {
                        case SinglePhotoProduct productPh:
                            {
                                if (mediaFile.HasInformation)
                                {
                                    if (info.MediaFile?.Id == mediaFile.Id)
                                    {
                                        SelectedOptionsContext context = state.GetSelectedOptionsContextFor(info.Product, info.ProductOptions.ToImmutableDictionary());
                                        info.FlexyPage = productPh.CreateFlexyPageFromUserImage(context,
                                            new UserImage(
                                                mediaFile.Id,
                                                mediaFile.Width,
                                                mediaFile.Height,
                                                mediaFile.CreationTime),
                                            null);
                                        orderPagesNeedingUpdate.Add(info.Id);
                                    }
                                }

                                break;
                            }
                    }
                }
            }
        }

        // Order images that reference a changed file get its last matching instance, so when one
        // id appears twice the later entry wins.
        if (state.OrderImages.Values.Select(x => x.MediaFile.Id).Intersect(mediaFiles.Select(x => x.Id)).ToList().Count > 0)
        {
            stateChanges.Add(fState =>
            {
                foreach (OrderImage orderImage in fState.OrderImages.Values)
                {
                    if (mediaFiles.Any(x => x.Id == orderImage.MediaFile.Id))
                    {
                        fState = fState with
                        {
                            OrderImages =
                                fState.OrderImages.SetItem(orderImage.Id,
                                    orderImage with { MediaFile = mediaFiles.Last(x => x.Id == orderImage.MediaFile.Id) })
                        };
                    }
                }

                return fState;
            });
        }


        // Images are reapplied and pages republished only when some page referenced a changed
        // file.
        if (orderPagesNeedingUpdate.Count > 0)
        {
            await DoApplyImages(true);

            DoUpdateOrderPages();
        }
    }

    /// <summary>
    /// The func receives the composition as it stands when the change is applied. The id must exist
    /// then, or the ImmutableDictionary indexer throws.
    /// </summary>
    private void DoUpdateOrderComposition(string orderCompositionId,
        Func<OrderComposition, OrderComposition> func)
    {
        stateChanges.Add(fState => fState with
        {
            OrderCompositions = fState.OrderCompositions.SetItem(orderCompositionId, func(fState.OrderCompositions[orderCompositionId]))
        });
    }

    /// <summary>
    /// Rebuilds OrderPages from pOrderState when the change is applied, so it reflects the private
    /// pages as they are at publish time.
    /// </summary>
    private void DoUpdateOrderPages()
    {
        stateChanges.Add(fState =>
        {
            // Read before OrderPages is replaced, so it reflects the state as it was before this
            // change.
            ProductIdentification currentProductIdentification = fState.GetCurrentProductIdentification();

            #region Ensure orderPages

            fState = fState with
            {
                OrderPages = pOrderState.OrderPages.ToImmutableDictionary(x => x.Key, x => x.Value.ToOrderPage())
            };

            #endregion

            #region Update current OrderPages

            if (fState.CurrentProduct is CompositionProduct)
            {
                IReadOnlyList<OrderPage> currentOrderPages = fState.GetOrderPages(currentProductIdentification);
                if (currentOrderPages.Count > 0)
                {
                    // For a composition product, a current page id that is not among the current
                    // product's pages moves to the lowest-position page. When there are no pages
                    // the id is left as it is.
                    if (!currentOrderPages.Select(x => x.Id).Contains(fState.CurrentOrderPageId))
                    {
                        //current order page is not contained in actual chain of order page, reset it
                        fState = fState with
                        {
                            CurrentOrderPageId = currentOrderPages.MinBy(x => x.Position)!.Id
                        };
                    }
                }
            }

            #endregion

            #region Update SelectedFlexyPageItemId

            // The selection is cleared when the selected id no longer resolves to a Flexy object
            // in the order pages.
            if (!pOrderState.TryGetFlexyObjectById(fState.SelectedFlexyPageItemId, out OrderPrivateState.TryGetFlexyObjectResult result))
            {
                fState = fState with
                {
                    SelectedFlexyPageItemId = null
                };
            }

            #endregion

            return fState;
        });
    }

    /// <summary>
    /// TryAdd leaves existing entries untouched, so ensuring a known directory again keeps its
    /// loaded content and its loader.
    /// </summary>
    private void EnsureDirectory(MediaDirectoryLoader loader)
    {
        pState.LoadedDirectories.TryAdd(loader.Id, new());
        pState.Directories.TryAdd(loader.Id, new(loader.ParentId, loader.Id, loader.Name));
        pState.Loaders.TryAdd(loader.Id, loader);
    }

    private void EnsureFile(MediaFileLoader loader)
    {
        // As with directories, an existing file entry is kept. OriginalFileName starts as the
        // loader's name.
        pState.Files.TryAdd(loader.Id, new(loader.ParentId, loader.Id, loader.Name, loader.SortableName) { OriginalFileName = loader.Name });
        pState.Loaders.TryAdd(loader.Id, loader);
    }

    #endregion

    #region Private methods

    private async Task ExecuteMediaFileLoadingStep(MediaFileLoader mediaFileLoader, int stepNumber)
    {
        using IDisposable locker = await mediaFileLoader.Locker.LockAsync();

        // The file is read inside the lock, so each step builds on the result of the previous step
        // for this loader.
        MediaFile previous = pState.Files[mediaFileLoader.Id];
        MediaFile file = await mediaFileLoader.ExecuteStep(previous, stepNumber);

        if (file != previous)
        {
            pState.Files.TryUpdate(mediaFileLoader.Id, file, previous);
            // Only a changed file triggers an update, which may re-apply images and queue page
            // updates. It goes through a grain call, whose end publishes the queued state changes:
            // the loading steps run on the processor's threads, outside any grain call.
            OnFileUpdated(file);
        }
    }

    #endregion
}
