/*
 * Checks the file selection before leaving it and renumbers the chosen images afterwards. Going
 * forward, unless files are only being added, the count of selected photos is checked against the
 * product's allowed range and its set of valid values, and an error is shown when the count does
 * not fit; the selected pages are then confirmed. Going back withdraws that confirmation. Closing
 * gives the order images consecutive sorting positions and then preloads and promotes the selected
 * media files.
 */
using Fit.Base.Comparers;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class SelectFilesStep : Step
    {
        private bool fIsAddingFiles;

        public SelectFilesStep(bool isAddingFiles)
        {
            fIsAddingFiles = isAddingFiles;
        }

        public override async Task<bool> OnActivatingNextStep(AppFacade facade)
        {
            var T = facade.TranslationService;
            OrderCreator.State state = await facade.GetState<OrderCreator.State>();
            // When files are only being added, the count check is skipped and the pages are
            // confirmed directly.
            if (!fIsAddingFiles)
            {
                var numberOfFiles = state.GetCurrentProductController().CountSelectedPhotos(state);
                (int min, int max, HashSet<int> validValues) = state.CurrentProduct.GetNumberOfSelectableFiles(state.GetSelectedOptionsContextFor(state.CurrentProduct, state.CurrentProductOptions[state.CurrentProduct]));
                string message = string.Empty;
                // Range messages come first; the valid values are checked only when the count lies
                // within min and max.
                if (numberOfFiles < min || numberOfFiles > max)
                {
                    if (min == 1 && max == 1)
                    {
                        message = T["Msg.SelectPhotos.Exact.One"];
                    }
                    else if (min == max)
                    {
                        message = T.Get(new TranslationRequest("Msg.SelectPhotos.Exact.MoreThanOne", new { min }));
                    }
                    else if (max == int.MaxValue)
                    {
                        if (min == 1)
                        {
                            message = T["Msg.SelectPhotos.Min.One"];
                        }
                        else
                        {
                            message = T["Msg.SelectPhotos.Min.MoreThanOne"];
                        }
                    }
                    else
                    {
                        message = T.Get(new TranslationRequest("Msg.SelectPhotos.MinMax", new { min, max }));
                    }
                }
                else if (validValues.Count > 0 && !validValues.Contains(numberOfFiles))
                {
                    // Example: with valid values {2, 4, 8} and 5 selected, previous is 4 and next
                    // is 8; when no value is smaller or larger, the default 0 is reported.
                    var previous = validValues.Where(x => x < numberOfFiles).OrderBy(x => x).LastOrDefault();
                    var next = validValues.Where(x => x > numberOfFiles).OrderBy(x => x).FirstOrDefault();
                    message = T.Get(new TranslationRequest("Msg.SelectPhotos.NotSpecific", new { count = numberOfFiles, previous, next }));
                }
                if (message.HasContent())
                {
                    // A null answer counts as false and keeps the user here; a true answer
                    // advances without confirming the pages.
                    return (await facade.UserInterface.ShowMessageBox(new MessageBox() { Title = T["Error"], Message = message, CancelText = T["Ok"] })).GetValueOrDefault();
                }
            }
            await facade.OrderCreator.ConfirmSelectedOrderPages(true);
            return true;
        }

        public override async Task<bool> OnActivatingPreviousStep(AppFacade facade)
        {
            await facade.OrderCreator.ConfirmSelectedOrderPages(false);
            return true;
        }

        public override async Task OnClosing(AppFacade facade)
        {
            await base.OnClosing(facade);
            OrderCreator.State state = await facade.GetState<OrderCreator.State>();
            // counter is captured by the lambda and increases with each image, giving positions 0,
            // 1, 2 and so on.
            int counter = 0;
            await facade.ChangeState<OrderCreator.State>(fState =>
            {
                // Iterates the snapshot read above, ordered by old position and then by name in
                // natural order, so on equal positions "2" comes before "10"; each item is written
                // back into the state being built.
                foreach (var orderImageItem in state.OrderImages.OrderBy(x => x.Value.SortingPosition).ThenBy(x => x.Value.MediaFile?.SortableName, new NaturalOrderComparer()).ToList())
                {
                    fState = fState with { OrderImages = fState.OrderImages.SetItem(orderImageItem.Key, orderImageItem.Value with { SortingPosition = counter++ }) };
                }
                return fState;
            });
            await facade.OrderCreator.PreloadSelectedMediaFiles();
            await facade.OrderCreator.PromoteSelectedFiles();
        }
    }
}
