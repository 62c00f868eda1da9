/*
 * Handles the editing side of an order: it runs commands on single-photo pages, exports one
 * composition as a watermarked PDF, loads a saved order from the database and its folder, applies
 * caller-supplied edits to flexy pages and items, and preloads or promotes media. Page data is
 * changed in place in pOrderState. Changes to the shared State record are queued as functions in
 * stateChanges and only take effect when Flush folds them, in order, into a single ChangeState
 * call. Most edit paths finish by calling DoApplyImages(true) and then DoUpdateOrderPages. The
 * Modify* methods call DoRegisterUndoableState before mutating anything.
 */
using System.Collections.Immutable;
using System.Data.Common;
using System.Xml;
using System.Xml.Linq;
using Fit.Base;
using Fit.Base.Comparers;
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Base;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Orders;
using Fit.ZenmeNix.Shared;
using Fit.Flazor;
using Force.DeepCloner;
using ImageMagick;
using NLog;
using Orleans;
using SkiaSharp;
using Svg;
using Svg.Skia;

namespace Fit.ZenmeNix.Application.OrderCreator;

public partial class OrderCreatorGrain : FlazorGrain, IOrderCreatorGrain, IFlushable
{
    /// <summary>
    /// Applies one command to each target page, collecting option changes per page, then re-applies
    /// images and refreshes pages once after the loop.
    /// </summary>
    async Task IOrderCreatorGrain.ExecuteSinglePhotoProductPageCommand(ICollection<string> orderPageIds,
        SinglePhotoProductPageCommandType modification)
    {
        var state = await GetState();
        
        // An empty id collection means the command targets whatever state.GetTargetOrderPageIds
        // returns.
        if(orderPageIds.Count == 0) orderPageIds = state.GetTargetOrderPageIds();

        foreach (var orderPageId in orderPageIds)
        {
            // Pages are read from pOrderState, not from the state snapshot, so earlier iterations'
            // duplicates or removals are visible here.
            var orderPage = pOrderState.OrderPages[orderPageId];
            // Only the first user image counts; it can be null, and only RotateCrop checks for
            // that.
            var userImage = orderPage.FlexyPage.UserImages.FirstOrDefault();
            var options = state.GetSelectedOptionsContextFor(orderPage.Product, orderPage.ProductOptions.ToImmutableDictionary());
            var productOptionMap = ProductOptionMap.From(options);
            // Option keys collected here are sent to DoChangeSinglePhotoProductOptions only when
            // at least one was set; Duplicate and Remove leave it empty.
            var newOptions = new Dictionary<string, string>();
            switch (modification)
            {
                case SinglePhotoProductPageCommandType.ApplyUniform:
                    newOptions["ImageStretch"] = "Uniform";
                    // Both stretch modes reset Orientation and ContentOrientation to "A" together.
                    newOptions["Orientation"] = "A";
                    newOptions["ContentOrientation"] = "A";
                    break;

                case SinglePhotoProductPageCommandType.ApplyUniformToFill:
                    newOptions["ImageStretch"] = "UniformToFill";
                    newOptions["Orientation"] = "A";
                    newOptions["ContentOrientation"] = "A";
                    break;

                case SinglePhotoProductPageCommandType.RotateCrop:
                    // This returns rather than breaks: remaining pages are skipped and the final
                    // DoApplyImages and DoUpdateOrderPages calls do not run.
                    if (userImage is null) return;

                    // With a content format the content orientation follows the photo's own
                    // aspect; otherwise the page orientation follows the page's aspect.
                    if (productOptionMap.HasContentFormat)
                    {
                        // Example: a 4000x3000 image is wider than tall and gets "V"; a square
                        // 3000x3000 image falls to the else branch and gets "H".
                        if (userImage.Width > userImage.Height)
                        {
                            newOptions["ContentOrientation"] = "V";
                        }
                        else
                        {
                            newOptions["ContentOrientation"] = "H";
                        }
                    }
                    else
                    {
                        if (orderPage.FlexyPage.Width > orderPage.FlexyPage.Height)
                        {
                            newOptions["Orientation"] = "V";
                        }
                        else
                        {
                            newOptions["Orientation"] = "H";
                        }
                    }

                    break;

                case SinglePhotoProductPageCommandType.Duplicate:
                    // The copy gets a fresh page id and fresh ids for every item, so id lookups
                    // never find the copy and the source under one id.
                    var duplicatedFlexyPage = orderPage.FlexyPage.DeepClone();
                    duplicatedFlexyPage.Id = IdGenerator.GenerateId();
                    foreach (var item in duplicatedFlexyPage.GetAllFlexyPageItems())
                    {
                        item.Id = IdGenerator.GenerateId();
                    }
                    // The new page takes the source's Position, media file, product, options and
                    // quantity; OrderCompositionId is not set.
                    var duplicatedOrderPage = new OrderPageInfo
                    {
                        Id = IdGenerator.GenerateId(),
                        MediaFile = orderPage.MediaFile,
                        FlexyPage = duplicatedFlexyPage,
                        Position = orderPage.Position,
                        Product = orderPage.Product,
                        ProductOptions = orderPage.ProductOptions,
                        Quantity = orderPage.Quantity
                    };
                    pOrderState.OrderPages[duplicatedOrderPage.Id] = duplicatedOrderPage;
                    // The duplicate becomes the current page once the queued change is flushed.
                    stateChanges.Add(fState => fState with { CurrentOrderPageId = duplicatedOrderPage.Id });
                    break;

                case SinglePhotoProductPageCommandType.Remove:
                    stateChanges.Add(fState => fState with { CurrentOrderPageId =  null as string });
                    // The current page id is cleared through the queue, while the page leaves
                    // pOrderState immediately.
                    this.pOrderState.OrderPages.Remove(orderPageId);
                    stateChanges.Add(fState => fState with { CurrentOrderPageId =  null as string });
                    break;
            }

            if (newOptions.Count > 0)
            {
                await this.DoChangeSinglePhotoProductOptions(orderPageId, newOptions);
            }
        }

        await this.DoApplyImages(true);

        this.DoUpdateOrderPages();
    }

