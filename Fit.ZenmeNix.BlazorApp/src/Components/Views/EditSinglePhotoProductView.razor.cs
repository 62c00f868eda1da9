/*
 * Renders the order-creator screen for a single-photo product in C# through RenderTreeBuilder. The
 * top bar shows selection actions while any order page is toggled and variant chips otherwise,
 * followed by shared select, zoom and sort tools. The body is a virtualized grid of photo rows.
 * User actions run through Op into Facade calls (OrderCreator, ChangeState, UserInterface) or into
 * the controller taken from State. The view keeps no state of its own beyond constants and reads
 * State again on each render. Small builder helpers produce the dividers, buttons, menu items,
 * panels and chips, so each section only states what differs.
 */
using System.Collections.Immutable;
using Fit.Base.Services;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public partial class EditSinglePhotoProductView : OrderCreatorViewBase
{
    /// <summary>
    /// Inline SVG markup passed as the Icon, StartIcon or EndIcon parameter of MudBlazor components
    /// by the builders below.
    /// </summary>
    private const string RemoveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13H5v-2h14v2z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string CollectionsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M22 16V4c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2zm-11-4l2.03 2.71L16 11l4 5H8l3-4zM2 6v14c0 1.1.9 2 2 2h14v-2H4V6H2z\"/>";
    private const string ArrowDownIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>";
    private const string ImageIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 19V5c0-1.1-.9-2-2-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zM8.5 13.5l2.5 3.01L14.5 12l4.5 6H5l3.5-4.5z\"/>";
    private const string AddPhotoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 7v2.99s-1.99.01-2 0V7h-3s.01-1.99 0-2h3V2h2v3h3v2h-3zm-3 4V8h-3V5H5c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2v-8h-3zM5 19l3-4 2 3 3-4 4 5H5z\"/>";
    private const string LibraryAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm16-4H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-1 9h-4v4h-2v-4H9V9h4V5h2v4h4v2z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string SelectAllIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 5h2V3c-1.1 0-2 .9-2 2zm0 8h2v-2H3v2zm4 8h2v-2H7v2zM3 9h2V7H3v2zm10-6h-2v2h2V3zm6 0v2h2c0-1.1-.9-2-2-2zM5 21v-2H3c0 1.1.9 2 2 2zm-2-4h2v-2H3v2zM9 3H7v2h2V3zm2 18h2v-2h-2v2zm8-8h2v-2h-2v2zm0 8c1.1 0 2-.9 2-2h-2v2zm0-12h2V7h-2v2zm0 8h2v-2h-2v2zm-4 4h2v-2h-2v2zm0-16h2V3h-2v2zM7 17h10V7H7v10zm2-8h6v6H9V9z\"/>";
    private const string DeselectIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M3,13h2v-2H3V13z M7,21h2v-2H7V21z M13,3h-2v2h2V3z M19,3v2h2C21,3.9,20.1,3,19,3z M5,21v-2H3C3,20.1,3.9,21,5,21z M3,17h2 v-2H3V17z M11,21h2v-2h-2V21z M19,13h2v-2h-2V13z M19,9h2V7h-2V9z M15,5h2V3h-2V5z M7.83,5L7,4.17V3h2v2H7.83z M19.83,17L19,16.17 V15h2v2H19.83z M21.19,21.19L2.81,2.81L1.39,4.22L4.17,7H3v2h2V7.83l2,2V17h7.17l2,2H15v2h2v-1.17l2.78,2.78L21.19,21.19z M9,15 v-3.17L12.17,15H9z M15,12.17V9h-3.17l-2-2H17v7.17L15,12.17z\"/></g>";
    private const string ZoomInIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/><path d=\"M12 10h-2v2H9v-2H7V9h2V7h1v2h2v1z\"/>";
    private const string ZoomOutIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14zM7 9h5v1H7z\"/>";
    private const string SortIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h6v-2H3v2zM3 6v2h18V6H3zm0 7h12v-2H3v2z\"/>";
    /// <summary>
    /// Applied only to highlighted chips in AddChip; it uses MudBlazor's tertiary palette CSS
    /// variables, so it follows the active theme.
    /// </summary>
    private const string TertiaryChipStyle = "background-color: var(--mud-palette-tertiary); color: var(--mud-palette-tertiary-text)";

    /// <summary>
    /// Declared void, so the Task returned by Op is discarded and callers such as
    /// OnAddProductOptions do not wait for the flow to open.
    /// </summary>
    private void AddFiles() => Op(() => Facade.UserInterface.OpenFlow(new AddFilesFlow()));

    /// <summary>
    /// Builds a new state record with `with`: it drops the current order page and empties the
    /// toggled set together, so IsContextual turns false on the next render.
    /// </summary>
    private Task ClearSelectedOrderPageIds() => Op(() => Facade.ChangeState<State>(fState => fState with { CurrentOrderPageId = null, ToggledOrderPageIds = fState.ToggledOrderPageIds.Clear() }));

    /// <summary>
    /// Looked up on every call rather than cached, so click handlers created during rendering act
    /// on the controller for whatever State holds when they actually run.
    /// </summary>
    private SinglePhotoProductController GetController() => State.GetCurrentSinglePhotoProductController();

    private async Task OnAddProductOptions()
    {
        // This assigns MudBlazor's global dialog default, so every dialog opened afterwards also
        // starts without default focus.
        MudGlobal.DialogDefaults.DefaultFocus = DefaultFocus.None;
        var dialogOptions = new DialogOptions { CloseOnEscapeKey = false };
        var dialogParameters = new DialogParameters<SelectProductOptionsDialog>
        {
            { x => x.Product, State!.CurrentProduct },
            { x => x.InitialProductOptions, State!.CurrentProductOptions[State.CurrentProduct] },
            { x => x.Options, State!.CurrentProduct.Configuration.OrderLineOptions }
        };
        var dialog = await DialogService.ShowAsync<SelectProductOptionsDialog>(T["Dialog.ApplyProductOptionsDialog.Title"], dialogParameters, new DialogOptions
        {
            FullWidth = false,
            BackdropClick = true,
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Medium,
            CloseButton = true
        });
        var result = await dialog.Result;
        // A dialog closed without data (backdrop click, escape or close button) fails this
        // pattern, and nothing changes.
        if (result.Data is IDictionary<string, string> selectedProductOptions)
        {
            // The new options are awaited before the add-files flow opens, so files picked there
            // go to the variant that was just selected.
            await Facade.OrderCreator.SetCurrentProductOptions(selectedProductOptions.ToImmutableDictionary());
            AddFiles();
        }
    }

    private Task SortMediaEntries(MediaEntrySortPropertyValue property, bool byAscending) => Op(() => Facade.OrderCreator.ChangeMediaEntriesSorting(property, byAscending));

    /// <summary>
    /// The null-state branch uses sequence 0 and the full layout uses 1 onward, so Blazor treats
    /// them as different frames when State first arrives.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (State == null)
        {
            builder.OpenComponent<FullViewLayout>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<FullViewLayout>(1);
        builder.AddComponentParameter(2, "BarTitle", T[TranslationKeys.ProductName(State.CurrentProduct.Id)]);
        builder.AddComponentParameter(3, "IsContextual", State.ToggledOrderPageIds.Count > 0);
        // OnCloseContext expects an Action, so the Task from ClearSelectedOrderPageIds is dropped
        // here.
        builder.AddComponentParameter(4, "OnCloseContext", new Action(() => ClearSelectedOrderPageIds()));
        builder.AddComponentParameter(5, "BarContent", (RenderFragment)BuildBarContent);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildPhotos);
        builder.CloseComponent();
    }

    private void BuildBarContent(RenderTreeBuilder builder)
    {
        // Exactly one of the two sections is shown; the select, zoom and sort tools after it
        // appear in both modes.
        if (State.ToggledOrderPageIds.Count > 0)
        {
            BuildSelectionActions(builder);
        }
        else
        {
            BuildVariantChips(builder);
        }

        AddDivider(builder);
        // Both buttons call the same controller method and differ only in the boolean passed with
        // Facade.
        AddToolButton(builder, T["SelectAll"], SelectAllIcon, () => Op(() => GetController().ToggleAllSelectedPhotos(Facade, true)));
        AddToolButton(builder, T["UnselectAll"], DeselectIcon, () => Op(() => GetController().ToggleAllSelectedPhotos(Facade, false)));
        AddDivider(builder);
        // Zoom only passes true or false to ChangeFileSelectionColumns; the resulting column count
        // comes back through State.FileSelectionColumns and drives both the chunking and the grid
        // template.
        AddToolButton(builder, T["ZoomIn"], ZoomInIcon, () => Op(() => Facade.OrderCreator.ChangeFileSelectionColumns(true)));
        AddToolButton(builder, T["ZoomOut"], ZoomOutIcon, () => Op(() => Facade.OrderCreator.ChangeFileSelectionColumns(false)));
        // The sort menu sits inside a tooltip so the icon shows a hint. Its four items cover name
        // and taken date, each ascending (true) and descending (false).
        AddTooltip(builder, T["ChangePhotoSorting"], tooltip =>
        {
            tooltip.OpenComponent<MudMenu>(10);
            tooltip.AddComponentParameter(11, "Icon", SortIcon);
            tooltip.AddComponentParameter(12, "Color", Color.Inherit);
            tooltip.AddComponentParameter(13, "ChildContent", (RenderFragment)(menu =>
            {
                AddMenuItem(menu, null, T["Sort.ByName"] + " ↑", () => SortMediaEntries(MediaEntrySortPropertyValue.Name, true));
                AddMenuItem(menu, null, T["Sort.ByName"] + " ↓", () => SortMediaEntries(MediaEntrySortPropertyValue.Name, false));
                AddMenuItem(menu, null, T["Sort.ByTakenDate"] + " ↑", () => SortMediaEntries(MediaEntrySortPropertyValue.TakenDate, true));
                AddMenuItem(menu, null, T["Sort.ByTakenDate"] + " ↓", () => SortMediaEntries(MediaEntrySortPropertyValue.TakenDate, false));
            }));
            tooltip.CloseComponent();
        });
    }

    private void BuildSelectionActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(20);
        builder.AddComponentParameter(21, "Typo", Typo.body1);
        // The anonymous object exposes a property named Count, which the translation template can
        // use for the number of toggled pages.
        builder.AddComponentParameter(22, "ChildContent", Text(T.Get(new TranslationRequest("Text.NumberOfPhotosSelected", new { State.ToggledOrderPageIds.Count }))));
        builder.CloseComponent();

        AddDivider(builder);

        builder.OpenComponent<MudText>(23);
        builder.AddComponentParameter(24, "Typo", Typo.body1);
        builder.AddComponentParameter(25, "Class", "mr-1");
        builder.AddComponentParameter(26, "ChildContent", Text(T["Copies"]));
        builder.CloseComponent();

        // Each button changes the print quantity of every toggled page by one step, -1 or +1, in a
        // single OrderCreator call.
        AddIconButton(builder, RemoveIcon, () => Op(() => Facade.OrderCreator.AdjustPrintQuantity(State.ToggledOrderPageIds, -1)));
        AddIconButton(builder, AddIcon, () => Op(() => Facade.OrderCreator.AdjustPrintQuantity(State.ToggledOrderPageIds, 1)));

        AddDivider(builder);

        builder.OpenComponent<MudMenu>(27);
        builder.AddComponentParameter(28, "StartIcon", CollectionsIcon);
        builder.AddComponentParameter(29, "Color", Color.Inherit);
        builder.AddComponentParameter(30, "Label", T["Menu.Actions"]);
        builder.AddComponentParameter(31, "EndIcon", ArrowDownIcon);
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment)BuildActionsMenu);
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(33);
        builder.AddComponentParameter(34, "StartIcon", DeleteIcon);
        builder.AddComponentParameter(35, "Color", Color.Inherit);
        // Remove and the Duplicate item in the actions menu pass a new empty list together with
        // the command type, not State.ToggledOrderPageIds.
        builder.AddComponentParameter(36, "OnClick", Click(() => Op(() => Facade.OrderCreator.ExecuteSinglePhotoProductPageCommand(new List<string>(), SinglePhotoProductPageCommandType.Remove))));
        builder.AddComponentParameter(37, "ChildContent", Text(T["Remove"]));
        builder.CloseComponent();
    }

    private void BuildActionsMenu(RenderTreeBuilder builder)
    {
        AddMenuItem(builder, ImageIcon, T["Action.ChangeVariant"], ChangeVariant);
        AddMenuItem(builder, AddPhotoIcon, T["Action.AddVariant"], AddVariant);
        AddMenuItem(builder, LibraryAddIcon, T["Action.Duplicate"], () => Op(() => Facade.OrderCreator.ExecuteSinglePhotoProductPageCommand(new List<string>(), SinglePhotoProductPageCommandType.Duplicate)));

        builder.OpenComponent<MudDivider>(40);
        builder.CloseComponent();

        AddExpansionPanel(builder, T["Tab.Crop"], panel =>
        {
            // AutoClose false keeps the menu open after a click, so several crop or correction
            // choices can be applied in a row.
            AddMenuItem(panel, null, T["Correction.Uniform"], () => ModifyFlexyImage(x => x.Fit()), autoClose: false);
            AddMenuItem(panel, null, T["Correction.UniformToFill"], () => ModifyFlexyImage(x => x.Fill()), autoClose: false);
        });
        AddExpansionPanel(builder, T["Correction.JadeEnhance"], CorrectionLevels((x, level) => x.JadeEnhance = level));
        AddExpansionPanel(builder, T["Correction.Beryl"], CorrectionLevels((x, level) => x.Beryl = level));
    }

    /// <summary>
    /// Returns one fragment with four levels from 3 down to 0. setLevel picks the property: for the
    /// JadeEnhance panel, "Medium" runs x.JadeEnhance = 2 through ModifyFlexyImageCorrection.
    /// </summary>
    private RenderFragment CorrectionLevels(Action<FlexyImageCorrection, int> setLevel) => builder =>
    {
        AddCorrectionLevel(builder, "Correction.High", 3, setLevel);
        AddCorrectionLevel(builder, "Correction.Medium", 2, setLevel);
        AddCorrectionLevel(builder, "Correction.Low", 1, setLevel);
        AddCorrectionLevel(builder, "Correction.None", 0, setLevel);
    };

    /// <summary>
    /// Each call captures its own level, so the four menu items do not share a value through the
    /// closure.
    /// </summary>
    private void AddCorrectionLevel(RenderTreeBuilder builder, string labelKey, int level, Action<FlexyImageCorrection, int> setLevel)
        => AddMenuItem(builder, null, T[labelKey], () => ModifyFlexyImageCorrection(x => setLevel(x, level)), autoClose: false);

    private void BuildVariantChips(RenderTreeBuilder builder)
    {
        // Sorted by name so chip order stays the same whatever order State returns.
        var variants = State.GetCurrentProductVariants().OrderBy(x => x.Name).ToList();
        // With one variant only its chip is shown, and there is no "show all" chip and no remove
        // action.
        if (variants.Count == 1)
        {
            AddChip(builder, true, VariantText(variants.First()));
        }
        else
        {
            // The "show all" chip is highlighted while that mode is on. Otherwise it is clickable
            // and switches the mode on.
            if (State.ShowAllSinglePhotoProductVariants)
            {
                AddChip(builder, true, Text(T["Action.ShowAllSinglePhotoProductVariants"]));
            }
            else
            {
                AddChip(builder, false, Text(T["Action.ShowAllSinglePhotoProductVariants"]), () => Facade.OrderCreator.ShowAllSinglePhotoProductVariants());
            }

            foreach (var line in variants)
            {
                // Outside show-all mode the current variant is highlighted and inert. Every other
                // chip, and in show-all mode every chip, selects that variant's options on click
                // and removes its product on close.
                if (line.IsCurrent && !State.ShowAllSinglePhotoProductVariants)
                {
                    AddChip(builder, true, VariantText(line));
                }
                else
                {
                    AddChip(builder, false, VariantText(line),
                        () => Op(() => Facade.OrderCreator.SetCurrentProductOptions(line.Options)),
                        () => RemoveProduct(line.ProductIdentification));
                }
            }
        }

        // Appended in every branch, so product options can be added from a single variant too.
        AddToolButton(builder, T["AddProductOptions"], AddPhotoIcon, OnAddProductOptions);
    }

    private void BuildPhotos(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DockPart>(0);
        builder.AddComponentParameter(1, "Top", (RenderFragment)(top =>
        {
            // Each virtualized item is a whole row of photos, not a single photo. ItemSize is the
            // estimated row height in pixels, and two extra rows are rendered beyond the viewport.
            top.OpenComponent<Virtualize<Photo[]>>(2);
            top.AddComponentParameter(3, "OverscanCount", 2);
            top.AddComponentParameter(4, "ItemSize", 400f);
            // Chunk splits the photos into rows of FileSelectionColumns; 10 photos at 4 columns
            // give rows of 4, 4 and 2. Chunk throws for a size below 1, so the column count must
            // be at least 1.
            top.AddComponentParameter(5, "Items", GetController().GetSelectedPhotos(State).Chunk(State.FileSelectionColumns).ToList());
            top.AddComponentParameter(6, "ChildContent", (RenderFragment<Photo[]>)(photos => row => BuildPhotoRow(row, photos)));
            top.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildPhotoRow(RenderTreeBuilder builder, Photo[] photos)
    {
        builder.OpenElement(0, "div");
        // Fixed equal columns keep a short last row, such as the 2 of 10 at 4 columns,
        // left-aligned with empty cells instead of stretching its photos.
        builder.AddAttribute(1, "style", $"display: grid; grid-template-columns: repeat({State.FileSelectionColumns}, 1fr)");
        builder.AddAttribute(2, "class", "gap-2 pb-2");
        // The row key is its photo ids joined by commas, so a row element is reused only while it
        // holds the same photos in the same order; sorting or a new column count yields new keys.
        builder.SetKey(string.Join(',', photos.Select(x => x.Id)));
        foreach (var photo in photos)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "c-fill");
            builder.OpenComponent<PhotoPart>(5);
            builder.AddComponentParameter(6, "Photo", photo);
            // The key adds the column count to the id, e.g. "a,4", so changing columns recreates
            // every PhotoPart even for the same photo.
            builder.SetKey(string.Join(',', photo.Id, State.FileSelectionColumns));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Creates the callback with this component as receiver, so Blazor dispatches the event through
    /// it.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Func<Task> callback) => EventCallback.Factory.Create<MouseEventArgs>(this, callback);

    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Produces "name · quantity", e.g. a variant named A4 with quantity 3 shows "A4 · 3".
    /// </summary>
    private static RenderFragment VariantText(ProductVariant variant) => builder =>
    {
        builder.AddContent(0, variant.Name);
        builder.AddContent(1, " · ");
        builder.AddContent(2, variant.Quantity);
    };

    /// <summary>
    /// Vertical, with horizontal margin, to separate groups inside the top bar.
    /// </summary>
    private static void AddDivider(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDivider>(0);
        builder.AddComponentParameter(1, "Vertical", true);
        builder.AddComponentParameter(2, "Class", "mx-2");
        builder.CloseComponent();
    }

    private void AddIconButton(RenderTreeBuilder builder, string icon, Func<Task> onClick)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Color", Color.Inherit);
        builder.AddComponentParameter(3, "OnClick", Click(onClick));
        builder.CloseComponent();
    }

    private static void AddTooltip(RenderTreeBuilder builder, string text, RenderFragment content)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    }

    private void AddToolButton(RenderTreeBuilder builder, string tooltip, string icon, Func<Task> onClick)
        => AddTooltip(builder, tooltip, content => AddIconButton(content, icon, onClick));

    /// <summary>
    /// Icon and AutoClose are set only when they differ from MudMenuItem's defaults. Each parameter
    /// keeps a fixed sequence number, so optional ones still line up between renders.
    /// </summary>
    private void AddMenuItem(RenderTreeBuilder builder, string? icon, string label, Func<Task> onClick, bool autoClose = true)
    {
        builder.OpenComponent<MudMenuItem>(0);
        if (icon != null)
        {
            builder.AddComponentParameter(1, "Icon", icon);
        }
        builder.AddComponentParameter(2, "Label", label);
        if (!autoClose)
        {
            builder.AddComponentParameter(3, "AutoClose", false);
        }
        builder.AddComponentParameter(4, "OnClick", Click(onClick));
        builder.CloseComponent();
    }

    private static void AddExpansionPanel(RenderTreeBuilder builder, string text, RenderFragment content)
    {
        builder.OpenComponent<MudExpansionPanel>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// highlighted picks either the tertiary inline style or the primary theme class, never both.
    /// </summary>
    private void AddChip(RenderTreeBuilder builder, bool highlighted, RenderFragment content, Func<Task>? onClick = null, Func<Task>? onClose = null)
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Variant", (MudBlazor.Variant?)MudBlazor.Variant.Outlined);
        if (highlighted)
        {
            builder.AddComponentParameter(2, "Style", TertiaryChipStyle);
        }
        else
        {
            builder.AddComponentParameter(3, "Class", "mud-theme-primary");
        }
        if (onClick != null)
        {
            builder.AddComponentParameter(4, "OnClick", Click(onClick));
        }
        if (onClose != null)
        {
            // MudChip passes the chip to OnClose; the wrapped callback ignores that argument and
            // only runs onClose.
            builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, onClose));
        }
        builder.AddComponentParameter(6, "ChildContent", content);
        builder.CloseComponent();
    }
}
