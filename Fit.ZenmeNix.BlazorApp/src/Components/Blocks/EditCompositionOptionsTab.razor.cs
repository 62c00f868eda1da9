/*
 * Receives option strings and a quantity-support flag from its parent, and passes quantity changes
 * to the order creator for the composition that shared state marks as current.
 */
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public partial class EditCompositionOptionsTab : OrderCreatorViewBase
{
    [Parameter]
    public IEnumerable<string>? Options { get; set; }
    [Parameter]
    public bool SupportsQuantity { get; set; }

    private async Task OnQuantityChanged(int value)
    {
        // The target id is read from State on each change, not stored in this component.
        await Facade.OrderCreator.SetOrderCompositionQuantity(State.CurrentOrderCompositionId, value);
    }
}
