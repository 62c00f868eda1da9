/*
 * Renders the shopping cart as a grid of order summary lines, each with edit and remove buttons,
 * and a row of actions below it to add a product, save or process. Adding and editing open a flow
 * through Op, and Save and Process both go through SaveAndProcess. That method checks printability
 * only for Process, asks for a project name in a dialog, stores the name in the order-creator
 * state and then closes the "CreateOrder" flow with "Save" or "Process" as its result. Nothing
 * renders inside the layout until State is set.
 */
using System.Linq.Expressions;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Fit.Flazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public class CartView : OrderCreatorViewBase
{
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    // ------------------------------------------------------------------------
    private Task AddProduct()
    {
        return Op(() => Facade.UserInterface.OpenFlow(new AddProductFlow()));
    }

    // ------------------------------------------------------------------------
    private Task EditProduct(ProductIdentification pi)
    {
        return Op(() => Facade.UserInterface.OpenFlow(new EditProductFlow(pi)));
    }

    // ------------------------------------------------------------------------
    private Task Process()
    {
        return SaveAndProcess("Process");
    }

    // ------------------------------------------------------------------------
    private Task Save()
    {
        return SaveAndProcess("Save");
    }

    // ------------------------------------------------------------------------
    private async Task SaveAndProcess(string flowResult)
    {
        // Only processing requires every line to be printable, so an order holding a line that
        // cannot be printed can still be saved.
        if (flowResult.Equals("Process"))
        {
            foreach (var l in State.GetOrderSummary().Lines)
            {
                // The first line that fails stops the loop: the error box is shown and the method
                // returns before the name dialog opens, so state and flow stay as they were.
                if (!State.CanPrint(l.Product!, l.ProductOptions))
                {
                    await Facade.UserInterface.ShowMessageBox(new MessageBox()
                    {
                        Title = T["Error"],
                        Message = T["CannotPrintOrder"]
                    });
                    return;
                }
            }
        }

        // The dialog is pre-filled with the current order name, so confirming without typing keeps
        // that name.
        var parameters = new DialogParameters<TextFieldDialog>();
        parameters.Add(x => x.TextValue, State.CurrentOrderName);

        var d = await DialogService.ShowAsync<TextFieldDialog>(T["ProjectName"], parameters,
            new DialogOptions()
            {
                FullWidth = false,
                BackdropClick = true,
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.ExtraSmall,
                CloseButton = true
            });

        var response = await d.Result;
        // A null or cancelled result leaves the name unchanged and the flow open, so the user
        // stays on the cart.
        if (response != null && !response!.Canceled)
        {
            // The record is copied with only CurrentOrderName replaced, and a null Data value is
            // stored as an empty string.
            Facade.ChangeState<Fit.ZenmeNix.Application.OrderCreator.State>(fState => fState with {CurrentOrderName = response.Data?.ToString() ?? string.Empty});

            // The name is written to state before the flow closes, so whatever handles the flow
            // result already sees the chosen name.
            await Op(() => Facade.UserInterface.CloseFlow("CreateOrder", flowResult));
        }
    }

    // ------------------------------------------------------------------------
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without State, an empty layout with its own sequence number is rendered, and the grid
        // and actions, which read State, are never built.
        if (State != null)
        {
            builder.OpenComponent<FullViewLayout>(0);
            builder.AddComponentParameter(1, "Title", T["View.Cart.Title"]);
            builder.AddComponentParameter(2, "Centered", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(4);
                content.AddComponentParameter(5, "ChildContent", (RenderFragment)(stack =>
                {
                    RenderOrderGrid(stack);
                    RenderActions(stack);
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<FullViewLayout>(6);
            builder.CloseComponent();
        }
    }

    // ------------------------------------------------------------------------
    private void RenderOrderGrid(RenderTreeBuilder builder)
    {
        // Items are taken from a fresh GetOrderSummary call on each render, so the grid reflects
        // changes after edits and removals.
        builder.OpenComponent<MudDataGrid<OrderSummaryLine>>(10);
        builder.AddComponentParameter(11, "Items", State.GetOrderSummary().Lines);
        builder.AddComponentParameter(12, "FixedHeader", false);
        builder.AddComponentParameter(13, "SortMode", SortMode.None);
        builder.AddComponentParameter(14, "Striped", false);
        builder.AddComponentParameter(15, "Class", "pa-4");
        builder.AddComponentParameter(16, "HeaderClass", "pa-4");
        builder.AddComponentParameter(17, "RowClass", "background-color: var(--mud-palette-action-default-hover);");
        builder.AddComponentParameter(18, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
    }

    // ------------------------------------------------------------------------
    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PropertyColumn<OrderSummaryLine, string>>(20);
        // The product column shows a translated name looked up by product id, and it relies on
        // every line having a Product.
        builder.AddComponentParameter(21, "Property",
            (Expression<Func<OrderSummaryLine, string>>)(x => T[TranslationKeys.ProductName(x.Product!.Id)]));
        builder.AddComponentParameter(22, "Title", T["Product"]);
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<OrderSummaryLine, string>>(23);
        builder.AddComponentParameter(24, "Property", (Expression<Func<OrderSummaryLine, string>>)(x => x.Description));
        builder.AddComponentParameter(25, "Title", T["Options"]);
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<OrderSummaryLine, string>>(26);
        // The quantity is converted to text so that all three property columns share the string
        // value type.
        builder.AddComponentParameter(27, "Property", (Expression<Func<OrderSummaryLine, string>>)(x => x.Quantity.ToString()));
        builder.AddComponentParameter(28, "Title", T["Quantity"]);
        builder.CloseComponent();

        // The untitled template column holds the per-row buttons rather than a data value.
        builder.OpenComponent<TemplateColumn<OrderSummaryLine>>(29);
        builder.AddComponentParameter(30, "Class", "d-flex justify-start");
        // The cell template receives each row's context, and RenderLineActions captures it so that
        // each row's buttons act on that row's product.
        builder.AddComponentParameter(31, "CellTemplate", (RenderFragment<CellContext<OrderSummaryLine>>)RenderLineActions);
        builder.CloseComponent();
    }

    // ------------------------------------------------------------------------
    private RenderFragment RenderLineActions(CellContext<OrderSummaryLine> context) => builder =>
    {
        // The edit and remove buttons sit in one row aligned to the end of the cell.
        builder.OpenComponent<MudStack>(40);
        builder.AddComponentParameter(41, "Row", true);
        builder.AddComponentParameter(42, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(43, "Justify", (Justify?)Justify.FlexEnd);
        builder.AddComponentParameter(44, "ChildContent", (RenderFragment)(buttons =>
        {
            // Both line buttons pass the line's ProductIdentification, so editing opens a flow for
            // exactly that product.
            RenderButton(buttons, Size.Medium, Variant.Text, EditIcon,
                () => EditProduct(context.Item.ProductIdentification), T["Edit"], Color.Default);
            RenderButton(buttons, Size.Medium, Variant.Text, DeleteIcon,
                () => RemoveProduct(context.Item.ProductIdentification), T["Remove"], Color.Default);
        }));
        builder.CloseComponent();
    };

    // ------------------------------------------------------------------------
    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(50);
        builder.AddComponentParameter(51, "Row", true);
        builder.AddComponentParameter(52, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(53, "Justify", (Justify?)Justify.Center);
        builder.AddComponentParameter(54, "Spacing", 2);
        builder.AddComponentParameter(55, "ChildContent", (RenderFragment)(buttons =>
        {
            // Add is always offered, even for an empty cart.
            RenderButton(buttons, Size.Large, Variant.Filled, AddIcon, AddProduct, T["Action.AddProduct"]);
            // Save and Process appear only when the summary has at least one line; with 0 lines
            // only the Add button renders.
            if (State.GetOrderSummary().Lines.Count > 0)
            {
                RenderButton(buttons, Size.Large, Variant.Filled, SaveIcon, Save, T["Action.Save"]);
                RenderButton(buttons, Size.Large, Variant.Filled, PrintIcon, Process, T["Action.Process"], Color.Primary);
            }
        }));
        builder.CloseComponent();
    }

    // ------------------------------------------------------------------------
    private void RenderButton(RenderTreeBuilder builder, Size size, Variant variant, string icon, Func<Task> onClick,
        string text, Color? color = null)
    {
        // Each call reuses sequence numbers 100 to 107, since every button is built with the same
        // frame layout.
        builder.OpenComponent<MudButton>(100);
        builder.AddComponentParameter(101, "Size", size);
        builder.AddComponentParameter(102, "Variant", variant);
        builder.AddComponentParameter(103, "StartIcon", icon);
        // With no color given, the Color parameter is left unset and MudButton keeps its own
        // default. Only Process passes Color.Primary in the action row.
        if (color != null)
        {
            builder.AddComponentParameter(104, "Color", color.Value);
        }
        // The callback is created with this component as receiver, so clicks are dispatched
        // through this view's event handling.
        builder.AddComponentParameter(105, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(106, "ChildContent", (RenderFragment)(content => content.AddContent(107, text)));
        builder.CloseComponent();
    }
}
