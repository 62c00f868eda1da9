/*
 * Provides the user actions behind the order creator views. Each action reads the current
 * selection from State, then sends a change to Facade.OrderCreator or opens a flow through
 * Facade.UserInterface, usually inside Op so the call is dispatched and a wait dialog appears if
 * it is slow. Actions that need input, such as adding or editing text, saving a template or
 * previewing, first open a MudBlazor dialog and act only when it is not canceled. Inserting or
 * removing a page goes through CanAndExecute, which lets State block the action or ask for
 * confirmation first. State must be assigned before any action runs.
 */
using Fit.Base.Services;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using static Fit.ZenmeNix.Shared.HostMessages;
using Fit.Flazor;
using MudBlazor;
using Fit.Base.Utils;
using CanResult = Fit.ZenmeNix.Application.OrderCreator.CanExecuteStateExtensions.Result;

namespace Fit.ZenmeNix.BlazorApp.Components;

public class OrderCreatorViewBase : ViewBase
{
    /// <summary>
    /// Zero selects the first tab panel.
    /// </summary>
    protected int mudTabsActivePanelIndex = 0;

    /// <summary>
    /// Initialized with null!, so any action method called before State is assigned throws a
    /// NullReferenceException.
    /// </summary>
    public State State { get; set; } = null!;

    /// <summary>
    /// With add true, an empty dialog titled with the localized "AddText" opens and the entered
    /// text is added to the current flexy page. With add false, the dialog is filled with the
    /// selected flexy text and replaces it. In either mode, input that fails HasContent changes
    /// nothing.
    /// </summary>
    protected async Task AddOrEditText(bool add)
    {
        string text;
        var action = "AddText";
        var value = string.Empty;
        // Edit mode reads the current flexy text, so a flexy text must be selected when add is
        // false.
        if(!add)
        {
            action = "EditText";
            value = State.GetCurrentFlexyText().Text;
        }
        // Asks the dialog for a ten-line text field, prefilled with value.
        var parameters = new DialogParameters<TextFieldDialog>
        {
            { x=>x.Lines, 10 },
            { x=>x.TextValue, value},
        };
        var dialog = await DialogService.ShowAsync<TextFieldDialog>(T[action], parameters, new DialogOptions { FullWidth = true, MaxWidth = MaxWidth.Small, CloseButton = true, BackdropClick = true, CloseOnEscapeKey = true });
        var result = await dialog.Result;
        if(!result.Canceled)
        {
            // A null dialog result becomes an empty string, which the HasContent checks below then
            // discard.
            text = result.Data?.ToString() ?? String.Empty;
            if(add)
            {
                if(text.HasContent())
                    await Op(() => Facade.OrderCreator.ModifyFlexyPage(State.GetCurrentFlexyPageId(), fp => fp.AddText(text)));
            }
            else
            {
                if(text.HasContent())
                    await Op(() => Facade.OrderCreator.ModifyFlexyText(State.SelectedFlexyPageItemId, fText => fText.Text = text));
            }
        }
    }

    /// <summary>
    /// Only the first target page supplies the product and options the flow starts from, but the
    /// flow receives all target ids. First() throws if State returns no target ids.
    /// </summary>
    protected Task AddVariant()
    {
        var orderPageIds = State.GetTargetOrderPageIds();
        var orderPage = State.OrderPages[orderPageIds.First()];
        return Op(()=>Facade.UserInterface.OpenFlow(new AddSinglePhotoProductVariantFlow(orderPage.Product, orderPage.ProductOptions, orderPageIds)));
    }

    /// <summary>
    /// Runs the check first. Error shows the localized message and never runs the action. Confirm
    /// runs the action only after Ok. Any other result type runs it at once. The action always runs
    /// through Op.
    /// </summary>
    protected async Task CanAndExecute(Func<CanResult> canExecute, Func<Task> action)
    {
        var r = canExecute();
        switch(r.Type)
        {
            case CanResult.ResultType.Error:
                await DialogService.ShowMessageBox(T["Error"], T[r.Message], T["Ok"], cancelText: null, options: new() { CloseButton = true });
                break;
            case CanResult.ResultType.Confirm:
                // ShowMessageBox returns bool?, and null (for example, closing the box with its
                // close button) counts as cancel through ?? false.
                if(await DialogService.ShowMessageBox(T["Confirmation"], T[r.Message], T["Ok"], cancelText: T["Cancel"], options: new() { CloseButton = true }) ?? false)
                {
                    await Op(() => action());
                }
                break;
            default:
                await Op(() => action());
                break;
        }
    }

