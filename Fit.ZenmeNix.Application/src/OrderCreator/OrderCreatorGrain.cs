/*
 * Builds a photo order from browsed media: it registers media directories and loads them on a
 * background processor, lists and sorts the current directory, and turns photos into order images,
 * prints and composition pages. Changes to the shared State record are appended to stateChanges as
 * functions that build a new State with with-expressions. Order pages live in the mutable
 * pOrderState, are edited in place and are then published through DoUpdateOrderPages. Most editing
 * operations call DoRegisterUndoableState before changing anything, so the undo snapshot holds the
 * state from before the edit.
 */
using Fit.Base;
using Fit.Base.Comparers;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Fit.Flazor;
using Force.DeepCloner;
using Microsoft.JSInterop;
using System.Collections.Immutable;

namespace Fit.ZenmeNix.Application.OrderCreator;

public partial class OrderCreatorGrain : FlazorGrain, IOrderCreatorGrain
{

	#region private

	private AppFacade appFacade;
	private AppFileSystem appFileSystem;
	private IDatabaseContext dbContext;
	private TranslationService translator;
	private IServiceProvider serviceProvider;
	/// <summary>
	/// Mutable order pages keyed by page id; methods here add, remove or edit them directly.
	/// </summary>
	private readonly OrderPrivateState pOrderState;
	/// <summary>
	/// Media browsing state: known directories, files and loaders, the background processor with
	/// its Started flag, per-directory load completions and the sort settings.
	/// </summary>
	private readonly PrivateState pState;
	/// <summary>
	/// Pending State transformations appended by the methods; each lambda builds a replacement with
	/// a with-expression instead of mutating the State it receives.
	/// </summary>
	private readonly List<Func<State, State>> stateChanges;
	private CatalogPrivateState pCatalogState;

	/// <summary>
	/// Creates new grain.
	/// </summary>
	public OrderCreatorGrain(AppFacade facade, AppFileSystem fileSystem, IDatabaseContext databaseContext, TranslationService translationService, IServiceProvider sp)
	{
		appFacade = facade;
		appFileSystem = fileSystem;
		dbContext = databaseContext;
		translator = translationService;
		serviceProvider = sp;
		pOrderState = new OrderPrivateState();
		pState = new PrivateState();
		stateChanges = new List<Func<State, State>>();
		pCatalogState = new CatalogPrivateState();
	}

	#endregion


	async Task IOrderCreatorGrain.AddAllPhotosAsPrints(ProductIdentification productIdentification)
	{
		await DoRegisterUndoableState();
		var state = await GetState();
		// OfType keeps only files, so directories and the ".." entry in the current listing are
		// left out.
		var mediaFiles = state.CurrentMediaEntries.OfType<MediaFile>().ToList();
		await DoAddPrints(mediaFiles, productIdentification);
	}



	async Task IOrderCreatorGrain.AddAllPhotosToOrderComposition(string orderCompositionId)
	{
		await DoRegisterUndoableState();
		var state = await GetState();
		var mediaFiles = state.CurrentMediaEntries.OfType<MediaFile>().ToList();
		stateChanges.Add(fState =>
		{
			// The set is built from the State the change receives, not from the earlier snapshot,
			// so photos already in the composition are skipped: with A and B present and A, B, C
			// in the folder, only C gets a new order image.
			var addedPhotos = fState
				.OrderImages
				.Where(x => x.Value.OrderCompositionId == orderCompositionId)
				.Select(x => x.Value.MediaFile.Id)
				.ToHashSet();
			foreach (var mediaFile in mediaFiles)
			{
				if (!addedPhotos.Contains(mediaFile.Id))
				{
					var orderImageId = IdGenerator.GenerateId();
					fState = fState with { OrderImages = fState.OrderImages.SetItem(orderImageId, new OrderImage { Id = orderImageId, MediaFile = mediaFile, OrderCompositionId = orderCompositionId }) };
				}
			}
			return fState;
		});
	}

