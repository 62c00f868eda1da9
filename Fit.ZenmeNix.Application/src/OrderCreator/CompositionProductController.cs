/*
 * Presents one order composition's photos, pages and spreads to the user interface and supplies a
 * select-files controller for it. Page and spread queries filter state.OrderPages by the
 * composition id given at construction, sort by Position, and let the current product group the
 * page ids into spreads. Image lists come from state.GetOrderImages for the state's current
 * composition id. Selecting, unselecting and applying a photo are callbacks that go through the
 * AppFacade's OrderCreator, so the changes happen there rather than in this class.
 */
using Fit.Base;
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public class CompositionProductController : ProductController
    {
        /// <summary>
        /// Fixed at construction; every page and spread query filters on it.
        /// </summary>
        private string _orderCompositionId;

        public CompositionProductController(string orderCompositionId)
        {
            _orderCompositionId = orderCompositionId;
        }

        public override int CountSelectedPhotos(State state)
        {
            return GetOrderImages(state).Count();
        }

        /// <summary>
        /// Yields the pages of the first spread that contains CurrentOrderPageId, in spread order,
        /// and yields nothing when no spread contains it.
        /// </summary>
        public IEnumerable<OrderPage> GetCurrentSpreadPages(State state)
        {
            var pages = GetOrderPages(state);
            var spreads = GetSpreads(state);

            foreach (var spread in spreads)
            {
                if (spread.Pages.Select(x => x.Id).Contains(state.CurrentOrderPageId))
                {
                    foreach (var page in spread.Pages)
                    {
                        yield return pages.First(x => x.Id == page.Id);
                    }

                    // Stops after the first matching spread, so a page listed in two spreads only
                    // returns the first.
                    break;
                }
            }
        }

        public IEnumerable<ApplicableObject> GetOrderImages(State state)
        {
            var applicableObjects = new List<ApplicableObject>();
            var orderedImages = state.GetOrderImages(state.CurrentOrderCompositionId);

            foreach (var orderImage in orderedImages)
            {
                // Counts every flexy image on this composition's pages whose SourceId equals the
                // photo's media file id, ignoring case, so a photo placed on three pages gets a
                // count of 3.
                var flexyImagesUsageCount = state.OrderPages.Values
                    .Where(x => x.OrderCompositionId == _orderCompositionId)
                    .Where(x => x.FlexyPage != null)
                    .SelectMany(x => x.FlexyPage.GetAllFlexyImages())
                    .Where(x => x != null && StringUtils.SafeEquals(x.SourceId, orderImage.MediaFile?.Id, StringComparison.OrdinalIgnoreCase))
                    .Count();

                // The badge shows that count, coloured "Warning" once the photo is placed at least
                // once and "Success" while unused.
                applicableObjects.Add(new ApplicableObject()
                {
                    UniqueId = orderImage.Id.ToString(),
                    GetAsync = true,
                    BadgeContent = flexyImagesUsageCount.ToString(),
                    BadgeColor = flexyImagesUsageCount > 0 ? "Warning" : "Success",
                    SvgProvider = new FileInfoSvgProvider(orderImage.MediaFile?.Files),
                    DragBehavior = new MediaFileDragBehavior(orderImage.MediaFile, state),
                    OnApply = async (facade) => await facade.OrderCreator.ModifyFlexyImage(
                        new List<string>(1) { state.SelectedFlexyPageItemId },
                        (FlexyImage img) =>
                        {
                            // Runs only when the apply callback fires, copying the media file's
                            // id, width and height into the flexy item whose id is
                            // state.SelectedFlexyPageItemId at that moment.
                            img.SourceId = orderImage.MediaFile.Id;
                            img.SourceWidth = orderImage.MediaFile.Width;
                            img.SourceHeight = orderImage.MediaFile.Height;
                        })
                });
            }
            return applicableObjects;
        }

        public override IEnumerable<OrderPage> GetOrderPages(State state)
        {
            // Deferred query, so each enumeration re-reads state.OrderPages and reflects pages
            // added or removed since.
            return state.OrderPages.Values
                .Where(x => x.OrderCompositionId == _orderCompositionId)
                .OrderBy(x => x.Position);
        }

        public SelectedOptionsContext GetSelectedOptionsContext(State state)
        {
            return state.GetSelectedOptionsContextFor(state.CurrentProduct, state.GetCurrentOrderComposition().ProductOptions);
        }

        public override SelectFilesController GetSelectFilesController(State state)
        {
            return new CompositionProductSelectFilesController(_orderCompositionId);
        }

        /// <summary>
        /// Lazily yields the composition's photos ordered by SortingPosition, with loading status
        /// taken from each media file.
        /// </summary>
        public IEnumerable<Photo> GetSortableOrderImages(State state)
        {
            var mediaFiles = state.GetOrderImages(state.CurrentOrderCompositionId)
                    .OrderBy(x => x.SortingPosition)
                    .ToList();

            foreach (var orderedImage in mediaFiles)
            {
                MediaFile mediaFile = orderedImage.MediaFile;

                var item = new Photo()
                {
                    Id = orderedImage.Id,
                    Name = mediaFile.DisplayName,
                    MediaFile = mediaFile,
                    SvgProvider = new FileInfoSvgProvider(mediaFile.Files),
                    LoadingException = mediaFile.LoadingException,
                    IsLoading = mediaFile.IsLoading,
                };

                yield return item;
            }
        }

        /// <summary>
        /// Each spread has the product's title, its OrderPage objects and a flag that is true when
        /// it contains the current page.
        /// </summary>
        public IEnumerable<(string Title, List<OrderPage> Pages, bool Highlighted)> GetSpreads(State state)
        {
            var selectedOptionsContext = GetSelectedOptionsContext(state);

            var pageIds = new List<string>();
            var orderPages = GetOrderPages(state);

            foreach (var orderPage in orderPages)
            {
                pageIds.Add(orderPage.Id);
            }

            // The product decides the grouping from the selected options and the ids ordered by
            // Position.
            var productSpreads = state.CurrentProduct.GetSpreads(selectedOptionsContext, pageIds);
            foreach (var spreadData in productSpreads)
            {
                // Ids are mapped back to OrderPage objects; each id the product returns must
                // belong to this composition's pages or First throws.
                var pages = spreadData.Pages.Select(x => orderPages.First(y => y.Id == x)).ToList();
                yield return (spreadData.Title, pages, pages.Any(x => x.Id == state.CurrentOrderPageId));
            }
        }

        /// <summary>
        /// Lists the media browser's entries for one composition and turns selecting a file into
        /// adding or removing its order image.
        /// </summary>
        public class CompositionProductSelectFilesController : SelectFilesController
        {
            private string _orderCompositionId;

            public CompositionProductSelectFilesController(string orderCompositionId)
            {
                _orderCompositionId = orderCompositionId;
            }

            public override bool CanSelectAll()
            {
                return true;
            }

            /// <summary>
            /// Walks CurrentMediaEntries by Position; files become selectable Photos, directories
            /// go through GetMediaDirectoryPhoto, and any other entry kind is skipped.
            /// </summary>
            public override IEnumerable<Photo> GetSelectableFiles(State state)
            {
                var actualOrderImages = state.GetOrderImages(_orderCompositionId);

                foreach (var mediaEntry in state.CurrentMediaEntries.OrderBy(x => x.Position))
                {
                    if (mediaEntry is MediaFile mediaFile)
                    {
                        // A file counts as selected when an order image of this composition refers
                        // to the same media file id.
                        var orderImage = actualOrderImages.FirstOrDefault(x => x.MediaFile.Id == mediaFile.Id);

                        var item = new Photo()
                        {
                            Id = mediaEntry.Id,
                            Name = mediaFile.DisplayName,
                            MediaFile = mediaFile,
                            SvgProvider = new FileInfoSvgProvider(mediaFile.Files),
                            IsUsed = false,
                            LoadingException = mediaFile.LoadingException,
                            IsLoading = mediaFile.IsLoading,
                            CanSelect = true,
                            OnSlideshow = (facade) => facade.UserInterface.OpenFlow(new UserInterface.Flows.SlideshowFlow(new Func<State, IReadOnlyList<Photo>>((State b) => GetSlideshowFiles(b).ToList().AsReadOnly()), mediaEntry.Id), null, null),
                        };
                        
                        // OnToggle reuses whichever action applies: adding for an unselected file,
                        // removing its order image for a selected one.
                        if (orderImage == null)
                        {
                            item.IsSelected = false;
                            item.OnSelect = (facade) => facade.OrderCreator.AddOrderImage(mediaFile, _orderCompositionId);
                            item.OnToggle = item.OnSelect;
                        }
                        else
                        {
                            item.IsSelected = true;
                            item.OnUnselect = (facade) => facade.OrderCreator.RemoveOrderImage(orderImage.Id);
                            item.OnToggle = item.OnUnselect;
                        }

                        yield return item;
                    }
                    else if (mediaEntry is MediaDirectory mediaDirectory)
                    {
                        yield return GetMediaDirectoryPhoto(mediaDirectory);
                    }
                }
            }

            /// <summary>
            /// Select and unselect all act on the whole composition through OrderCreator instead of
            /// per photo.
            /// </summary>
            public override Task OnSelectAll(AppFacade facade)
            {
                return facade.OrderCreator.AddAllPhotosToOrderComposition(_orderCompositionId);
            }

            public override Task OnUnselectAll(AppFacade facade)
            {
                return facade.OrderCreator.RemoveAllPhotosFromOrderComposition(_orderCompositionId);
            }
        }
    }
}
