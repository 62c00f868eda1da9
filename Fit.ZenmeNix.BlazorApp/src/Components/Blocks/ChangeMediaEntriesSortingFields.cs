/*
 * Renders two side-by-side drop-downs that set how media entries are sorted: one picks the
 * property to sort by, the other picks the direction. Each drop-down shows the current value read
 * from State. When the user picks a new value, the component passes it to
 * Facade.OrderCreator.ChangeMediaEntriesSorting through Op. It also passes the other setting's
 * current value, so a change to one choice keeps the other. Nothing is rendered until State is
 * set.
 */
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class ChangeMediaEntriesSortingFields : OrderCreatorViewBase
{
    /// <summary>
    /// Choices for the first drop-down, each pairing a sort property with the label shown for it;
    /// the list order is the order the items appear in.
    /// </summary>
    private IEnumerable<(MediaEntrySortPropertyValue Value, string Name)> properties =
    [
        (MediaEntrySortPropertyValue.Name, "Nome"),
        (MediaEntrySortPropertyValue.TakenDate, "Data di scatto")
    ];

    /// <summary>
    /// Choices for the second drop-down, in list order: true is shown as "Crescente" and false as
    /// "Decrescente", and the chosen value goes into the second argument of
    /// ChangeMediaEntriesSorting.
    /// </summary>
    private IEnumerable<(bool Value, string Name)> modalities =
    [
        (true, "Crescente"),
        (false, "Decrescente")
    ];

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // While State is null the component renders nothing, which is what lets the later State!
        // and State accesses inside the handlers skip null checks.
        if (this.State != null)
        {
            __builder.OpenComponent<MudBlazor.MudGrid>(0);
            __builder.AddComponentParameter(1, "Spacing", 2);
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudBlazor.MudItem>(3);
                // Each item takes xs = 6 of the grid's 12 columns, so the two drop-downs share one
                // row in equal halves.
                __builder2.AddComponentParameter(4, "xs", 6);
                __builder2.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudBlazor.MudPaper>(6);
                    __builder3.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudBlazor.MudSelect<Fit.ZenmeNix.Application.OrderCreator.MediaEntrySortPropertyValue>>(8);
                        __builder4.AddComponentParameter(9, "Variant", MudBlazor.Variant.Filled);
                        __builder4.AddComponentParameter(10, "Label", "Ordina per");
                        __builder4.AddComponentParameter(11, "Value", this.State!.CurrentMediaEntrySortProperty);
                        // The selected property is sent together with the ascending flag as State
                        // holds it at the moment of the change, so picking a new property leaves
                        // the direction unchanged.
                        __builder4.AddComponentParameter(12, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Fit.ZenmeNix.Application.OrderCreator.MediaEntrySortPropertyValue>(this, async (Fit.ZenmeNix.Application.OrderCreator.MediaEntrySortPropertyValue value) => await Op(() => Facade.OrderCreator.ChangeMediaEntriesSorting(value, this.State.CurrentMediaEntrySortByAscending))));
                        __builder4.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                        {
                            // Adds one selectable item per entry in properties, with the label as
                            // its text and the enum as its value.
                            foreach (var pair in properties)
                            {
                                __builder5.OpenComponent<MudBlazor.MudSelectItem<Fit.ZenmeNix.Application.OrderCreator.MediaEntrySortPropertyValue>>(14);
                                __builder5.AddComponentParameter(15, "Value", pair.Value);
                                __builder5.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                                {
                                    __builder6.AddContent(17, pair.Name);
                                }));
                                __builder5.CloseComponent();
                            }
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                // Whitespace between the two grid items; it has its own sequence number like every
                // other frame.
                __builder2.AddMarkupContent(18, "\r\n    ");
                __builder2.OpenComponent<MudBlazor.MudItem>(19);
                __builder2.AddComponentParameter(20, "xs", 6);
                __builder2.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudBlazor.MudPaper>(22);
                    __builder3.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudBlazor.MudSelect<bool>>(24);
                        __builder4.AddComponentParameter(25, "Variant", MudBlazor.Variant.Filled);
                        __builder4.AddComponentParameter(26, "Label", "Modalità");
                        __builder4.AddComponentParameter(27, "Value", this.State!.CurrentMediaEntrySortByAscending);
                        // Mirrors the first handler: the new direction is sent together with the
                        // property currently in State, so only the direction changes.
                        __builder4.AddComponentParameter(28, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, async (bool value) => await Op(() => Facade.OrderCreator.ChangeMediaEntriesSorting(State.CurrentMediaEntrySortProperty, value))));
                        __builder4.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                        {
                            foreach (var pair in modalities)
                            {
                                __builder5.OpenComponent<MudBlazor.MudSelectItem<bool>>(30);
                                __builder5.AddComponentParameter(31, "Value", pair.Value);
                                __builder5.AddAttribute(32, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                                {
                                    __builder6.AddContent(33, pair.Name);
                                }));
                                __builder5.CloseComponent();
                            }
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
