/*
 * Opens a dialog described by DialogStep arguments once, after the first render. It finds the
 * dialog component type by name among the loaded assemblies and shows it with the given title and
 * optional parameters. On confirmation it awaits OnConfirm with the dialog's data, and then
 * returns to the previous step whether the dialog was confirmed or cancelled.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.Flazor;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public class DialogView : ViewBase
{
    [Parameter]
    public DialogStep.DialogArgs? Args { get; set; }

    // ------------------------------------------------------------------------
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Limiting this to the first render keeps later re-renders from opening the dialog again.
        if (firstRender)
        {
            // The first type whose simple name matches case-insensitively is used, so a name
            // shared by several namespaces resolves to whichever type is found first.
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes())
                .FirstOrDefault(x => x.Name.SafeEquals(Args!.TypeName, StringComparison.OrdinalIgnoreCase));

            var parameters = new DialogParameters();

            if (Args!.Parameters != null)
            {
                // All parameters travel together under the single key "Args", and only when they
                // are present.
                parameters["Args"] = Args.Parameters;
            }

            var d = await DialogService.ShowAsync(type, Args!.Title, parameters,
                new DialogOptions()
                {
                    FullWidth = Args.FullWidth,
                    BackdropClick = true,
                    CloseOnEscapeKey = true,
                    // No maximum: a full-width dialog spans the page, the others fit their content.
                    MaxWidth = MaxWidth.False,
                    CloseButton = true
                });

            var response = await d.Result;
            if (!response!.Canceled && Args.OnConfirm != null)
            {
                await Args.OnConfirm(response?.Data);
            }

            // The step goes back after OnConfirm has completed, and also after cancellation.
            await Facade.UserInterface.PreviousStep();
        }
    }
}