    /// <summary>
    /// Renders each page of one composition to a PNG through SVG, then writes a PDF with one page
    /// per PNG and the default watermark centred on it.
    /// </summary>
    async Task IOrderCreatorGrain.ExportAsPdf(string orderCompositionId, string path, double dpi)
    {
        // All intermediate SVG, PNG and generated image files are obtained from this temporary
        // context, which lives for the whole method.
        using var tmp = new TemporaryContext();
        var orderDir = tmp.GetDirectory();
        var catalog = this.pCatalogState.CatalogData;

        var imagesToRender = new List<FileInfo>();
        
        // Only pages of the requested composition are exported, in ascending Position order, which
        // is also the PDF page order.
        foreach(var orderPage in this.pOrderState.OrderPages.Values.Where(x => x.OrderCompositionId == orderCompositionId).OrderBy(x => x.Position))
        {
            // A deep clone is edited so that asset application and file replacement below don't
            // touch the page being edited.
            var fPage = orderPage.FlexyPage.DeepClone();
            
            catalog.ApplyAssetsTo(fPage);
            
            var svgFile = orderDir.GetChildFile(fPage.Id + ".svg");
            var outputFile = orderDir.GetChildFile(fPage.Id + ".png");
            imagesToRender.Add(outputFile);

            // Dynamic images are rendered to temporary files first and pointed at them through
            // OriginalFile.
            foreach (var fImage in fPage.GetAllFlexyPageItems().OfType<FlexyDynamicImage>())
            {
                var tempFile = tmp.GetFile();
                await fImage.GenerateImage(tempFile);
                fImage.OriginalFile = tempFile;
            }
            
            foreach (var fImage in fPage.GetAllFlexyImages())
            {
                // Only user images with a source id are prepared; other images keep their current
                // files.
                if (fImage.Source != FlexyImageSource.User || fImage.SourceId.HasNoContent()) continue;

                var finalFile = fImage.OriginalFile;

                if (finalFile is null)
                {
                    // The image's own Files already carry its correction, which is applied below:
                    // the media file's uncorrected renditions are taken instead.
                    var files = this.pOrderState.AllMediaFiles.GetValueOrDefault(fImage.SourceId)?.Files ?? ImmutableDictionary<int, FileInfo>.Empty;
                    if(files.Count == 0) continue;

                    // Without an original file, the file with the largest key is used; if there is
                    // none, the image is skipped and keeps whatever it already points to.
                    finalFile = files.OrderByDescending(x => x.Key).Select(x => x.Value).First();
                }

                // The image is read in full below; it is converted to sRGB, turned upright from
                // its orientation metadata and stripped of profiles and metadata before any
                // correction.
                var info = new MagickImageInfo();
                info.Read(finalFile.FullName);

                using var img = new MagickImage();
                    
                await img.ReadAsync(finalFile.FullName);
                img.TransformColorSpace(ColorProfile.SRGB);
                img.AutoOrient();
                img.Strip();
                
                // Corrections run only when they differ from the default, turned into Magick
                // modifications.
                if (fImage.Correction != FlexyImageCorrection.Default)
                {
                    img.Modify(fImage.Correction.ToImageModifications().ToArray());
                }

                // The target size combines the item's size times its Scale with the image's pixel
                // size through Outer.
                var finalSize = new Size(fImage.Width * fImage.Scale, fImage.Height * fImage.Scale).Outer(
                    new Size(img.Width, img.Height)
                );

                // The image is only ever shrunk, never enlarged; Magick's Resize keeps the aspect
                // ratio within the given box.
                if (img.Width > finalSize.Width || img.Height > finalSize.Height)
                {
                    img.Resize((uint)finalSize.Width, (uint)finalSize.Height, FilterType.LanczosRadius);
                }

                // The result is written as a PNG named after the image's UniqueId, next to the
                // source file, and OriginalFile is repointed so the SVG below references it.
                var modifiedFile = finalFile.Directory.GetChildFile(fImage.UniqueId).WithChangedExtension(".png");
                await img.WriteAsync(modifiedFile.FullName, MagickFormat.Png);
                finalFile = modifiedFile;

                fImage.OriginalFile = finalFile;
            }

            // SVG dimensions come from a 1000x1000 box combined with the page's size through
            // Inner.
            var svgSize = new Size(1000, 1000).Inner(new Size(fPage.Width, fPage.Height));
            // These options make the SVG reference the prepared physical files instead of the
            // usual renditions.
            fPage.GetSvgDocument(new GetSvgDocumentOptions(svgSize.Width, svgSize.Height)
            {
                UseOriginalFiles = true,
                HrefPhysicalFiles = true
            }).Write(svgFile.FullName);

            using var svg = new SKSvg();
            // The PNG is written only when the SVG loads, on a white background at quality 100.
            if (svg.Load(svgFile.FullName) is not null)
            {
                svg.Save(outputFile.FullName, SKColors.White, SKEncodedImageFormat.Png, 100);
            }
        }

        // The watermark is decoded once and reused for every page.
        using var watermarkImage = SKBitmap.Decode(this.appFacade.FileSystem.SaveAsPdfDefaultWatermarkFile.FullName);
        using var stream = File.Create(path);
        // The dpi value is handed to Skia as the PDF's raster DPI.
        using var doc = SKDocument.CreatePdf(stream, (float)dpi);
        foreach (var imageToRender in imagesToRender)
        {
            using var orderImage = SKBitmap.Decode(imageToRender.FullName);
            // Each PDF page takes the pixel size of its PNG.
            var pageWidth = (int)orderImage.Width;
            var pageHeight = (int)orderImage.Height;
            using var page = doc.BeginPage(pageWidth, pageHeight);

            page.DrawBitmap(orderImage, 0, 0);

            // The watermark is sized through Inner against the page and centred; example: a
            // 1000x800 page and a 400x200 result give an origin of (300, 300).
            var watermarkSize = new Size(orderImage.Width, orderImage.Height).Inner(
                new Size(watermarkImage.Width, watermarkImage.Height)
            );

            page.DrawBitmap(
                watermarkImage,
                SKRect.Create(0, 0, watermarkImage.Width, watermarkImage.Height),
                SKRect.Create(
                    (float)(orderImage.Width / 2 - watermarkSize.Width / 2),
                    (float)(orderImage.Height / 2 - watermarkSize.Height / 2),
                    (float)watermarkSize.Width,
                    (float)watermarkSize.Height
                )
            );

            doc.EndPage();
        }

        // Close finishes the PDF before the stream and document are disposed.
        doc.Close();
    }

