/*
 * Persists the current order-creator session: each page's layout is written as JSON into a
 * directory named by the order id, media files referenced by pages or order images are copied
 * beside them, and each page is rendered through an SVG file to a PNG preview. Compositions
 * collect their pages and images by composition id, and pages with no composition id become
 * standalone prints. When the order has changed, its printer queue pages and envelopes are deleted
 * and printing state is reset. The LiteDB order record is upserted last. The extension methods
 * wrap ChangeState or ModifyFlexyPageWithContext for small UI actions.
 */
using LiteDB;
using Svg.Skia;
using System.Collections.Concurrent;
using Fit.Base;
using Fit.Base.Utils;
using Fit.Flazor;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Color = System.Drawing.Color;
using Order = Fit.ZenmeNix.Domain.Orders.Order;
using Task = System.Threading.Tasks.Task;

namespace Fit.ZenmeNix.Application.OrderCreator;

public partial class OrderCreatorGrain : FlazorGrain, IOrderCreatorGrain, IFlushable
{
    /// <summary>
    /// Writes the whole order from the current session state: page files, copied photos, PNG
    /// previews, then the order record last. When process is false the order is stored with
    /// Completed status.
    /// </summary>
    async Task IOrderCreatorGrain.Save(bool process)
    {
        var fState = await GetState();

        await appFacade.GetState<CatalogData>();
        await appFacade.GetState<OutputProfileAvailability>();

        // The previous record is read only to keep its creation DateTime, so saving again does not
        // move the order date; a first save gets DateTime.Now.
        var pOldOrder = dbContext.Database.GetCollection<Order>().FindById(fState.CurrentOrderId);

        var pOrder = new Order
                     {
                         Id = fState.CurrentOrderId,
                         Name = fState.CurrentOrderName,
                         DateTime = pOldOrder?.DateTime ?? DateTime.Now,
                         ProcessStatus = process ? OrderProcessStatus.Confirmed : OrderProcessStatus.Completed
                     };

        // Ids of the media files the order actually uses; a set, so an image used on several pages
        // is listed and copied once.
        var pMediaFiles = new HashSet<string>();

        var pCurrentOrderDirectory = DirectoryUtils.GetChildDirectory(dbContext.OrdersDirectory, pOrder.Id, true);

        // Each page file is named page id plus .json, the same name later stored as
        // FlexyPageFileName in compositions and prints, so the two must stay in step.
        foreach (var pOrderPage in fState.OrderPages.Values.OrderBy(x => x.Id))
        {
            var pFlexyPage = pOrderPage.FlexyPage;

            var pJson = pFlexyPage.Serialize();

            await File.WriteAllTextAsync(DirectoryUtils.GetChildFile(pCurrentOrderDirectory, pOrderPage.Id + ".json")
                                                       .FullName, pJson);
        }

        foreach (var pOrderPage in fState.OrderPages.Values)
        {
            // Empty source ids are skipped so they never count as a used media file.
            pOrderPage.FlexyPage.AllUsedImages.Select(x => x.SourceId)
                      .Where(x => StringUtils.HasContent(x))
                      .ToList()
                      .ForEach((x) =>
                               {
                                   pMediaFiles.Add(x);
                               });
        }

        foreach (var pOrderImage in fState.OrderImages.Values)
        {
            if (pOrderImage.MediaFile != null)
            {
                pMediaFiles.Add(pOrderImage.MediaFile.Id);
            }
        }

        foreach (var pOrderComposition in fState.OrderCompositions.Values.OrderBy(x => x.Id))
        {
            // Pages and images join a composition by matching OrderCompositionId; product options
            // are copied into a new dictionary so the stored order does not share the session's
            // instance.
            var pOrderCompositionDto = new Fit.ZenmeNix.Domain.Orders.OrderComposition
                                       {
                                           Id = pOrderComposition.Id.ToString(),
                                           Quantity = pOrderComposition.Quantity,
                                           Pages = fState.OrderPages.Values.Where(x => x.OrderCompositionId ==
                                               pOrderComposition.Id)
                                                   .Select(x => new OrderCompositionPage
                                                               {
                                                                   Id = x.Id,
                                                                   FlexyPageFileName = x.Id + ".json",
                                                                   Position = x.Position
                                                               })
                                                   .ToList(),
                                           ProductId = pOrderComposition.Product.Id,
                                           ProductOptions = pOrderComposition.ProductOptions.ToDictionary(x => x.Key, x => x.Value),
                                           Images = fState.OrderImages.Values.Where(x => x.OrderCompositionId ==
                                                                 pOrderComposition.Id)
                                                  .Select(x => new OrderCompositionImage
                                                               {
                                                                   Id = x.Id,
                                                                   MediaFileId = x.MediaFile?.Id
                                                               })
                                                  .ToList()
                                       };

            pOrder.Compositions.Add(pOrderCompositionDto);
        }

        // Pages with a null or empty composition id belong to no composition and are saved as
        // single prints instead.
        foreach (var pOrderPage in fState.OrderPages.Values.Where(x => StringUtils.IsNullOrEmpty(x.OrderCompositionId))
                                         .OrderBy(x => x.Id))
        {
            var pOrderPageDto = new Fit.ZenmeNix.Domain.Orders.OrderPage
                                {
                                    Id = pOrderPage.Id,
                                    Quantity = pOrderPage.Quantity,
                                    ProductId = pOrderPage.Product.Id,
                                    ProductOptions = pOrderPage.ProductOptions.ToDictionary(x => x.Key, x => x.Value),
                                    FlexyPageFileName = pOrderPage.Id + ".json",
                                    Position = pOrderPage.Position,
                                    MediaFileId = pOrderPage.MediaFile?.Id
                                };

            pOrder.Prints.Add(pOrderPageDto);
        }

        foreach (var pMediaFile in pOrderState.AllMediaFiles.Values.OrderBy(x => x.Id))
        {
            // Media files that no page or order image references are left out of the order and not
            // copied.
            if (pMediaFiles.Contains(pMediaFile.Id))
            {
                // The stored name is the media id with the extension of the media name, e.g. id
                // abc with name photo.jpg gives abc.jpg.
                var pFileName = Path.ChangeExtension(pMediaFile.Id, Path.GetExtension(pMediaFile.Name));

                pOrder.MediaFiles.Add(new OrderMediaFile
                                      {
                                          Id = pMediaFile.Id,
                                          FileName = pFileName,
                                          OriginalFileName = pMediaFile.OriginalFileName
                                      });

                var pFilePath = DirectoryUtils.GetChildFile(pCurrentOrderDirectory, pFileName);

                // An existing copy is kept, so repeated saves do not copy the same photo again.
                if (!pFilePath.SafeExists())
                {
                    File.Copy(pMediaFile.OriginalFile.FullName, pFilePath.FullName, true);
                }

                // Runs for new and existing copies alike, clearing attributes such as read-only on
                // the file in the order directory.
                File.SetAttributes(pFilePath.FullName, FileAttributes.Normal);
            }
        }

        // Holds the intermediate SVG files and is disposed when the method returns.
        using var pTemporaryContext = new TemporaryContext();

        // Each page is written to a temporary SVG, then rasterized with SKSvg into the Previews
        // subdirectory as page id plus .png on a white background.
        foreach (var pOrderPage in fState.OrderPages.Values.AsParallel())
        {
            var pSvgDocument = pOrderPage.FlexyPage.GetSvgDocument(new (300d, 300d) { HrefPhysicalFiles = true });

            var pSvgFile = pTemporaryContext.GetFile(pOrderPage.Id + ".svg");

            pSvgDocument.Write(pSvgFile.FullName, true);

            using var svg = new SKSvg();

            // If SKSvg cannot load the SVG, no preview is written for that page and the save
            // carries on.
            if (svg.Load(pSvgFile.FullName) != null)
            {
                svg.Save(DirectoryUtils.GetChildFile(DirectoryUtils.GetChildDirectory(pCurrentOrderDirectory, "Previews", true),
                                            $"{pOrderPage.Id}.png").FullName, SkiaSharp.SKColors.White, SkiaSharp.SKEncodedImageFormat.Png, 100, 1F, 1F);
            }
        }
        
        // A changed order makes earlier print work stale: queued pages and envelopes for this
        // order id are deleted before the envelope processor resets its printing state.
        if (fState.OrderIsChanged)
        {
            var pQueuePrintStateCollection = dbContext.Database.GetCollection<PrinterQueueDocumentPage>();

            var pList = pQueuePrintStateCollection.Find(x => x.OrderId == pOrder.Id)
                                                  .ToList();

            foreach (var pPrintedDocumentPage in pList)
            {
                pQueuePrintStateCollection.Delete(pPrintedDocumentPage.Id);
            }

            var pOrderEnvelopeCollection = dbContext.Database.GetCollection<OrderEnvelope>();

            var pList2 = pOrderEnvelopeCollection.Find(x => x.OrderId == pOrder.Id)
                                                 .ToList();

            foreach (var pOrderEnvelope in pList2)
            {
                pOrderEnvelopeCollection.Delete(pOrderEnvelope.Id);
            }

            await appFacade.OrderEnvelopeProcessor.ResetPrintingState();
        }

        var pOrderCollection = dbContext.Database.GetCollection<Order>();


        // Written last, so the stored record is replaced only after all page files, media copies
        // and previews were produced; an exception earlier leaves the stored order as it was.
        pOrderCollection.Upsert(pOrder.Id, pOrder);
    }
}

