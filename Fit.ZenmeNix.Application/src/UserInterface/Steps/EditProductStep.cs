/*
 * Shows the editing view for the current product and guards the move forward. The view depends on
 * whether the current product is a single-photo product. Before leaving a print product, the step
 * checks that product's order summary lines and asks for confirmation when a line has zero
 * quantity or a duplex quantity that is off the suggested multiple. Opening the step stores the
 * opened pages, promotes the selected files, resets undo and clears the toggled pages. Preparing
 * it marks the order as changed.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using System;
using System.Collections.Generic;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class EditProductStep : Step
    {
        public override StepComponent GetComponent(AppFacade facade)
        {
            // The view name depends only on whether CurrentProduct is a SinglePhotoProduct, and
            // the component gets an empty argument object.
            return new StepComponent(OrderCreatorState.CurrentProduct is SinglePhotoProduct ? "EditSinglePhotoProductView" : "EditCompositionProductView", new { });
        }

        public override async Task<bool> OnActivatingNextStep(AppFacade facade)
        {
            var T = facade.TranslationService;
            OrderCreator.State state = await facade.GetState<OrderCreator.State>();
            // Only print products are checked; any other product advances without a prompt.
            if (state.CurrentProduct is PrintProduct printProduct)
            {
                var orderSummary = state.GetOrderSummary();
                string message = string.Empty;
                var warnings = new List<string>();
                foreach (var orderSummaryLine in orderSummary.Lines)
                {
                    // Only lines for the current product count, so warnings for other products
                    // never block this step.
                    if (orderSummaryLine.Product == printProduct)
                    {
                        // A zero quantity is reported, and the duplex check is skipped for that
                        // line.
                        if (orderSummaryLine.Quantity == 0)
                        {
                            warnings.Add($"• <strong>{orderSummaryLine.Description}</strong>: {T.Get("ZeroQuantityWarning")}<br>");
                        }
                        else
                        {
                            var ctx = state.GetSelectedOptionsContextFor(orderSummaryLine.Product, orderSummaryLine.ProductOptions);
                            string mode;
                            // The multiple check applies only when the PrintSides option is
                            // Duplex, compared without regard to case.
                            if (ctx.SelectedOptions.TryGetValue("PrintSides", out mode) && mode.SafeEquals("Duplex", StringComparison.OrdinalIgnoreCase))
                            {
                                int n = orderSummaryLine.Product.GetSuggestedQuantityMultiply(ctx);
                                // Example: with a suggested multiple of 2, a quantity of 3 leaves
                                // 1 and adds a warning, while a quantity of 4 passes.
                                if (orderSummaryLine.Quantity % n != 0)
                                {
                                    warnings.Add($"• <strong>{orderSummaryLine.Description}</strong>: {T.Get(new TranslationRequest("SuggestedQuantityMultiplyWarning", new { firstArg = n, secondArg = orderSummaryLine.Quantity }))}<br>");
                                }
                            }
                        }
                    }
                }
                // The continue prompt is added only after a warning, so an empty list joins to an
                // empty message and no dialog is shown.
                if (warnings.Count > 0)
                {
                    warnings.Add("<br>");
                    warnings.Add(T["Confirmation.Continue"]);
                }
                message = string.Join(Environment.NewLine, warnings);
                if (message.HasContent())
                {
                    // Yes advances and No stays here; a null answer becomes false through
                    // GetValueOrDefault.
                    return (await facade.UserInterface.ShowMessageBox(new MessageBox() { Title = T["Warning"], YesText = T["Ok"], NoText = T["Cancel"], Message = message })).GetValueOrDefault();
                }
            }
            return true;
        }

        public override async Task OnOpening(AppFacade facade)
        {
            await base.OnOpening(facade);
            await facade.OrderCreator.StoreOpenedOrderPages();
            await facade.OrderCreator.PromoteSelectedFiles(); // to update bitmaps of already confirmed and passed pages
            await facade.OrderCreator.ExecuteCommand(OrderCreatorCommandType.ResetUndo); // otherwise undo from order creation might be possible
            // Empties ToggledOrderPageIds through the collection's Clear and leaves the rest of
            // the state as it is.
            await facade.OrderCreator.ChangeState(fState => fState with { ToggledOrderPageIds = fState.ToggledOrderPageIds.Clear() });
        }

        public override async Task OnPreparing(AppFacade facade)
        {
            await base.OnPreparing(facade);
            // Every preparation of this step sets OrderIsChanged to true; OpenOrderStep sets it
            // back to false after loading an order.
            await facade.ChangeState<OrderCreator.State>(fState => fState with { OrderIsChanged = true });
        }
    }
}