    /// <summary>
    /// Folds every queued change into the state in the order it was added, within one ChangeState
    /// call.
    /// </summary>
    async Task IFlushable.Flush()
    {
        if (this.stateChanges.Count > 0)
        {
            await this.appFacade.ChangeState<State>(fState =>
            {
                foreach (var func in this.stateChanges)
                {
                    fState = func(fState);
                }

                return fState;
            });
        }

        // The queue is cleared after each flush, so no change is applied twice.
        this.stateChanges.Clear();
    }

    /// <summary>
    /// Rebuilds the editor from a stored order: it loads the order's folder as a media directory,
    /// lists it, then recreates print pages, compositions and their images.
    /// </summary>
    async Task IOrderCreatorGrain.LoadOrder(string orderId)
    {

        var state = await this.GetState();
        var catalog = await this.appFacade.GetState<CatalogData>();
        var availability = await this.appFacade.GetState<OutputProfileAvailability>();

        var order = this.dbContext.Database.GetCollection<Order>().FindById(orderId);
        
        var mediaFiles = new Dictionary<string, MediaFile>();
        var loadable = new List<(string id, FileInfo file, string name)>();

        var orderRootDir = this.dbContext.OrdersDirectory;
        var orderDir = orderRootDir.GetChildDirectory(order.Id, true);

        foreach (var mediaFile in order.MediaFiles)
        {
            // Each stored media file is rebuilt under its stored id, so prints and composition
            // images can find it by MediaFileId below.
            mediaFiles[mediaFile.Id] = new MediaFile(null, mediaFile.Id, mediaFile.FileName, mediaFile.FileName)
            {
                OriginalFileName = mediaFile.OriginalFileName
            };
            // The loader receives the file inside the order folder, with FileName passed as the
            // fallback for OriginalFileName.
            loadable.Add((mediaFile.Id, orderDir.GetChildFile(mediaFile.FileName), mediaFile.OriginalFileName.OrDefault(mediaFile.FileName)));
        }

        var oLoader = new OrderMediaDirectoryLoader(orderDir, loadable);
        this.EnsureDirectory(oLoader);

        // The shared processor starts only once per grain, with half the processor count but at
        // least one worker: 1 core gives 1, 8 cores give 4.
        if (!this.pState.Started)
        {
            this.pState.Processor.Start(Math.Max(1, Environment.ProcessorCount / 2));
            this.pState.Started = true;
        }

        this.pState.Processor.Enqueue(true, () => this.LoadMediaDirectory(oLoader, true));

        // The directory's completion source is awaited so that the entries listed below already
        // exist in pState.
        var tcs = this.pState.LoadedDirectories[oLoader.Id];

        if (!tcs.Task.IsCompleted)
        {
            await tcs.Task;
        }

        var entries = new List<MediaEntry>();

        var c = new NaturalOrderComparer();

        // Folders come before files, each in natural order, so "img2" sorts ahead of "img10".
        entries.AddRange(
            this.pState.Directories.Values.Where(x => x.ParentId == oLoader.Id).OfType<MediaEntry>()
                .OrderBy(x => x.Name, c)
        );

        entries.AddRange(
            this.pState.Files.Values.Where(x => x.ParentId == oLoader.Id).OfType<MediaEntry>().OrderBy(x => x.Name, c)
        );
        
        await this.DoSortAndUpdateCurrentMediaEntries(entries);

        // Loading an order resets the product selection; the change applies on the next flush.
        this.stateChanges.Add(fState =>
            fState with
            {
                CurrentOrderId = orderId,
                CurrentOrderName = order.Name,
                CurrentProduct = null,
                CurrentProductOptions = ImmutableDictionary<Product, ImmutableDictionary<string, string>>.Empty,
            }
        );

        // Each print becomes a page without a composition; a missing media id throws from the
        // dictionary indexer, and an unknown product id throws from First.
        foreach (var orderPrintablePage in order.Prints)
        {
            var fPage =
                FlexyPage.Deserialize(
                    await File.ReadAllTextAsync(orderDir.GetChildFile(orderPrintablePage.FlexyPageFileName).FullName));
            var oPObj = new OrderPageInfo
            {
                Id = orderPrintablePage.Id,
                MediaFile = mediaFiles[orderPrintablePage.MediaFileId],
                FlexyPage = fPage,
                OrderCompositionId = null,
                Position = orderPrintablePage.Position,
                Product = catalog.Products.First(x => x.Id == orderPrintablePage.ProductId),
                ProductOptions = orderPrintablePage.ProductOptions.ToDictionary(),
                Quantity = orderPrintablePage.Quantity
            };
            this.pOrderState.OrderPages[orderPrintablePage.Id] = oPObj;
        }
        
        // Compositions are queued into state, and their pages are created without a media file or
        // product, linked only by OrderCompositionId.
        foreach (var composition in order.Compositions)
        {
            var pOrderComposition = new OrderComposition
            {
                Id = composition.Id,
                Product = catalog.Products.First(x => x.Id == composition.ProductId),
                ProductOptions = composition.ProductOptions.ToImmutableDictionary(),
                Quantity = composition.Quantity
            };

            this.stateChanges.Add(fState => fState with { OrderCompositions = fState.OrderCompositions.SetItem(composition.Id, pOrderComposition)});

            foreach (var compositionPage in composition.Pages)
            {
                var fPage =
                    FlexyPage.Deserialize(
                        await File.ReadAllTextAsync(orderDir.GetChildFile(compositionPage.FlexyPageFileName).FullName));
                var oPObj = new OrderPageInfo
                {
                    Id = compositionPage.Id,
                    MediaFile = null,
                    FlexyPage = fPage,
                    OrderCompositionId = composition.Id,
                    Position = compositionPage.Position,
                };
                this.pOrderState.OrderPages[compositionPage.Id] = oPObj;
            }

            // Composition images reuse the media files built above and are queued into OrderImages
            // under their ids.
            foreach (var image in composition.Images)
            {
                this.stateChanges.Add(fState => fState with
                {
                    OrderImages = fState.OrderImages.SetItem(
                        image.Id,
                        new OrderImage
                        {
                            Id = image.Id,
                            MediaFile = mediaFiles[image.MediaFileId],
                            OrderCompositionId = composition.Id
                        })
                });
            }
        }

        // Images are applied and pages refreshed once, after every page has been created.
        await this.DoApplyImages(true);
        this.DoUpdateOrderPages();
    }

