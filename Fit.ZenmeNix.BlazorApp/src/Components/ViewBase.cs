/*
 * Base for the app's Blazor views: it injects the database context, dialog service, facade and
 * snackbar. Op runs a user operation through Dispatch wrapped in WithinWait. WithinWait shows a
 * progress dialog that cannot be closed only when the operation takes longer than 400 ms.
 */
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.Flazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components;

public class ViewBase : FlazorView
{
    [Inject]
    public IDatabaseContext DatabaseContext { get; set; } = null!;
    [Inject]
    public IDialogService DialogService { get; set; } = null!;
    [Inject]
    public AppFacade Facade { get; set; } = null!;
    [Inject]
    public MudBlazor.ISnackbar Snackbar { get; set; } = null!;

    public LanguageState LanguageState { get; set; } = null!;
    
    protected string GetImageSrc(string path)
    {
        // Escapes the whole path, slashes included: "a b/c.png" becomes
        // "/api/files/a%20b%2Fc.png".
        return "/api/files/" + Uri.EscapeDataString(path);
    }

    /// <summary>
    /// Use whenever possible for user operations e.g. button click handlers
    /// </summary>
    protected Task Op(Func<Task> task)
    {
        // task() is called inside the lambda, so the operation starts only when Dispatch invokes
        // it.
        return Dispatch(() => WithinWait(task()));
    }

    protected async Task WithinWait(Task task)
    {
        var delayTask = Task.Delay(400);
        var firstCompletedTask = await Task.WhenAny(task, delayTask);
        // The operation has not finished within 400 ms, so the wait dialog is shown.
        if(firstCompletedTask == delayTask)
        {
            // This changes a global MudBlazor default, so every dialog opened afterward also gets
            // no default focus.
            MudGlobal.DialogDefaults.DefaultFocus = DefaultFocus.None;
            var options = new DialogOptions { CloseOnEscapeKey = false, BackdropClick = false, CloseButton = false };
            var dialog = await DialogService.ShowAsync<ProgressDialog>(T["Wait"], options);
            try
            {
                // Keeps the dialog open at least 400 ms more, so it cannot vanish right after
                // appearing.
                await Task.WhenAll(task, Task.Delay(400));
            }
            finally
            {
                // Closes the dialog even if the task throws; the exception still reaches the
                // caller.
                DialogService.Close(dialog);
            }
        }
        else
        {
            await task;
        }
    }
}
