/*
 * Holds the grain's in-memory working state and helpers for building an order: collecting the
 * media file ids the order uses, reconciling product option changes, loading media directories in
 * stages, and batching file-update notifications. LoadMediaDirectory lists a directory's children
 * only once, guarded by its TaskCompletionSource in pState.LoadedDirectories. It then reads the
 * registered loaders from pState.Loaders and queues file loading steps and child directory loads
 * on the shared pState.Processor. Each child directory load re-enters LoadMediaDirectory, so a
 * directory tree is walked through the queue rather than by direct recursion.
 */
using ExifLibrary;
using Fit.Base;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Orders;
using Fit.Flazor;
using ImageMagick;
using LiteDB;
using NLog;
using Orleans.Concurrency;
using Orleans.Runtime;
using SkiaSharp;
using Svg;
using Svg.Skia;
using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Application.OrderCreator;

public partial class OrderCreatorGrain : FlazorGrain, IOrderCreatorGrain
{
    /// <summary>
    /// Runtime-only state kept beside the persisted State; the collections are concurrent
    /// dictionaries keyed by string ids.
    /// </summary>
    class PrivateState
    {
        public ApplicableObject? ApplicationObjectUnderDrag { get; set; }

        public ConcurrentDictionary<string, MediaDirectory> Directories { get; } = new();
        public ConcurrentDictionary<string, MediaFile> Files { get; } = new();

        public Processor DynamicImageGeneratorProcessor { get; set; } = default!;

        public Processor ImageCorrectionProcessor { get; set; } = default!;

        /// <summary>
        /// One entry per directory id, completed once its children have been listed;
        /// LoadMediaDirectory reads it through the indexer, so the entry must exist before that
        /// call.
        /// </summary>
        public ConcurrentDictionary<string, TaskCompletionSource> LoadedDirectories { get; } = new();
        public ConcurrentDictionary<string, MediaEntryLoader> Loaders { get; } = new();

        public MediaEntrySortPropertyValue MediaEntrySortProperty { get; set; }

        public bool MediaEntrySortByAscending { get; set; } = true;

        public Processor Processor { get; } = new();

        public bool Started { get; set; }
    }

    /// <summary>
    /// Unions three sources into one set: flexy user images with a SourceId that has content, each
    /// page's own MediaFile, and the order images held in State; an id used in several places
    /// appears once.
    /// </summary>
    async Task<HashSet<string>> GetSelectedMediaFiles()
    {
        var state = await GetState();
        var mediaFiles = new HashSet<string>();

        foreach (var orderPage in pOrderState.OrderPages.Values)
        {
            if (orderPage.FlexyPage != null)
            {
                foreach (var flexyImage in orderPage.FlexyPage.UserImages.Where(x => x.SourceId.HasContent()))
                {
                    mediaFiles.Add(flexyImage.SourceId!);
                }
            }

            if (orderPage.MediaFile != null)
            {
                mediaFiles.Add(orderPage.MediaFile.Id);
            }
        }

        foreach (var orderImage in state.OrderImages.Values)
        {
            if (orderImage.MediaFile != null)
            {
                mediaFiles.Add(orderImage.MediaFile.Id);
            }
        }

        return mediaFiles;
    }

    Task<State> GetState() => appFacade.GetState<State>();

    /// <summary>
    /// Only changed keys that currently hold a non-null value drive the combo lookup; for example,
    /// current {size: A4, paper: null} and changed {size: A3, paper: matte} give a required-current
    /// of {size: A4} and a required-changed of {size: A3}.
    /// </summary>
    Dictionary<string, string> GetUpdatedOptions(State state, Product product, IDictionary<string, string> currentOptions, IDictionary<string, string> changedOptions)
    {
        var requiredOptionsChanged = new SelectedOptions();
        var requiredOptionsCurrent = new SelectedOptions();

        foreach (var (currentOptionkey, currentOptionValue) in currentOptions)
        {
            if (currentOptionValue is not null)
                requiredOptionsCurrent[currentOptionkey] = currentOptionValue;
        }

        foreach (var (changedOptionKey, _) in changedOptions)
        {
            if (requiredOptionsCurrent.ContainsKey(changedOptionKey))
                requiredOptionsChanged[changedOptionKey] = changedOptions[changedOptionKey];
        }

        var selOpsContext = state.GetSelectedOptionsContextFor(product, requiredOptionsChanged.ToImmutableDictionary());
        var combos = product.GetCombos(new PossibleOptionsWithDetailsContext()
        {
            OutputProfileAvailability = selOpsContext.OutputProfileAvailability,
            ProductConfiguration = selOpsContext.ProductConfiguration,
            ProductOptions = selOpsContext.ProductOptions
        }, requiredOptionsChanged, requiredOptionsCurrent);

        var options = new Dictionary<string, string>();
        foreach (var combo in combos)
        {
            // Combo results take precedence over both input dictionaries; SelectedValue is
            // asserted non-null here.
            options[combo.OptionKey] = combo.SelectedValue!;
        }

        // Changed pairs come first in the union, so for a key missing from the combos the changed
        // value is stored, and the current value for that key is then skipped by the ContainsKey
        // check.
        foreach (var currentOption in changedOptions.Union(currentOptions))
        {
            if (!options.ContainsKey(currentOption.Key))
            {
                options[currentOption.Key] = currentOption.Value;
            }
        }

        return options;
    }

