/*
 * Asks the host for a directory through a host message and pushes a chosen, non-empty path back to
 * the parent through two-way binding.
 */
using Fit.Base.Utils;
using static Fit.ZenmeNix.Shared.HostMessages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public partial class SelectDirectoryPart
{
    [Parameter] public string Label { get; set; } = null!;
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    private async Task OnAdornmentClick()
    {
        // Send produces a task whose result is the reply task, hence the double await; a reply of
        // any other type is ignored.
        object? response = await await Facade.HostMessageManager.Send(JSRuntime, new SelectDirectory());

        if (response is SelectDirectory.Response r)
        {

            // An empty selection leaves Value unchanged and raises no ValueChanged.
            if (r.SelectedDirectory.HasContent())
            {
                Value = r.SelectedDirectory;
                await ValueChanged.InvokeAsync(Value);
            }
        }
    }
}