    /// <summary>
    /// Applies an action to each listed id that resolves to an image; ids that don't resolve or
    /// point to other items are skipped.
    /// </summary>
    async Task IOrderCreatorGrain.ModifyFlexyImage(ICollection<string> flexyPageItemIds, Action<FlexyImage> updateAction)
    {
        // Undo is registered before the loop, even if no id matches.
        await this.DoRegisterUndoableState();

        foreach (var flexyPageItemId in flexyPageItemIds)
        {
            if(this.pOrderState.TryGetFlexyObjectById(flexyPageItemId, out var result))
            {
                if (result.FlexyPageItem is FlexyImage image)
                {
                    updateAction(image);
                }
            }
        }

        await this.DoApplyImages(true);

        this.DoUpdateOrderPages();
    }

    /// <summary>
    /// The page is found by a case-insensitive id match; when none matches, no undo entry is made
    /// and nothing changes.
    /// </summary>
    async Task IOrderCreatorGrain.ModifyFlexyPage(string flexyPageId, Action<FlexyPage> updateAction)
    {
        var orderPage = this.pOrderState.OrderPages.Values.FirstOrDefault(x =>
            x.FlexyPage.Id.SafeEquals(flexyPageId, StringComparison.OrdinalIgnoreCase));
        if (orderPage is not null && orderPage.FlexyPage is not null)
        {
            await this.DoRegisterUndoableState();

            updateAction(orderPage.FlexyPage);

            await this.DoApplyImages(true);

            this.DoUpdateOrderPages();
        }
    }

