/*
 * Implements the grain's order-editing commands, which act on two copies of the order: the
 * grain-private pOrderState.OrderPages dictionary, changed in place, and the immutable State
 * record, changed either directly through appFacade.ChangeState or by queuing a `with` transform
 * in stateChanges. Removals take the same ids out of both copies so they stay in step. Edits to
 * pages usually end with DoApplyImages and/or DoUpdateOrderPages, and several begin with
 * DoRegisterUndoableState before anything is changed. Catalog reloading also fills
 * pCatalogState.CatalogAssets, which DoApplyCatalogImages later reads to give catalog images their
 * files.
 */
using Fit.Base;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Base;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Fit.Flazor;
using ImageMagick;
using LiteDB;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator
{
  public partial class OrderCreatorGrain
    : FlazorGrain,
      IOrderCreatorGrain
  {
    /// <summary>
    /// Collects source ids in this order: the selected flexy image, every image used on the current
    /// page, then the selected media files. Duplicates are kept, and the processor is cleared
    /// before DoPromote receives the list.
    /// </summary>
    async Task IOrderCreatorGrain.PromoteSelectedFiles()
    {
      var fState = await GetState();

      List<string> ids = new List<string>();

      OrderPrivateState.TryGetFlexyObjectResult foResult;
      // Fails when nothing is selected or the id is unknown, so this step then adds nothing.
      if (pOrderState.TryGetFlexyObjectById(fState.SelectedFlexyPageItemId, out foResult))
      {
        if (foResult.FlexyPageItem is FlexyImage flexyImage)
        {
          if (flexyImage.SourceId.HasContent())
          {
            ids.Add(flexyImage.SourceId);
          }
        }
      }

      if (fState.CurrentOrderPageId.HasContent())
      {
        var fFlexyPage = fState.GetOrderPageById(fState.CurrentOrderPageId)?.FlexyPage;
        if (fFlexyPage is not null)
        {
          ids.AddRange(fFlexyPage.AllUsedImages.Select(x => x.SourceId));
        }
      }

      ids.AddRange(await GetSelectedMediaFiles());

      pState.Processor.Clear();

      DoPromote(ids.Where(x => x is not null).ToList(), true);
    }

    async Task IOrderCreatorGrain.ReloadCatalog()
    {
      List<CustomFont> textFonts = new List<CustomFont>();
      // Only .ttf and .otf files are taken, compared case-insensitively. Each file is loaded with
      // SkiaSharp to read its family name and style, and the full path becomes the Url.
      foreach (var fFileInfo in appFileSystem.FontsDirectory.GetFiles().Where(f => f.Extension.Equals(".ttf", StringComparison.OrdinalIgnoreCase) || f.Extension.Equals(".otf", StringComparison.OrdinalIgnoreCase)))
      {
        var fSkTypeface = SKTypeface.FromFile(fFileInfo.FullName);
        var fCustomFont = new CustomFont()
        {
          FamilyName = fSkTypeface.FamilyName,
          Style = fSkTypeface.FontStyle,
          Url = fFileInfo.FullName,
        };
        textFonts.Add(fCustomFont);
      }
      // Replaces the static font list wholesale rather than merging with the previous one.
      FlexyText.Fonts = textFonts.ToImmutableList();

      // Domain.Global.Catalog is read only after this reload, so fCatalog is the freshly loaded
      // catalog.
      TestCode.ReloadCatalog(serviceProvider, appFacade.Configuration.Catalog);
      var fCatalog = Domain.Global.Catalog;

      // A new private catalog state replaces the old one. Asset ids map to their file sets, and a
      // later asset with a repeated id overwrites the earlier entry.
      pCatalogState = new CatalogPrivateState();
      pCatalogState.CatalogData = fCatalog;
      foreach (var fPoType in pCatalogState.CatalogData.ProductOptions.Values)
      {
        foreach (var fPo in fPoType.Values)
        {
          foreach (var fAsset in fPo.GetAssets())
          {
            pCatalogState.CatalogAssets[fAsset.Id] = fAsset.Files;
          }
        }
      }

      await appFacade.ChangeState((CatalogData fState) =>
      {
        return fCatalog;
      });

      var fProductOptions = TestCode.GetProductOptions();
      var fImmutableProductOptions = fProductOptions.ToImmutableDictionary();

      // Queued rather than applied immediately, unlike the CatalogData change just above it.
      stateChanges.Add((fState) =>
      {
        return fState with
        {
          Catalog = fCatalog,
          ProductOptionTypes = fImmutableProductOptions,
        };
      });

      foreach (var fPoType in fImmutableProductOptions)
      {
        foreach (var fPo in fPoType.Value.Values)
        {
          if (fPo.NameInInches.HasContent())
          {
            // Builds a translation key from the type key and the option id with spaces turned into
            // underscores; for type "Size" and option "10 x 15" the key is
            // "Size.10_x_15.Name+Inches".
            translator.AddCustomValue($"{fPoType.Key}.{fPo.Id.Replace(" ", "_")}.Name+Inches", fPo.NameInInches);
          }
        }
      }

      var fCalendarFonts = new List<CustomFont>();
      var fCalendarFontsDir = new DirectoryInfo(Path.Combine(appFileSystem.ProgramDataDirectory.FullName, "Catalog", "Calendars", "Fonts"));
      // DirectoryInfo.GetFiles throws if the Catalog/Calendars/Fonts directory does not exist,
      // which ends the reload after the catalog has already been published.
      foreach (var fFileInfo in fCalendarFontsDir.GetFiles().Where(f => f.Extension.Equals(".ttf", StringComparison.OrdinalIgnoreCase) || f.Extension.Equals(".otf", StringComparison.OrdinalIgnoreCase)))
      {
        var fSkTypeface = SKTypeface.FromFile(fFileInfo.FullName);
        var fCustomFont = new CustomFont()
        {
          FamilyName = fSkTypeface.FamilyName,
          Style = fSkTypeface.FontStyle,
          Url = fFileInfo.FullName,
        };
        fCalendarFonts.Add(fCustomFont);
      }
      FlexyMonth.Fonts = fCalendarFonts.ToImmutableList();

      await appFacade.ChangeState((UserInterface.State fState) =>
      {
        return fState with
        {
          AllFonts = textFonts.Concat(fCalendarFonts).ToImmutableList(),
        };
      });
    }

    async Task IOrderCreatorGrain.RemoveAllPhotosFromOrderComposition(string orderCompositionId)
    {
      await DoRegisterUndoableState();

      // The filter runs inside the transform, so it matches images present when the change is
      // applied. pOrderState is not touched here.
      stateChanges.Add((fState) =>
      {
        return fState with
        {
          OrderImages = fState.OrderImages.RemoveRange(fState.OrderImages.Where(x => x.Value.OrderCompositionId == orderCompositionId).Select(x => x.Key)),
        };
      });
    }

    async Task IOrderCreatorGrain.RemoveAllPhotosFromPrints(ProductIdentification productIdentification)
    {
      await DoRegisterUndoableState();

      var fState = await appFacade.GetState<State>();

      var fPageIds = new List<string>();
      var fOrderPages = fState.GetOrderPages(productIdentification);
      // Only the first order page of this product matching each media file's id is collected, so a
      // second page for the same file stays.
      foreach (var fMediaFile in fState.CurrentMediaEntries.OfType<MediaFile>())
      {
        var fOrderPage = fOrderPages.FirstOrDefault(x => x.MediaFile.Id == fMediaFile.Id);
        if (fOrderPage is not null)
        {
          fPageIds.Add(fOrderPage.Id);
        }
      }

      // Removed from the private dictionary now and from State through the queued change, using
      // the same id list.
      fPageIds.ForEach(x =>
      {
        pOrderState.OrderPages.Remove(x);
      });

      stateChanges.Add((fState) =>
      {
        return fState with
        {
          OrderPages = fState.OrderPages.RemoveRange(fPageIds),
        };
      });
    }

    Task IOrderCreatorGrain.RemoveOrderImage(string orderImageId)
    {
      // ImmutableDictionary.Remove returns the dictionary unchanged when the id is absent, so
      // unknown ids are harmless here.
      stateChanges.Add((fState) =>
      {
        return fState with
        {
          OrderImages = fState.OrderImages.Remove(orderImageId),
        };
      });

      return Task.CompletedTask;
    }

    Task IOrderCreatorGrain.RemovePrint(string orderPageId)
    {
      pOrderState.OrderPages.Remove(orderPageId);

      stateChanges.Add((fState) =>
      {
        return fState with
        {
          OrderPages = fState.OrderPages.Remove(orderPageId),
        };
      });

      return Task.CompletedTask;
    }

    async Task IOrderCreatorGrain.RemoveProduct(ProductIdentification productIdentification)
    {
      var fState = await GetState();

      // This page list is read once at call time and drives both the private removal and the
      // queued State removal.
      var fPagesToRemove = fState.GetOrderPages(productIdentification);
      foreach (var fPageToRemove in fPagesToRemove)
      {
        pOrderState.OrderPages.Remove(fPageToRemove.Id);
      }

      stateChanges.Add((fState) =>
      {
        return fState with
        {
          OrderPages = fState.OrderPages.RemoveRange(fPagesToRemove.Select(x => x.Id)),
        };
      });

      if (productIdentification.OrderCompositionId.HasContent())
      {
        stateChanges.Add((fState) =>
        {
          return fState with
          {
            OrderCompositions = fState.OrderCompositions.Remove(productIdentification.OrderCompositionId),
          };
        });

        // Uses the State read at method start, not the transform's parameter, so images added to
        // the composition after that read are not removed.
        var fImagesToRemove = fState.GetOrderImages(productIdentification.OrderCompositionId);
        stateChanges.Add((fState) =>
        {
          return fState with
          {
            OrderImages = fState.OrderImages.RemoveRange(fImagesToRemove.Select(x => x.Id)),
          };
        });
      }

      pState.Processor.Clear();
    }

    async Task IOrderCreatorGrain.Reset()
    {
      // Each processor may be null at this point, so each is stopped through ?.
      pState.Processor?.Stop();
      pState.DynamicImageGeneratorProcessor?.Stop();
      pState.ImageCorrectionProcessor?.Stop();

      await appFacade.ChangeState(State? (State? fState) =>
      {
        return new State();
      });

      // Deleting and recreating leaves an empty session directory, which also drops the cached
      // filter preview files written by DoPrepareFilterPreviews.
      appFileSystem.OrderSessionDirectory.SafeDelete();
      appFileSystem.OrderSessionDirectory.EnsureExists();

      DeactivateOnIdle();
    }

    async Task IOrderCreatorGrain.SelectFlexyPageItem(string flexyPageItemId)
    {
      await appFacade.ChangeState((State fState) =>
      {
        return fState with
        {
          SelectedFlexyPageItemId = flexyPageItemId,
        };
      });
    }

    async Task IOrderCreatorGrain.SetCurrentPage(string orderPageId)
    {
      await appFacade.ChangeState((State fState) =>
      {
        // Changing the page empties the toggled-page set and sets the selected item to the empty
        // string rather than null.
        return fState with
        {
          ToggledOrderPageIds = fState.ToggledOrderPageIds.Clear(),
          CurrentOrderPageId = orderPageId,
          SelectedFlexyPageItemId = String.Empty,
        };
      });
    }

    async Task IOrderCreatorGrain.SetCurrentProduct(Product product)
    {
      await appFacade.ChangeState((State fState) =>
      {
        // Composition products get a fresh composition id on every call; any other product sets
        // the current composition id to null.
        string? fOrderCompositionId = null;
        if (product is CompositionProduct)
        {
          fOrderCompositionId = IdGenerator.GenerateId();
        }

        return fState with
        {
          CurrentOrderCompositionId = fOrderCompositionId,
          CurrentProduct = product,
          CurrentProductOptions = fState.CurrentProductOptions.SetItem(product, product.CreateProductOptions(fState.OutputProfileAvailability, product.Configuration, fState.ProductOptionTypes.ToDictionary())
            .ToImmutableDictionary()),
          CurrentOrderPageId = null,
        };
      });
    }

    async Task IOrderCreatorGrain.SetCurrentProductOptions(ImmutableDictionary<string, string> options)
    {
      await appFacade.ChangeState((State fState) =>
      {
        // CurrentProduct is assumed non-null. The given options replace the current product's
        // options wholesale, and the variant view and current page are reset.
        return fState with
        {
          CurrentProductOptions = fState.CurrentProductOptions.SetItem(
            fState.CurrentProduct!,
            options),
          ShowAllSinglePhotoProductVariants = false,
          CurrentOrderPageId = null,
        };
      });
    }

    Task IOrderCreatorGrain.SetOrderCompositionQuantity(string orderCompositionId, int quantity)
    {
      DoUpdateOrderComposition(orderCompositionId, (OrderComposition composition) =>
      {
        return composition with { Quantity = quantity };
      });

      return Task.CompletedTask;
    }

    async Task IOrderCreatorGrain.SetPrintQuantity(string orderPageId, int quantity)
    {
      await DoRegisterUndoableState();

      // The private page object is changed in place; DoUpdateOrderPages follows, as it does after
      // other changes to private pages.
      pOrderState.OrderPages[orderPageId].Quantity = quantity;
      DoUpdateOrderPages();
    }

    Task IOrderCreatorGrain.StartDrag(ApplicableObject applicableObject)
    {
      // Kept only in grain-private state; State is not changed.
      pState.ApplicationObjectUnderDrag = applicableObject;
      return Task.CompletedTask;
    }

    Task IOrderCreatorGrain.StopLoadingMediaFiles()
    {
      pState.Processor.Stop();
      // Started is cleared after the processor is stopped.
      pState.Started = false;
      return Task.CompletedTask;
    }

    async Task IOrderCreatorGrain.StoreOpenedOrderPages()
    {
      await appFacade.ChangeState((State fState) =>
      {
        return fState with
        {
          OpenedOrderPages = fState.GetOrderPages(fState.GetCurrentProductIdentification()).Select(x => x.Id).ToImmutableHashSet(),
        };
      });
    }

    async Task IOrderCreatorGrain.StoreSelectedMediaFiles()
    {
      var fSelectedMediaFiles = await GetSelectedMediaFiles();

      await DoStoreMediaFiles(fSelectedMediaFiles);
    }

    async Task IOrderCreatorGrain.ToggleOrderPage(string orderPageId)
    {
      // Every toggle clears the current page. Toggling "p1" twice adds it and then removes it, so
      // the set returns to its previous contents.
      await appFacade.ChangeState((State fState) =>
      {
        fState = fState with
        {
          CurrentOrderPageId = null,
        };

        if (fState.ToggledOrderPageIds.Contains(orderPageId))
        {          
          fState = fState with
          {
            ToggledOrderPageIds = fState.ToggledOrderPageIds.Remove(orderPageId),
          };
        }
        else
        {
          fState = fState with
          {
            ToggledOrderPageIds = fState.ToggledOrderPageIds.Add(orderPageId),
          };
        }

        return fState;
      });
    }

    Task IOrderCreatorGrain.UpdateFiles(List<MediaFile> mediaFiles)
    {
      return DoUpdateFiles(mediaFiles);
    }

    async Task IOrderCreatorGrain.UpdateImagesCorrections()
    {
      // Unlike DoAddPrints, this passes false to DoApplyImages.
      await DoApplyImages(false);

      DoUpdateOrderPages();
    }

    /// <summary>
    /// Publishes per-filter previews of one image file: the smallest file whose size key is at
    /// least `size`. For keys {256, 1024, 2048} and size 512, only 1024 is processed; if no key
    /// qualifies, previews stay cleared.
    /// </summary>
    private static async Task DoPrepareFilterPreviews(AppFacade facade, FlexyImage flexyImage, MediaFile mediaFile, int size, System.Threading.CancellationToken cancellationToken)
    {      
      var fSessionDir = facade.FileSystem.OrderSessionDirectory;

      // Clears the old previews first, so the UI sees an empty set while the new ones are built.
      await facade.ChangeState(State (State fState) =>
      {
        return fState with
        {
          FilterPreviews = fState.FilterPreviews.Clear(),
        };
      });

      var fFilterPreviews = ImmutableDictionary<string, ImmutableDictionary<int, FileInfo>>.Empty;
      foreach (var fPair in mediaFile.Files.Where(x => x.Key >= size).OrderBy(x => x.Key))
      {
        foreach (var fFilterConfig in facade.Configuration.Imaging.Filters)
        {
          // Checked once per filter; previews published before cancellation remain in State.
          cancellationToken.ThrowIfCancellationRequested();

          if (!fFilterPreviews.ContainsKey(fFilterConfig.Id))
          {
            fFilterPreviews = fFilterPreviews.SetItem(fFilterConfig.Id, ImmutableDictionary<int, FileInfo>.Empty);
          }

          var fFilterCorrection = flexyImage.Correction with
          {
            FilterId = fFilterConfig.Id,
          };
          var fHash = fFilterCorrection.Hash();

          var fFileInfo = fPair.Value;
          // The file name is the source name plus the hash of the filter-specific correction, so
          // "photo.jpg" with hash H becomes "photo-H.jpg" and identical corrections reuse the
          // file.
          var fPreviewFile = fSessionDir.GetChildFile(Path.GetFileNameWithoutExtension(fFileInfo.FullName) + "-" + fHash + Path.GetExtension(fFileInfo.FullName));
          if (!fPreviewFile.SafeExists())
          {            
            using var fImage = new MagickImage();
            await fImage.ReadAsync(fFileInfo.FullName, cancellationToken);

            try
            {
              // If Modify throws, the error is logged and the image is still written, so the file
              // exists afterwards and later calls reuse it.
              fImage.Modify(fFilterCorrection.ToImageModifications().ToArray());
            }
            catch (Exception ex)
            {
              LogManager.GetCurrentClassLogger().Error(ex);
            }                
                          
            await fImage.WriteAsync(fPreviewFile.FullName, cancellationToken);
          }

          // Each filter id maps to its own dictionary of size key to preview file.
          fFilterPreviews = fFilterPreviews.SetItem(fFilterConfig.Id, fFilterPreviews[fFilterConfig.Id].SetItem(fPair.Key, fPreviewFile));

          // The whole dictionary is republished after every filter, so previews appear one at a
          // time.
          await facade.ChangeState(State (State fState) =>
          {
            return fState with
            {
              FilterPreviews = fFilterPreviews,
            };
          });
        }

        // Leaves after the first qualifying size, which is why only one size is ever generated.
        return;
      }
    }

    private async Task DoAddPrints(List<MediaFile> mediaFiles, ProductIdentification productIdentification)
    {
      var fState = await GetState();

      List<string> newPageIds = new List<string>();
      // Read once before the loop, so a media file listed twice in mediaFiles gets two new pages.
      var fOrderPages = fState.GetOrderPages(productIdentification);
      foreach (var fMediaFile in mediaFiles)
      {
        if (!fOrderPages.Any(x => x.MediaFile?.Id == fMediaFile.Id))
        {
          var fOrderPageId = IdGenerator.GenerateId();
          newPageIds.Add(fOrderPageId);

          var fSinglePhotoProduct = (productIdentification.Product as SinglePhotoProduct);
          var fSelectedOptionsContext = fState.GetSelectedOptionsContextFor(fSinglePhotoProduct, productIdentification.ProductOptions.ToImmutableDictionary());

          FlexyPage? fFlexyPage = null;
          // Without image information no FlexyPage is built; the page is still created with a null
          // FlexyPage.
          if (fMediaFile.HasInformation)
          {            
            fFlexyPage = fSinglePhotoProduct.CreateFlexyPageFromUserImage(fSelectedOptionsContext, new UserImage(fMediaFile.Id, fMediaFile.Width, fMediaFile.Height, fMediaFile.CreationTime), null);            
          }

          pOrderState.OrderPages[fOrderPageId] = new OrderPageInfo()
          {
            Id = fOrderPageId,
            MediaFile = fMediaFile,
            Product = productIdentification.Product,
            ProductOptions = productIdentification.ProductOptions.ToDictionary(),
            FlexyPage = fFlexyPage,
          };
        }
      }

      // Runs once after all new pages are stored, followed by DoUpdateOrderPages.
      await DoApplyImages(true);

      DoUpdateOrderPages();
    }

    private void DoApplyCatalogImages(FlexyPage? fPage)
    {
      if (fPage is null)
      {
        return;
      }

      foreach (var fFlexyImage in fPage.Items.OfType<FlexyImage>())
      {        
        // Only non-user images with no files yet are filled, so images that already have files are
        // left alone. pCatalogState is assumed to be set by ReloadCatalog.
        if (fFlexyImage.Source != FlexyImageSource.User && fFlexyImage.Files.Count == 0 && pCatalogState!.CatalogAssets.TryGetValue(fFlexyImage.SourceId, out var fFilesById))
        {
          // OriginalFile takes the asset's entry under key 0, and every entry is then copied under
          // its own size key.
          fFlexyImage.OriginalFile = fFilesById[0];
          fFlexyImage.Files.Clear();
          foreach (var fPair in fFilesById)
          {
            fFlexyImage.Files[fPair.Key] = fPair.Value;
          }
        }
      }
    }
  }
}
