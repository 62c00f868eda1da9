/*
 * Dialog code-behind that tracks which panel type is active and, shortly after the first render,
 * marks itself ready and renders again.
 */
using System;
using System.Threading.Tasks;
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Blocks;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public partial class EditCompositionFlexyImageDialog : OrderCreatorViewBase
{
    private string activePanelType;

    private bool isReady = false;

    public async Task OnActivePanelTypeChanged(string value)
    {
        activePanelType = value;
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, so this handler can be
        // called from any thread.
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender) {
        if (firstRender) {
            // Only on the first render: after a 300 ms wait the ready flag is set and the current
            // panel type is re-applied, which triggers a fresh render.
            await Task.Delay(300);

            this.isReady = true;
            await this.OnActivePanelTypeChanged(this.activePanelType);
        }
    }
}