    /// <summary>
    /// The undo entry is made only after the id resolves, and before the action runs.
    /// </summary>
    async Task IOrderCreatorGrain.ModifyFlexyPageItem(string flexyPageItemId, Action<FlexyPageItem> updateAction)
    {
        if(this.pOrderState.TryGetFlexyObjectById(flexyPageItemId, out var result))
        {
            await this.DoRegisterUndoableState();

            updateAction(result.FlexyPageItem);

            await this.DoApplyImages(true);

            this.DoUpdateOrderPages();
        }
    }

    /// <summary>
    /// Like ModifyFlexyPage, but the action also receives the page context, read from state after
    /// undo registration.
    /// </summary>
    async Task IOrderCreatorGrain.ModifyFlexyPageWithContext(string flexyPageId, Action<FlexyPage, FlexyPageContext> updateAction)
    {
        var orderPage = this.pOrderState.OrderPages.Values.FirstOrDefault(x => x.FlexyPage is not null && x.FlexyPage.Id.SafeEquals(flexyPageId, StringComparison.OrdinalIgnoreCase));
        if (orderPage is not null && orderPage.FlexyPage is not null)
        {
            await this.DoRegisterUndoableState();

            var state = await this.GetState();
            var context = state.GetFlexyPageContext(flexyPageId);

            updateAction(orderPage.FlexyPage, context);

            await this.DoApplyImages(true);

            this.DoUpdateOrderPages();
        }
    }