	Task IOrderCreatorGrain.AddDirectory(MediaDirectoryLoader directory)
	{
		EnsureDirectory(directory);
		if (!pState.Started)
		{
			// The processor starts only once; 8 cores give 4 workers, and on 1 core the integer
			// division yields 0, which Math.Max raises to 1.
			pState.Processor.Start(Math.Max(1, Environment.ProcessorCount / 2));
			pState.Started = true;
		}
		return Task.CompletedTask;
	}

	async Task IOrderCreatorGrain.AddOrderImage(MediaFile mediaFile, string orderCompositionId)
	{
		var state = await GetState();
		var state2 = state;
		// The id is generated before the lambda is queued, so the same id is used whenever the
		// change runs.
		var orderImageId = IdGenerator.GenerateId();
		// A missing composition id falls back through StringUtils.OrDefault to
		// CurrentOrderCompositionId from the snapshot read at call time, not from the State the
		// change later receives.
		stateChanges.Add(fState => fState with { OrderImages = fState.OrderImages.SetItem(orderImageId, new OrderImage { Id = orderImageId, MediaFile = mediaFile, OrderCompositionId = StringUtils.OrDefault(orderCompositionId, state2.CurrentOrderCompositionId) }) });
	}

	async Task IOrderCreatorGrain.AddPrint(MediaFile mediaFile, ProductIdentification productIdentification)
	{
		await DoRegisterUndoableState();
		await DoAddPrints(new List<MediaFile>(1) { mediaFile }, productIdentification);
	}

	Task IOrderCreatorGrain.AdjustOrderCompositionQuantity(string orderCompositionId, int quantityChange)
	{
		// Quantity is clamped at zero: a quantity of 2 with a change of -5 gives 0.
		DoUpdateOrderComposition(orderCompositionId, c => c with { Quantity = Math.Max(0, c.Quantity + quantityChange) });
		return Task.CompletedTask;
	}

	async Task IOrderCreatorGrain.AdjustPrintQuantity(ICollection<string> orderPageIds, int quantityChange)
	{
		await DoRegisterUndoableState();
		foreach (var orderPageId in orderPageIds)
		{
			// The indexer throws for an unknown page id; pages are changed in place and published
			// together afterwards.
			var orderPage = pOrderState.OrderPages[orderPageId];
			orderPage.Quantity = Math.Max(0, orderPage.Quantity + quantityChange);
		}
		DoUpdateOrderPages();
	}