/// <summary>
/// Small state-changing helpers over IOrderCreatorGrain; each one delegates to ChangeState with a
/// copied record or to ModifyFlexyPageWithContext.
/// </summary>
public static class OrderCreatorGrainExtensions
{
    public static async Task AddMediaFileToFlexyPage(this IOrderCreatorGrain orderCreator,
        string flexyPageId, MediaFile mediaFile)
    {
        await orderCreator.ModifyFlexyPageWithContext(flexyPageId, (flexyPage, context) =>
        {
            flexyPage.AddUserImage(mediaFile.Id, mediaFile.Width, mediaFile.Height, context);
        });
    }

    public static async Task AddToWorkingArea(this IOrderCreatorGrain orderCreator, ApplicableObject applicableObject)
    {
        await orderCreator.ChangeState(fState =>
        {
            // Add yields the collection that is put into a copy of the state made with with.
            return fState with { WorkingAreaItems = fState.WorkingAreaItems.Add(applicableObject) };
        });
    }

    public static async Task ChangeFileSelectionColumns(this IOrderCreatorGrain orderCreator, bool increase)
    {
        await orderCreator.ChangeState(fState =>
        {
            // Increase true subtracts a column and false adds one; the result is clamped to 2
            // through 12, e.g. 2 with increase true stays 2 and 12 with increase false stays 12.
            return fState with
            {
                FileSelectionColumns = Math.Max(2, Math.Min(fState.FileSelectionColumns + (increase ? -1 : 1), 12))
            };
        });
    }

    public static async Task ShowAllSinglePhotoProductVariants(this IOrderCreatorGrain orderCreator)
    {
        await orderCreator.ChangeState(fState =>
        {
            // Clears the current page and the toggled pages, so no page selection remains while
            // all variants are shown.
            return fState with
            {
                ShowAllSinglePhotoProductVariants = true,
                CurrentOrderPageId = null,
                ToggledOrderPageIds = fState.ToggledOrderPageIds.Clear()
            };
        });
    }

    public static async Task Shuffle(this IOrderCreatorGrain orderCreator, string flexyPageId)
    {
        await orderCreator.ModifyFlexyPageWithContext(flexyPageId, (flexyPage, context) =>
        {
            flexyPage.Shuffle(context);
        });
    }
}