    /// <summary>
    /// Runs only for text items; UpdateSize is set after the action, so the action cannot leave it
    /// cleared.
    /// </summary>
    async Task IOrderCreatorGrain.ModifyFlexyText(string flexyPageItemId, Action<FlexyText> updateAction)
    {
        if(this.pOrderState.TryGetFlexyObjectById(flexyPageItemId, out var result))
        {
            if (result.FlexyPageItem is FlexyText fItem)
            {
                await this.DoRegisterUndoableState();

                updateAction(fItem);

                fItem.UpdateSize = true;

                await this.DoApplyImages(true);

                this.DoUpdateOrderPages();
            }
        }
    }

    /// <summary>
    /// Running tasks are stopped before the base deactivation runs.
    /// </summary>
    public override Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        this.StopAllTasks();
        return base.OnDeactivateAsync(reason, cancellationToken);
    }

    async Task IOrderCreatorGrain.PreloadCurrentMediaFiles()
    {
        // Only entries that are media files, not folders, in the current listing are preloaded.
        var set = (await this.appFacade.GetState<State>()).CurrentMediaEntries.OfType<MediaFile>().Select(x => x.Id).ToHashSet();

        await this.DoPreloadMediaFiles(set);
    }

    async Task IOrderCreatorGrain.PreloadSelectedMediaFiles()
    {
        var set = await this.GetSelectedMediaFiles();

        await this.DoPreloadMediaFiles(set);
    }

    /// <summary>
    /// Runs the promotion immediately with the flag set to true and completes at once.
    /// </summary>
    Task IOrderCreatorGrain.Promote(List<string> ids)
    {
        this.DoPromote(ids, true);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Calls within 200 ms under one batch key are merged, and the ids are promoted with the flag
    /// set to false.
    /// </summary>
    Task IOrderCreatorGrain.PromoteFilesByVisibility(List<string> ids)
    {
        // An empty list never starts a batch.
        if (ids.Count > 0)
        {
            this.Batch("PromoteFilesByVisibility", TimeSpan.FromMilliseconds(200), ids, msgs =>
            {
                // Merged ids are reversed, so the latest id comes first: batches [a,b] then [c]
                // give c, b, a.
                var combined = msgs.SelectMany(x => x).Reverse().ToList();

                if (combined.Count > 0)
                {
                    this.DoPromote(combined, false);
                }

                return Task.CompletedTask;
            });
        }

        return Task.CompletedTask;
    }
}
