/*
 * Draws a footer with three full-width buttons, previous, cancel and next, for the step flow
 * described by the State parameter. The render tree is built by hand, and AddFooterButton gives
 * each button a block of fifteen sequence numbers starting at the base it is passed. Each click
 * handler checks a guard before it acts: cancel asks for confirmation, and previous and next let
 * the current top step refuse the move. Only then does it pass the step change to
 * Facade.UserInterface through Op.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.UserInterface;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public class FooterAppBarPart : ViewBase
{
    /// <summary>
    /// SVG path markup that is passed as the MudButton StartIcon; the cancel and next icons below
    /// are used the same way.
    /// </summary>
    private const string PreviousIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>";
    private const string CancelIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
    private const string NextIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4l-1.41 1.41L16.17 11H4v2h12.17l-5.58 5.59L12 20l8-8z\"/>";

    /// <summary>
    /// May be null; in that case the grid renders with no buttons.
    /// </summary>
    [Parameter] public State State { get; set; }

    private async void Cancel()
    {
        bool? result = await DialogService.ShowMessageBox(
            T["Warning"],
            T["Confirmation.CancelOrder"],
            yesText: T["Yes"], cancelText: T["No"],
            options: new DialogOptions() { CloseButton = true });

        // Only an explicit yes, which is true, closes the flow; a false or null result leaves the
        // order open.
        if (result == true)
        {
            await Op(() => Facade.UserInterface.CloseFlow("CreateOrder", "Cancel"));
        }
    }

    private async void Next()
    {
        // A non-empty NextStepError is used as a localization key and shown as an error, and the
        // step does not move.
        if (State.NextStepError.HasContent())
        {
            await DialogService.ShowMessageBox(T["Error"], T[State.NextStepError], yesText: "OK",
                options: new DialogOptions() { CloseButton = true });
        }
        else
        {
            // The last layer is the active step and can block the move. Layers must not be empty,
            // because Last() throws on an empty sequence.
            var isProceedingAllowed =
                await State.Layers.Last().Step.OnActivatingNextStep(Facade);

            if (isProceedingAllowed)
            {
                await Op(() => Facade.UserInterface.NextStep());
            }
        }
    }

    private async void Previous()
    {
        // Same rule as Next: the active top step can block going back, and Layers must not be
        // empty.
        var isGoingBackAllowed = await State.Layers.Last().Step.OnActivatingPreviousStep(Facade);

        if (isGoingBackAllowed)
        {
            await Op(() => Facade.UserInterface.PreviousStep());
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n  :root {\r\n    --footer-height: 64px;\r\n  }\r\n</style>\r\n\r\n");
        builder.OpenComponent<MudGrid>(1);
        builder.AddComponentParameter(2, "Style", "height: var(--footer-height); margin-bottom: 2px");
        builder.AddComponentParameter(3, "Spacing", 2);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
        {
            // When step control is unsupported, the grid still renders but holds no items.
            if (State != null && State.SupportsStepControl())
            {
                // Button blocks: previous uses 5–19, separator 20, cancel 21–35, separator 36,
                // next 37–51, so their sequence numbers never overlap.
                AddFooterButton(grid, 5, Color.Default, Previous, PreviousIcon, !State.SupportsPreviousStep(), "Action.PreviousStep");
                grid.AddMarkupContent(20, "\r\n      ");
                // A null disabled value means the Disabled parameter is never set, so cancel keeps
                // MudButton's default state.
                AddFooterButton(grid, 21, Color.Default, Cancel, CancelIcon, null, "Action.CancelOrder");
                grid.AddMarkupContent(36, "\r\n      ");
                AddFooterButton(grid, 37, Color.Primary, Next, NextIcon, !State.SupportsNextStep(), "Action.NextStep");
            }
        }));
        builder.CloseComponent();
    }

    private void AddFooterButton(RenderTreeBuilder builder, int sequence, Color color, Action onClick, string icon, bool? disabled, string caption)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 4);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(sequence + 3);
            item.AddComponentParameter(sequence + 4, "Style", "height: 100%");
            item.AddComponentParameter(sequence + 5, "FullWidth", true);
            item.AddComponentParameter(sequence + 6, "Variant", Variant.Filled);
            item.AddComponentParameter(sequence + 7, "Color", color);
            // Passing this as the receiver makes the component re-render after the handler is
            // called.
            item.AddComponentParameter(sequence + 8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            item.AddComponentParameter(sequence + 9, "StartIcon", icon);
            // The parameter is only added when a value is given, so sequence + 10 can be skipped
            // while the later numbers stay fixed.
            if (disabled.HasValue)
            {
                item.AddComponentParameter(sequence + 10, "Disabled", disabled.Value);
            }
            item.AddComponentParameter(sequence + 11, "IconSize", (Size?)Size.Large);
            item.AddComponentParameter(sequence + 12, "Size", Size.Large);
            item.AddAttribute(sequence + 13, "ChildContent", (RenderFragment)(content =>
            {
                // The caption is a localization key that is resolved at render time.
                content.AddContent(sequence + 14, T[caption]);
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
