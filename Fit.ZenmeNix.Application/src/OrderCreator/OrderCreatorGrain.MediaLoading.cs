/*
 * Manages the media part of an order-creation grain's state. Consolidation points every file at
 * the root of its directory chain. It then drops files and loaders absent from the current
 * selection and discards all non-root directories. LoadStep runs one loader step under that
 * loader's lock and publishes the new file state only through a compare-and-swap on pState.Files.
 * UpdateImagesFiles renders colour-corrected copies of a media file into the order directory as
 * preview ("P") and full ("F") sets, named by the correction's hash. It notifies the order creator
 * after writing each set.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.Flazor;
using ImageMagick;
using ImageMagick.Formats;
using NLog;

namespace Fit.ZenmeNix.Application.OrderCreator;

public partial class OrderCreatorGrain : FlazorGrain, IOrderCreatorGrain
{
    #region MediaSelection

    async Task IOrderCreatorGrain.ConsolidateLoadingMediaFiles()
    {
        var ids = await GetSelectedMediaFiles();

        // Follows ParentId links upward until it reaches a directory with no parent, and returns
        // that root's Id; a ParentId missing from Directories throws KeyNotFoundException.
        string? self(MediaDirectory directory) => directory.ParentId is null ? directory.Id : self(this.pState.Directories[directory.ParentId]);

        // Reparenting must run before non-root directories are removed below, because self still
        // needs every link in the chain. ToList snapshots the entries so the dictionary can be
        // written while iterating.
        foreach (var i in this.pState.Files.Where(x => x.Value.ParentId is not null).ToList())
        {
            this.pState.Files[i.Key] = this.pState.Files[i.Key] with { ParentId = self(this.pState.Directories[i.Value.ParentId!]) };
        }

        foreach (var i in this.pState.Files.ToList())
        {
            if (ids.Contains(i.Key)) continue;

            this.pState.Files.Remove(i.Key, out _);
            this.pState.Loaders.Remove(i.Key, out _);
        }
        // Only root directories remain; every file that had a parent was repointed to a root
        // above.
        foreach (var i in this.pState.Directories.Values.ToList())
        {
            if (i.ParentId is null) continue;
            this.pState.Directories.Remove(i.Id, out _);
        }
    }

    #endregion


    #region MediaFiles

    private async Task LoadStep(MediaFileLoader mediaFileLoader, int stepNumber)
    {
        // Holding the loader's lock keeps two steps of the same loader from running at once.
        using var unlocker = await mediaFileLoader.Locker.LockAsync();

        var rState = this.pState.Files[mediaFileLoader.Id];

        try
        {
            var newState = await mediaFileLoader.ExecuteStep(rState, stepNumber);

            // TryUpdate replaces the entry only if it still equals rState. If another update
            // landed after the read, that state is kept and no update event fires.
            if (newState != rState && this.pState.Files.TryUpdate(mediaFileLoader.Id, newState, rState))
                OnFileUpdated(newState);
        }
        catch (Exception exception)
        {
            // A failing step is stored on the file as LoadingException rather than thrown to the
            // caller.
            var newState = rState with
            {
                LoadingException = exception,
            };

            if (newState != rState && this.pState.Files.TryUpdate(mediaFileLoader.Id, newState, rState))
                OnFileUpdated(newState);
        }
    }

    #endregion


    #region MediaCorrections

    private async Task UpdateImagesFiles(MediaFile mediaFile, FlexyImageCorrection fCorrection, DirectoryInfo orderDir)
    {
        var fCorrectionUniqueId = fCorrection.Hash();

        FileInfo GetCorrectedCachedFile(FileInfo mfFile, string fileType)
        {
            var ext = Images.IntermediateFormat;
            // The name is source name, type letter and correction hash plus the intermediate
            // extension, so each distinct correction gets its own cache file.
            var filename = string.Join('-', Path.GetFileNameWithoutExtension(mfFile.FullName), fileType, fCorrectionUniqueId);
            var path = filename + ext;
            return orderDir.GetChildFile(path);
        }

        // The preview set is rendered only when no preview exists for any size. The full set below
        // is redone when any single file is missing.
        if (mediaFile.Files.Any(x => GetCorrectedCachedFile(x.Value, "P").Exists) == false)
        {
            // Starts from the entry with the largest key not above 600; keys also serve as the
            // pixel bounds passed to Scale.
            var loadedFile = mediaFile.Files.Where(x => x.Key <= 600).OrderByDescending(x => x.Key).FirstOrDefault();

            using MagickImage image = new MagickImage();
            await image.ReadAsync(loadedFile.Value);

            // A correction or strip failure is logged, and writing continues with the image as it
            // stands.
            try { image.Modify(fCorrection.ToImageModifications().ToArray()); image.Strip(); } catch (Exception e) { LogManager.GetCurrentClassLogger().Error(e); }

            // Sizes go largest first, so each Scale further reduces the already reduced image;
            // existing files are skipped without scaling.
            foreach (var pf in mediaFile.Files.OrderByDescending(x => x.Key))
            {
                var fileDest = GetCorrectedCachedFile(pf.Value, "P");
                if (!fileDest.Exists)
                {
                    if (image.Width > pf.Key || image.Height > pf.Key)
                        image.Scale((uint)pf.Key, (uint)pf.Key);

                    await image.WriteAsync(fileDest.FullName, new JpegWriteDefines() { OptimizeCoding = false, DctMethod = JpegDctMethod.Slow });
                }
            }

            await this.appFacade.OrderCreator!.UpdateImagesCorrections();
        }

        if (mediaFile.Files.All(x => GetCorrectedCachedFile(x.Value, "F").Exists) == false)
        {
            var loadedFile = mediaFile.Files.OrderByDescending(x => x.Key).First().Value;

            using MagickImage image = new MagickImage();
            await image.ReadAsync(loadedFile);

            try { image.Modify(fCorrection.ToImageModifications().ToArray()); image.Strip(); } catch (Exception e) { LogManager.GetCurrentClassLogger().Error(e); }

            foreach (var pf in mediaFile.Files.OrderByDescending(x => x.Key))
            {
                var fileDest = GetCorrectedCachedFile(pf.Value, "F");
                if (!fileDest.Exists)
                {
                    // Unlike the preview loop, this scaling is not guarded by the current width
                    // and height.
                    image.Scale((uint)pf.Key, (uint)pf.Key);
                    await image.WriteAsync(fileDest.FullName, new JpegWriteDefines() { OptimizeCoding = false, DctMethod = JpegDctMethod.Slow });
                }
            }

            await this.appFacade.OrderCreator!.UpdateImagesCorrections();
        }
    }

    #endregion
}
