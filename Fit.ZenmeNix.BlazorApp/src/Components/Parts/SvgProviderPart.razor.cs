/*
 * Renders SVG from an ISvgProvider at the pixel size of its container. After the first render, it
 * passes a reference to itself to the JavaScript function observeElementSize, so size reports can
 * reach OnSizeChanged. In async mode, each parameter set or size change starts a background
 * rendering whose result is stored and redrawn on the component's dispatcher. Dispose releases the
 * JavaScript reference.
 */
using Fit.Base.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public partial class SvgProviderPart : IDisposable
{
    /// <summary>
    /// Each instance gets a unique element id, so several parts on one page are observed
    /// separately.
    /// </summary>
    private readonly string divName = "div" + Guid.NewGuid().ToString("N");
    private DotNetObjectReference<SvgProviderPart>? objectReference;
    /// <summary>
    /// Holds the last async result; it stays null until the first background rendering finishes.
    /// </summary>
    private MarkupString? svgContent = null;

    public int ActualHeight { get; set; }
    public int ActualWidth { get; set; }

    [Parameter]
    public bool Embedded { get; set; }

    [Parameter]
    public bool GetAsync { get; set; }

    [Parameter]
    public bool IsLoading { get; set; }

    [Parameter]
    public bool ShowBorder { get; set; }

    [Parameter]
    public bool ShowGridOverlay { get; set; }

    [Parameter]
    public ISvgProvider? SvgProvider { get; set; }

    [JSInvokable]
    public async Task OnSizeChanged(double width, double height)
    {
        // Sizes are truncated to whole pixels, so any dimension under 1 becomes 0 and blocks async
        // updates.
        ActualWidth = (int)width;
        ActualHeight = (int)height;

        if (GetAsync)
        {
            EnqueueSvgUpdate();
        }

        // Synchronous mode renders the SVG inline during render, so only a re-render is needed.
        // In async mode the re-render shows the SVG already made again once a hidden part (size
        // 0, drawn empty) is shown, as an update that gives the same SVG skips its re-render.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        objectReference?.Dispose();
        objectReference = null;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The reference is created only after the first render, once the element exists to
            // observe. It is kept so that Dispose can release it.
            objectReference = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeVoidAsync("observeElementSize", divName, objectReference);
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // Every parameter change tries an update. Until the first size report, both sizes are 0
        // and nothing starts.
        EnqueueSvgUpdate();
    }

    private string GetAdditionalClasses()
    {
        string clazz = "";

        if (ShowGridOverlay)
        {
            clazz += " grid-overlay";
        }

        if (ShowBorder)
        {
            clazz += " svg-border";
        }

        return clazz;
    }

    private void EnqueueSvgUpdate()
    {
        // All four conditions must hold. A zero size, as with a hidden container, skips the
        // provider call entirely.
        if (SvgProvider != null && ActualWidth > 0 && ActualHeight > 0 && GetAsync)
        {
            _ = Task.Run(async () =>
            {
                MarkupString newSvg = SvgProvider.GetSvg(new(ActualWidth, ActualHeight));

                // Output identical to the stored SVG skips both the state change and the
                // re-render.
                if (svgContent.HasValue && newSvg.ToString() == svgContent.Value.ToString())
                    return;

                // The background task hands the field change and StateHasChanged to the
                // component's dispatcher, because rendering must run there.
                await InvokeAsync(() =>
                {
                    svgContent = newSvg;
                    StateHasChanged();
                });
            });
        }
    }
}