	async Task IOrderCreatorGrain.ApplyCompositionTemplate(string orderCompositionId, string templateId)
	{
		await DoRegisterUndoableState();
		var state = await GetState();
		var tmpl = dbContext.Database.GetCollection<OrderCompositionTemplate>().FindById(templateId);
		var productOptions = tmpl.ProductOptions.ToDictionary(x => x.Key, x => x.Value);

		var orderComposition = state.GetOrderCompositionById(orderCompositionId);
		// prepare media files
		var mediaFiles = state
			.OrderImages
			.Where(x => x.Value.OrderCompositionId == orderComposition.Id)
			.Select(x => x.Value.MediaFile)
			.ToList();
		// Sorting by Id makes the photo-to-slot assignment below repeatable for the same set of
		// photos.
		mediaFiles = mediaFiles.OrderBy(x => x.Id).ToList();

		var newFlexyPages = tmpl.FlexyPages.Select(x => FlexyPage.Deserialize(x)).ToList();

		// Only User-source slots are filled, in template page order, each taking the next photo;
		// with 3 slots and 2 photos the third slot stays cleared, and surplus photos are not
		// placed.
		foreach (var item in newFlexyPages)
		{
			foreach (var flexyImage in item.GetAllFlexyImages())
			{
				if (flexyImage.Source != FlexyImageSource.User)
				{
					continue;
				}

				flexyImage.ClearContent();

				if (mediaFiles.Count > 0)
				{
					var mediaFile = mediaFiles.First();
					flexyImage.SourceId = mediaFile.Id;
					flexyImage.SourceWidth = mediaFile.Width;
					flexyImage.SourceHeight = mediaFile.Height;
					flexyImage.Fill();
					mediaFiles.Remove(mediaFile);
				}
			}
		}

		// destroy order pages
		foreach (var kvp in pOrderState.OrderPages.ToList())
		{
			if (kvp.Value.OrderCompositionId == orderComposition.Id)
			{
				pOrderState.OrderPages.Remove(kvp.Key);
			}
		}

		// create new order pages
		var ord = 0;
		string firstOrderPageId = null;
		foreach (var flexyPage in newFlexyPages)
		{
			var orderPageId = IdGenerator.GenerateId();
			firstOrderPageId = firstOrderPageId ?? orderPageId;
			// Positions run 0..n-1 in template order, and the first new page becomes the current
			// page.
			pOrderState.OrderPages[orderPageId] = new OrderPageInfo { Id = orderPageId, FlexyPage = flexyPage, Position = ord++, OrderCompositionId = orderComposition.Id };
		}

		stateChanges.Add(fState =>
		{
			fState = fState with
			{
				CurrentOrderPageId = firstOrderPageId,
				OrderCompositions = fState.OrderCompositions.SetItem(orderComposition.Id, orderComposition with
				{
					ProductOptions = productOptions.ToImmutableDictionary()
				})
			};
			return fState;
		});
		// Images are applied only after the old pages are removed and the new ones registered, and
		// the pages are published last.
		await DoApplyImages(true);
		DoUpdateOrderPages();
	}

	async Task<bool> IOrderCreatorGrain.CanExportAsPdf(string orderCompositionId)
	{
		// Pages are checked in position order, and the first user image whose file cannot be found
		// makes the result false.
		var orderPages = pOrderState.OrderPages.Values.Where(x => x.OrderCompositionId == orderCompositionId).OrderBy(x => x.Position).ToList();
		foreach (var orderPage in orderPages)
		{
			var clonedFlexyPage = orderPage.FlexyPage.DeepClone(); // localize flexy images operations in this scope
			var flexyImages = clonedFlexyPage.GetAllFlexyImages(); // get detached copy of flexy images
			foreach (var flexyImage in flexyImages)
			{
				if (flexyImage.Source != FlexyImageSource.User || !StringUtils.HasContent(flexyImage.SourceId))
				{
					continue;
				}
				var originalFile = flexyImage.OriginalFile;
				if (originalFile == null && flexyImage.Files.Count > 0)
				{
					// Without an original file, the entry with the greatest key in Files is used
					// instead.
					originalFile = flexyImage.Files.OrderByDescending(x => x.Key).FirstOrDefault().Value;
				}
				if (originalFile == null || !FileUtils.SafeExists(originalFile))
				{
					return false;
				}
			}
		}
		return true;
	}

