/*
 * Renders a full-width MudBlazor stack holding one filled button that calls the inherited
 * AddOrEditText with true when clicked; nothing is rendered while the inherited State is null.
 */
using Fit.Base.Services;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class EditTextsTab : OrderCreatorViewBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // With no State the tab renders empty, so the button cannot be clicked before there is
        // state to work on.
        if (State != null)
        {
            __builder.OpenComponent<MudStack>(0);
            __builder.AddComponentParameter(1, "Style", "width: 100%");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudButton>(3);
                __builder2.AddComponentParameter(4, "Variant", MudBlazor.Variant.Filled);
                // Passing this as the callback receiver makes Blazor re-render this component
                // after the handler completes, so the tab updates without a manual StateHasChanged
                // call.
                __builder2.AddComponentParameter(5, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => AddOrEditText(true)));
                __builder2.AddAttribute(6, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.AddContent(7, T["AddText"]);
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