    /// <summary>
    /// Changes one option on the named composition. The next two methods do the same for the
    /// current product and for a list of single-photo pages; all three wrap the pair with
    /// SingleKey.
    /// </summary>
    protected Task ChangeCompositionProductOption(string orderCompositionId, string optionKey, string value)
    {
        return Op(()=>Facade.OrderCreator.ChangeCompositionProductOptions(orderCompositionId, SingleKey(optionKey, value)));
    }

    protected Task ChangeCurrentProductOption(string optionKey, string value)
    {
        return Op(() => Facade.OrderCreator.ChangeCurrentProductOptions(SingleKey(optionKey, value)));
    }

    protected Task ChangeSinglePhotoProductOption(List<string> orderPageIds, string optionKey, string value)
    {
        return Op(() => Facade.OrderCreator.ChangeSinglePhotoProductOptions(orderPageIds, SingleKey(optionKey, value)));
    }

    /// <summary>
    /// Works like AddVariant, taking the product and options from the first target page, but opens
    /// the change-variant flow.
    /// </summary>
    protected Task ChangeVariant()
    {
        var orderPageIds = State.GetTargetOrderPageIds();
        var orderPage = State.OrderPages[orderPageIds.First()];
        return Op(() => Facade.UserInterface.OpenFlow(new ChangeSinglePhotoProductVariantFlow(orderPage.Product, orderPage.ProductOptions, orderPageIds)));
    }

    /// <summary>
    /// Opens the edit flow for the item id passed in, not for State.SelectedFlexyPageItemId.
    /// </summary>
    protected async Task EditFlexyImage(string flexyPageItemId)
    {
        Op(() => Facade.UserInterface.OpenFlow(new EditCompositionFlexyImageFlow(flexyPageItemId)));
    }

    protected async Task ExecuteCommand(OrderCreatorCommandType command)
    {
        Op(() => Facade.OrderCreator.ExecuteCommand(command));
    }

    protected async Task ExecuteFlexyImageCommand(FlexyImageCommandType command)
    {
        Op(() => Facade.OrderCreator.ExecuteFlexyImageCommand(State.SelectedFlexyPageItemId, command));
    }

    protected async Task ExecuteFlexyPageItemCommand(FlexyPageItemCommandType command)
    {
        Op(() => Facade.OrderCreator.ExecuteFlexyPageItemCommand(State.SelectedFlexyPageItemId, command));
    }

    /// <summary>
    /// Starts with a temp-directory file named after the composition id. Because isWebAssembly is
    /// false, the host is asked for a save path, and an empty path ends the export. The export then
    /// waits until the facade allows it.
    /// </summary>
    protected async Task ExportOrderCompositionAsPdf()
    {
        var outputFile = Facade.FileSystem.TempDirectory.GetChildFile(State.GetCurrentOrderComposition().Id + ".pdf");
        var isWebAssembly = false;
        if(!isWebAssembly)
        {
            var request = new SelectFileToSave
            {
                Filter = "(*.pdf)|*.pdf",
                DefaultExt = ".pdf",
                FileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".pdf"
            };
            // Send yields a task whose result is awaited again, then cast to
            // SelectFileToSave.Response.
            var response = await (await Facade.HostMessageManager.Send(JSRuntime, request)) as SelectFileToSave.Response;
            if(response!.FilePath.HasContent())
            {
                outputFile = new FileInfo(response?.FilePath);
            }
            else
            {
                return;
            }
        }
        await Op(async () => {
            // Checks once per second and leaves the loop only when CanExportAsPdf returns true.
            // Because this runs inside Op, the wait dialog stays open during both the polling and
            // the export.
            while(true)
            {
                if(await Facade.OrderCreator.CanExportAsPdf(State.GetCurrentOrderComposition().Id)) break;
                await Task.Delay(1000);
            }
            await Facade.OrderCreator.ExportAsPdf(State.GetCurrentOrderComposition().Id, outputFile.FullName, 96d);
        });
    }

    protected Task InsertPage()
    {
        // Targets State.CurrentOrderPageId, and State.CanInsertPage decides whether an error or a
        // confirmation comes first.
        return CanAndExecute(() => State.CanInsertPage(), () => Facade.OrderCreator.ExecuteCompositionProductPageCommand(State.CurrentOrderPageId, CompositionProductPageCommandType.InsertPage));
    }

    /// <summary>
    /// Applies the action to every image id returned by GetCurrentFlexyImageIds, so one edit can
    /// change several images.
    /// </summary>
    protected Task ModifyFlexyImage(Action<Domain.Catalog.Entities.Flexy.FlexyImage> action)
    {
        return Op(() => Facade.OrderCreator.ModifyFlexyImage(State.GetCurrentFlexyImageIds(), action));
    }

