/*
 * Renders a text-entry step as a centered full-view layout titled from Args.Title, holding one
 * outlined MudTextField whose value changes are sent to Args.OnSet with the Facade. Until State is
 * set, only an empty layout is drawn.
 */
using Fit.Base.Services;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public class SetTextView : OrderCreatorViewBase
{
    [Parameter] public SetTextStep.SetTextArgs Args { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (State != null)
        {
            builder.OpenComponent<FullViewLayout>(0);
            // Args.Title is cast to TranslationRequest so the T indexer can translate it.
            builder.AddComponentParameter(1, "Title", T[(TranslationRequest)Args.Title]);
            builder.AddComponentParameter(2, "Centered", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(4);
                content.AddComponentParameter(5, "Variant", Variant.Outlined);
                content.AddComponentParameter(6, "Lines", Args.Lines);
                content.AddComponentParameter(7, "AutoFocus", true);
                // Because Immediate is set below, ValueChanged fires as the user types rather than
                // when the field loses focus, so Args.OnSet receives each intermediate value.
                content.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Args.OnSet(Facade, value)));
                content.AddComponentParameter(9, "Counter", Args.Counter);
                // With no Counter set, MaxLength is not passed, so MudTextField keeps its own
                // default.
                if (Args.Counter is int maxLength)
                {
                    content.AddComponentParameter(10, "MaxLength", maxLength);
                }
                content.AddComponentParameter(11, "Immediate", true);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<FullViewLayout>(12);
        builder.CloseComponent();
    }
}