	async Task IOrderCreatorGrain.ChangeCompositionProductOptions(string orderCompositionId, IDictionary<string, string> changedOptions)
	{
		await DoRegisterUndoableState();

		var state = await GetState();
		var orderComposition = state.GetOrderCompositionById(orderCompositionId);
		var product = orderComposition.Product;
        var productWithOptions = product as CompositionProduct;
		var currProductOptions = orderComposition.ProductOptions;
		var newOptions = GetUpdatedOptions(state, product, currProductOptions, changedOptions);
		// prepare flexy pages for recreation (reuse flexy images)
		var flexyPages = state.OrderPages
			.Where(x => x.Value.OrderCompositionId == orderComposition.Id)
			.OrderBy(x => x.Value.Position)
			.Select(x => x.Value.FlexyPage).ToList();
		var newFlexyPages = productWithOptions.RecreateFlexyPagesByOptions(state.GetSelectedOptionsContextFor(product, newOptions.ToImmutableDictionary()), flexyPages).ToList();
		// With an equal page count, the existing page records keep their ids, positions and
		// quantities and only get the new flexy pages; otherwise all pages of the composition are
		// rebuilt with new ids.
		if (newFlexyPages.Count == flexyPages.Count)
		{
			// Both sides are ordered by Position, so the n-th new flexy page goes to the n-th
			// existing page.
			foreach (var (flexyPage, orderPage) in newFlexyPages.Zip(pOrderState.OrderPages.Values.Where(x => x.OrderCompositionId == orderComposition.Id).OrderBy(x => x.Position)))
			{
				orderPage.FlexyPage = flexyPage;
			}
		}
		else
		{
			// destroy order pages
			foreach (var kvp in pOrderState.OrderPages.ToList())
			{
				if (kvp.Value.OrderCompositionId == orderComposition.Id)
				{
					pOrderState.OrderPages.Remove(kvp.Key);
				}
			}

			// create new order pages
			var ord = 0;
			foreach (var flexyPage in newFlexyPages)
			{
				var orderPageId = IdGenerator.GenerateId();
				pOrderState.OrderPages[orderPageId] = new OrderPageInfo { Id = orderPageId, FlexyPage = flexyPage, Position = ord++, OrderCompositionId = orderComposition.Id };
			}
		}

		stateChanges.Add(fState =>
		{
			fState = fState with
			{
				OrderCompositions = fState.OrderCompositions.SetItem(orderComposition.Id, orderComposition with
				{
					ProductOptions = newOptions.ToImmutableDictionary(),
					SuggestedQuantityMultiply = product.GetSuggestedQuantityMultiply(state.GetSelectedOptionsContextFor(product, newOptions.ToImmutableDictionary()))
				})
			};
			return fState;
		});
		await DoApplyImages(true);
		DoUpdateOrderPages();

	}

	async Task IOrderCreatorGrain.ChangeCurrentProductOptions(IDictionary<string, string> changedOptions)
	{
		var state = await GetState();
		var product = state.CurrentProduct;
		// The indexer throws if the current product has no entry in CurrentProductOptions.
		var currProductOptions = state.CurrentProductOptions[state.CurrentProduct];
		var newOptions = GetUpdatedOptions(state, product, currProductOptions, changedOptions);
		// The options are computed from the snapshot's product but stored under the State's
		// CurrentProduct when the change runs.
		stateChanges.Add(fState => fState with { CurrentProductOptions = fState.CurrentProductOptions.SetItem(fState.CurrentProduct, newOptions.ToImmutableDictionary()) });
	}

	async Task IOrderCreatorGrain.ChangeDirectory(string mediaDirectoryId)
	{
		if (StringUtils.IsNullOrEmpty(mediaDirectoryId))
		{
			// root
			pState.Processor.Clear();

			var entries = new List<MediaEntry>();
			var natural = new NaturalOrderComparer();
			// Directories come first and then files, each sorted by name with the natural
			// comparer, so "img2" precedes "img10".
			entries.AddRange(pState.Directories.Values.Where(x => x.ParentId == mediaDirectoryId).OfType<MediaEntry>().OrderBy(x => x.Name, natural));
			entries.AddRange(pState.Files.Values.Where(x => x.ParentId == mediaDirectoryId).OfType<MediaEntry>().OrderBy(x => x.Name, natural));

			await DoSortAndUpdateCurrentMediaEntries(entries);
		}
		else
		{

			// single dir
			var thisDirectory = pState.Directories[mediaDirectoryId];

			pState.Processor.Clear(); // stop prioritized directory
			// Clearing first drops queued work, so the requested directory's load is not stuck
			// behind other directories.
			pState.Processor.Enqueue(true, () => LoadMediaDirectory((MediaDirectoryLoader)pState.Loaders[mediaDirectoryId], true)); // order to high priority
			var tcs = pState.LoadedDirectories[mediaDirectoryId];
			// OnChangingDirectory is called and the method waits only when the directory has not
			// finished loading; an already loaded directory is listed at once.
			if (!tcs.Task.IsCompleted)
			{
				OnChangingDirectory();
				await tcs.Task; // and wait for complete
			}


			var entries = new List<MediaEntry>();
			if (thisDirectory.ParentId != null)
			{
				if (pState.Directories.TryGetValue(thisDirectory.ParentId, out var parentDirectory))
				{
					// The ".." entry points to the parent directory's id, and Position -1 marks it
					// as the up-link entry.
					entries.Add(new MediaDirectory(parentDirectory.ParentId, parentDirectory.Id, "..") { Position = -1 });
				}
			}
			else if (pState.Directories.Where(x => x.Value.ParentId == null).Count() > 1)
			{
				entries.Add(new MediaDirectory(null, null, "..") { Position = -1 });
			}
			var natural = new NaturalOrderComparer();
			entries.AddRange(pState.Directories.Values.Where(x => x.ParentId == mediaDirectoryId).OfType<MediaEntry>().OrderBy(x => x.Name, natural));
			entries.AddRange(pState.Files.Values.Where(x => x.ParentId == mediaDirectoryId).OfType<MediaEntry>().OrderBy(x => x.Name, natural));


			await DoSortAndUpdateCurrentMediaEntries(entries);
		}
	}


