/*
 * Dialog for entering text that either cancels or closes with the entered text.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public partial class TextFieldDialog : ViewBase
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }

    [Parameter]
    public string TextValue { get; set; }

    [Parameter]
    public int Lines { get; set; } = 1;

    #region Actions

    void OnCancel()
    {
        MudDialog.Cancel();
    }

    void OnConfirm()
    {
        // Hands TextValue back as the Ok result to the code awaiting this dialog.
        MudDialog.Close(DialogResult.Ok(TextValue));
    }

    #endregion
}
