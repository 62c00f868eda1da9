/*
 * Shows the given MessageBox as a MudBlazor dialog once, after the first render, and passes the
 * answer to whoever awaits TaskCompletionSource.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public class MessageBoxView : ViewBase
{
  [Parameter] public MessageBox MessageBox { get; set; } = null!;
  [Parameter] public TaskCompletionSource<bool?> TaskCompletionSource { get; set; } = null!;

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (firstRender)
    {
      // The answer is null when the dialog is cancelled or closed.
      var result = await this.DialogService.ShowMessageBox(this.MessageBox.Title, (MarkupString)this.MessageBox.Message, this.MessageBox.YesText, this.MessageBox.NoText, this.MessageBox.CancelText, new DialogOptions { CloseButton = true });

      // NOTE: perchè nel caso di errore mi rimane in previous step
      await this.Facade.UserInterface.PreviousStep();

      // Set after PreviousStep, so the caller resumes with the step undone.
      this.TaskCompletionSource.SetResult(result);      
    }
  }
}
