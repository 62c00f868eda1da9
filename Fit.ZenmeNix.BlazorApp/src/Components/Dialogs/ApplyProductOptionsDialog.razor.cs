/*
 * Lets the user pick product options in a modal dialog and returns the chosen values to whoever
 * opened it. OnInitialized copies Args.InitialProductOptions into a mutable dictionary. Each
 * render asks State.GetCombosFor for the option combinations that match the current picks, and
 * every selection writes straight back into that dictionary, so the next render recomputes the
 * combinations. Ok closes the dialog with a dictionary limited to Args.Options, and Cancel closes
 * it with a canceled result.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Fit.Base.Services;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public class ApplyProductOptionsDialog : OrderCreatorViewBase
{
    [Parameter]
    public ApplyProductOptionsStep.DialogParameters Args { get; set; }

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Working copy of the user's choices, keyed by option key. It starts from the initial options,
    /// and only the selects below change it.
    /// </summary>
    private Dictionary<string, string> currentOptions = new();

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // ToDictionary builds a new dictionary, so picks made in the dialog are kept apart from
        // Args.InitialProductOptions.
        currentOptions = Args.InitialProductOptions.ToDictionary();
    }

    /// <summary>
    /// Builds the result only from the keys listed in Args.Options, so other keys carried in the
    /// initial options are dropped. For example, initial {color, size, extra} with Options [color,
    /// size] returns just color and size. Every listed option must have an entry in currentOptions,
    /// or the indexer throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, string> GetResult()
    {
        Dictionary<string, string> result = new();

        foreach (string option in Args.Options)
        {
            result[option] = currentOptions[option];
        }

        return result;
    }

    /// <summary>
    /// Closes with a canceled result, so the caller receives no option values.
    /// </summary>
    private void OnCancel() => MudDialog.Cancel();

    private void OnConfirm() => MudDialog.Close(DialogResult.Ok(GetResult()));

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (RenderFragment)(__builder2 =>
        {
            // Without State only the option area is left empty; the Cancel and Ok buttons below
            // are still rendered.
            if (State != null)
            {
                __builder2.OpenElement(2, "div");
                __builder2.AddAttribute(3, "style", "min-width: 600px");
                __builder2.OpenComponent<DockPart>(4);
                __builder2.AddAttribute(5, "Top", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudStack>(6);
                    __builder3.AddAttribute(7, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        // Passes an immutable snapshot of the current picks, so the combinations
                        // reflect every selection made so far. This loop runs again on each
                        // render.
                        foreach (var combo in State.GetCombosFor(Args.Product, currentOptions.ToImmutableDictionary(), Args.Options))
                        {
                            // An option with only one possible value gets no select, and its entry
                            // in currentOptions is left as it is.
                            if (combo.OptionValues.Count > 1)
                            {
                                __builder4.OpenComponent<MudSelect<string>>(8);
                                __builder4.AddComponentParameter(9, "Label", (string)T[TranslationKeys.OptionLabel(combo.OptionKey)]);
                                __builder4.AddComponentParameter(10, "PopoverClass", "fixed");
                                __builder4.AddComponentParameter(11, "Value", combo.SelectedValue);
                                // The callback is created with this component as receiver, so
                                // after the value is stored the component re-renders and the
                                // combinations are recomputed against the new pick.
                                __builder4.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { currentOptions[combo.OptionKey] = value; }));
                                __builder4.AddComponentParameter(13, "Variant", Variant.Outlined);
                                __builder4.AddAttribute(14, "ChildContent", (RenderFragment)(__builder5 =>
                                {
                                    foreach (var option in combo.OptionValues)
                                    {
                                        __builder5.OpenComponent<MudSelectItem<string>>(15);
                                        __builder5.AddComponentParameter(16, "Value", option.Id);
                                        __builder5.AddAttribute(17, "ChildContent", (RenderFragment)(__builder6 =>
                                            __builder6.AddContent(18, T[TranslationKeys.OptionValueName(combo.OptionKey, option.Id, option.Title)])));
                                        __builder5.CloseComponent();
                                    }
                                }));
                                __builder4.CloseComponent();
                            }
                        }
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
        }));
        __builder.AddAttribute(19, "DialogActions", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<MudButton>(20);
            __builder2.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            __builder2.AddAttribute(22, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(23, T["Cancel"])));
            __builder2.CloseComponent();
            __builder2.OpenComponent<MudButton>(25);
            __builder2.AddComponentParameter(26, "Color", Color.Primary);
            __builder2.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirm));
            __builder2.AddAttribute(28, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(29, T["Ok"])));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