	async Task IOrderCreatorGrain.ChangeMediaEntriesSorting(MediaEntrySortPropertyValue property, bool byAscending)
	{
		// The sort settings are stored before the current entries are re-sorted.
		pState.MediaEntrySortProperty = property;
		pState.MediaEntrySortByAscending = byAscending;
		var state = await GetState();
		await DoSortAndUpdateCurrentMediaEntries(state.CurrentMediaEntries);
	}



	async Task IOrderCreatorGrain.ChangeSinglePhotoProductOptions(ICollection<string> orderPageIds, IDictionary<string, string> changedOptions)
	{
		await DoRegisterUndoableState();
		foreach (var orderPageId in orderPageIds)
		{
			await DoChangeSinglePhotoProductOptions(orderPageId, changedOptions);
		}
	}

	async Task IOrderCreatorGrain.ChangeSortingPosition(string sourceOrderImageId, string targetOrderImageId, bool before)
	{
		var state = await GetState();
		var sourceOrderImage = state.OrderImages[sourceOrderImageId];
		var targetOrderImage = state.OrderImages[targetOrderImageId];
		var orderCompositionId = sourceOrderImage.OrderCompositionId;
		// Only images of the source's composition take part, matched by a case-insensitive ordinal
		// comparison of the composition ids.
		var selectedOrderImages = state.OrderImages
			.Where(x => StringUtils.SafeEquals(x.Value.OrderCompositionId, orderCompositionId, StringComparison.OrdinalIgnoreCase))
			.OrderBy(x => x.Value.SortingPosition)
			.Select(x => x.Key)
			.ToList();
		selectedOrderImages.Remove(sourceOrderImage.Id);
		// Moving D before B in [A,B,C,D] removes D to get [A,B,C], finds B at index 1 and inserts
		// D there, giving [A,D,B,C].
		selectedOrderImages.Insert(selectedOrderImages.IndexOf(targetOrderImage.Id) + (before ? 0 : 1), sourceOrderImage.Id);
		foreach (var orderImageId in selectedOrderImages)
		{
			var pos = selectedOrderImages.IndexOf(orderImageId);
			var orderImage = state.OrderImages[orderImageId];
			// Every image in the composition gets its list index as its new SortingPosition; each
			// is queued as a separate change built from the snapshot's image record.
			stateChanges.Add(fState => fState with { OrderImages = fState.OrderImages.SetItem(orderImageId, orderImage with { SortingPosition = pos }) });
		}
	}

	async Task IOrderCreatorGrain.ChangeState(Func<State, State> function)
	{
		// This goes straight to appFacade rather than through the stateChanges queue.
		await appFacade.ChangeState(function);
	}
}