    /// <summary>
    /// Same target set as ModifyFlexyImage, but the caller's action only sees each image's
    /// Correction object.
    /// </summary>
    protected Task ModifyFlexyImageCorrection(Action<FlexyImageCorrection> action)
    {
        return Op(() => Facade.OrderCreator.ModifyFlexyImage
        (
            State.GetCurrentFlexyImageIds(), x => action(x.Correction)
        ));
    }

    /// <summary>
    /// Targets State.SelectedFlexyPageItemId, as ModifyFlexyText below does.
    /// </summary>
    protected Task ModifyFlexyPageItem(Action<FlexyPageItem> action)
    {
        return Op(() => Facade.OrderCreator.ModifyFlexyPageItem(State.SelectedFlexyPageItemId, action));
    }

    protected Task ModifyFlexyText(Action<FlexyText> action)
    {
        return Op(() => Facade.OrderCreator.ModifyFlexyText(State.SelectedFlexyPageItemId, action));
    }

    protected Task RemovePage()
    {
        return CanAndExecute(() => State.CanRemovePage(), () => Facade.OrderCreator.ExecuteCompositionProductPageCommand(State.CurrentOrderPageId, CompositionProductPageCommandType.RemovePage));
    }

    /// <summary>
    /// Uses Dispatch directly instead of Op, so no wait dialog appears. The removal happens only
    /// after the warning is confirmed with Ok.
    /// </summary>
    protected async Task RemoveProduct(ProductIdentification pi)
    {
        if(await DialogService.ShowMessageBox(T["Warning"], T["Confirmation.RemoveProduct"], T["Ok"], cancelText: T["Cancel"], options: new() { CloseButton = true }) ?? false)
        {
            await Dispatch(() => Facade.OrderCreator.RemoveProduct(pi));
        }
    }

    /// <summary>
    /// Asks for a name prefilled with State.CurrentOrderName and, unless canceled, inserts a new
    /// template into the database collection with a generated id, the current local time, the
    /// composition's product and options, and its pages.
    /// </summary>
    protected async Task SaveOrderCompositionAsTemplate()
    {
        var composition = State.GetCurrentOrderComposition();
        var parameters = new DialogParameters<TextFieldDialog>
        {
            { x=>x.TextValue, State.CurrentOrderName },
        };
        var dialog = await DialogService.ShowAsync<TextFieldDialog>(T["Name"], parameters, new DialogOptions { FullWidth = false, MaxWidth = MaxWidth.Medium, CloseButton = true, BackdropClick = true, CloseOnEscapeKey = true });
        var result = await dialog.Result;
        if(!result.Canceled)
        {
            var name = result.Data?.ToString() ?? String.Empty;
            var collection = DatabaseContext.Database.GetCollection<OrderCompositionTemplate>();
            var templace = new OrderCompositionTemplate
            {
                Id = IdGenerator.GenerateId(),
                DateTime = DateTime.Now,
                Name = name,
                ProductId = composition.Product.Id,
                ProductOptions = composition.ProductOptions.ToDictionary(x => x.Key, x => x.Value),
                FlexyPages = State.OrderPages.Values
                    .Where(x => x.OrderCompositionId == composition.Id)
                    .OrderBy(x => x.Position)
                    .Select(x => x.FlexyPage)
                    .Select(x => x.Serialize())
                    .ToList()
            };
            collection.Insert(templace);
        }
    }

    protected async Task ShowCompositionPreview()
    {
        // Passes a function instead of a page list, so the dialog builds the pages from whatever
        // state it is given when it calls the function.
        var parameters = new DialogParameters<CompositionPreviewDialog>
        {
            { x=>x.GetFlexyPages, state => state.GetCurrentCompositionProductController().GetOrderPages(state).Select(x => x.FlexyPage).ToList() },
        };
        // The dialog result is never read; the method returns once the dialog has been shown.
        var dialog = await DialogService.ShowAsync<CompositionPreviewDialog>(null, parameters, new DialogOptions { FullScreen = true, FullWidth = true, MaxWidth = MaxWidth.Medium, CloseButton = true, BackdropClick = true, CloseOnEscapeKey = true });
    }

    /// <summary>
    /// Wraps one option change in a dictionary: ("Size", "A4") becomes { ["Size"] = "A4" }.
    /// </summary>
    private Dictionary<string, string> SingleKey(string optionKey, string value)
    {
        return new Dictionary<string, string> { [optionKey] = value };
    }
}
