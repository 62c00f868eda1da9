/*
 * Shows a carousel of page previews in a modal dialog, one page at a time. On each render the
 * GetFlexyPages callback derives the pages from the current State, and each page is drawn through
 * its own SVG provider. The carousel reports the shown index back into selectedIndex, so a
 * re-render stays on the same page.
 */
using System;
using System.Collections.Generic;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public class CompositionPreviewDialog : OrderCreatorViewBase
{
    /// <summary>
    /// Supplied by the opener and called on every render with the current State, so the pages
    /// follow changes to that state.
    /// </summary>
    [Parameter]
    public Func<State, IReadOnlyList<FlexyPage>> GetFlexyPages { get; set; }

    /// <summary>
    /// Index of the page in view. It starts at 0 and is updated when a bullet is chosen.
    /// </summary>
    private int selectedIndex;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Renders nothing at all, not even the dialog frame, while there is no State or the index
        // is negative.
        if (State == null || selectedIndex < 0)
            return;

        __builder.OpenComponent<MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DockPart>(2);
            __builder2.AddAttribute(3, "Center", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<MudCarousel<FlexyPage>>(4);
                __builder3.AddComponentParameter(5, "ItemsSource", GetFlexyPages(State));
                // Arrows and swipe are turned off, so the bullets are the only way to move between
                // pages.
                __builder3.AddComponentParameter(7, "ShowArrows", false);
                __builder3.AddComponentParameter(8, "ShowBullets", true);
                __builder3.AddComponentParameter(9, "EnableSwipeGesture", false);
                __builder3.AddComponentParameter(10, "SelectedIndex", selectedIndex);
                __builder3.AddComponentParameter(11, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => { selectedIndex = value; }));
                __builder3.AddComponentParameter(12, "ItemTemplate", (RenderFragment<FlexyPage>)(context => __builder4 =>
                {
                    __builder4.OpenComponent<DockPart>(13);
                    __builder4.AddAttribute(14, "Center", (RenderFragment)(__builder5 =>
                    {
                        __builder5.OpenComponent<SvgProviderPart>(15);
                        __builder5.AddComponentParameter(16, "SvgProvider", context.GetSvgProvider());
                        __builder5.CloseComponent();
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