    async Task LoadMediaDirectory(MediaDirectoryLoader mediaDirectoryLoader, bool enqueueFiles)
    {
        // Serializes loads of the same directory, so its children are listed and registered only
        // once.
        using (await mediaDirectoryLoader.Locker.LockAsync())
        {
            if (!pState.LoadedDirectories[mediaDirectoryLoader.Id].Task.IsCompleted)
            {
                // Skips names starting with a dot and accepts an extension only if it matches a
                // configured imaging extension after lower-casing, so "IMG.JPG" matches a
                // configured "jpg".
                var children = mediaDirectoryLoader.GetChildren(new()
                {
                    AcceptFileName = fileName => !fileName.StartsWith(".") && appFacade.Configuration.Imaging.Extensions.Select(x => $".{x}").Contains(Path.GetExtension(fileName).ToLower()),
                    OrderDirectory = appFileSystem.OrderSessionDirectory
                });
                var sortedChildren = children.OrderBy(x => x.Name).ToList();
                foreach (var loader in sortedChildren.OfType<MediaFileLoader>())
                {
                    EnsureFile(loader);
                }

                foreach (var loader in sortedChildren.OfType<MediaDirectoryLoader>())
                {
                    EnsureDirectory(loader);
                }

                pState.LoadedDirectories[mediaDirectoryLoader.Id].SetResult();
            }

            var loadingSteps = new List<Func<Task>>();
            // Reads children from the shared loader registry by ParentId, so entries registered
            // earlier are included, not only those just listed.
            var mediaEntryLoaders = pState.Loaders.Values.Where(x => x.ParentId == mediaDirectoryLoader.Id).OrderBy(x => x.Name).ToList();

            if (enqueueFiles)
            {
                var mediaFileLoaders = mediaEntryLoaders.OfType<MediaFileLoader>();

                if (mediaFileLoaders.Any())
                {
                    // Steps are queued step-major: files a (two steps) and b (one step) give a0,
                    // b0, a1, b1, because every file loader is queued for every step number up to
                    // the largest count.
                    var maxLoadingStepNumber = mediaFileLoaders.Max(x => x.CountLoadingSteps());

                    for (var stepNumber = 0; stepNumber < maxLoadingStepNumber; stepNumber++)
                    {
                        foreach (var mediaFileLoader in mediaFileLoaders)
                        {
                            // Copies the loop counter; the lambda would otherwise capture the
                            // shared for-loop variable and see its final value.
                            var finalStepNumber = stepNumber;
                            loadingSteps.Add(() => ExecuteMediaFileLoadingStep(mediaFileLoader, finalStepNumber));
                        }
                    }
                }
            }

            var mediaDirectoryLoaders = mediaEntryLoaders.OfType<MediaDirectoryLoader>();

            if (mediaDirectoryLoaders.Any())
            {
                foreach (var loader in mediaDirectoryLoaders)
                {
                    // Child directories are loaded with enqueueFiles false, so their entries are
                    // registered but their files' loading steps are not queued.
                    loadingSteps.Add(() => LoadMediaDirectory(loader, false));
                }
            }

            pState.Processor.Enqueue(false, loadingSteps);
        }
    }

    void OnChangingDirectory()
    {
    }

    void OnFileUpdated(MediaFile mediaFile)
    {
        // Passes the file to Batch with a 300 ms interval; the callback receives a collection of
        // files and forwards them to UpdateFiles in a single call.
        Batch("FileUpdated", TimeSpan.FromMilliseconds(300), mediaFile, async mediaFiles =>
        {
            await appFacade.OrderCreator.UpdateFiles(mediaFiles);
        });
    }
}
