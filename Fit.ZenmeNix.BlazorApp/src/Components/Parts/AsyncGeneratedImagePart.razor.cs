/*
 * Shows an image that an AsyncImageGenerator builds for the pixel size of its own div. After the
 * first render, the component passes its div id and a .NET reference to the script function
 * observeElementSize. Reported sizes arrive through OnSizeChanged and force a render. At each
 * size, a hidden img loads the URL behind a skeleton, and its onload handler swaps in the visible
 * image. ShouldRender and OnAfterRender share the flags forceRender and keepRenewalId and the
 * lastKey value, so a render goes through only when forced, when there is no State, or when
 * State.Refresh holds a new value for the current image id.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Fit.Base.Utils;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudExtensions;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public class AsyncGeneratedImagePart:ViewBase
{
    /// <summary>
    /// Holds "div" plus 32 hex digits, unique per instance, so observeElementSize can find this
    /// component's outer div by id.
    /// </summary>
    private string divName = $"div{Guid.NewGuid().ToString("N")}";
    private DotNetObjectReference<AsyncGeneratedImagePart>? objectReference;
    
    public int ActualHeight { get; set; }
    public int ActualWidth { get; set; }

    /// <summary>
    /// Sizes are cut toward zero, so 120.7 × 80.2 becomes 120 × 80. forceRender makes the next
    /// ShouldRender pass no matter what State.Refresh holds.
    /// </summary>
    [JSInvokable]
    public async Task OnSizeChanged(double width, double height)
    {
        ActualWidth = (int)width;
        ActualHeight = (int)height;
        forceRender = true;
        await InvokeAsync(StateHasChanged);
    }
    
    [Parameter]
    public AsyncImageGenerator? Generator { get; set; }
    public DynamicImageState? State { get; set; }
    

    /// <summary>
    /// Set on init, on a size change and on image load, and cleared after every render.
    /// </summary>
    private bool forceRender = false;
    private string renewalId { get; set; } = IdGenerator.GenerateId();
    private bool isLoading { get; set; } = true;
    private bool imageLoaded=false;
    /// <summary>
    /// Lasts for one render only, the one that OnImageLoaded triggers, and OnAfterRender clears it.
    /// </summary>
    private bool keepRenewalId = false;

    /// <summary>
    /// Holds the State.Refresh value for the current image id as seen at the last render, and
    /// ShouldRender compares against it.
    /// </summary>
    private string? lastKey = null;

    protected override void OnAfterRender(bool firstRender)
    {
        if (State != null)
        {
            // Records the refresh value at the current size, so later render checks are skipped
            // until that entry changes.
            var imgId = Generator.GetImageId(new AsyncImageGenerator.ImageArgs(ActualWidth, ActualHeight));
            if (State.Refresh.ContainsKey(imgId))
            {
                lastKey = State.Refresh[imgId];
            }
        }

        // Both flags are cleared here so they count only for the render that just finished.
        forceRender = false; 
        keepRenewalId = false;

        base.OnAfterRender(firstRender);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            objectReference = DotNetObjectReference.Create(this);
            // The reference created here lives until OnDispose disposes it.
            await JSRuntime.InvokeVoidAsync("observeElementSize", divName, objectReference);
        }
    }

    protected override void OnDispose()
    {
        objectReference?.Dispose();
        objectReference = null;
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        forceRender = true;
        StateHasChanged();
    }

    protected override bool ShouldRender()
    {
        // A new value on every render check changes the image URL, so the browser fetches the
        // image again whenever a render goes through, except the render showing the loaded image.
        if (!keepRenewalId)
        {
            renewalId = Guid.NewGuid().ToString();
        }
        if (forceRender)
        {
            return true;
        }
        
        if (State != null)
        {
            var imgId = Generator.GetImageId(new AsyncImageGenerator.ImageArgs(ActualWidth, ActualHeight));
            if (State.Refresh.ContainsKey(imgId))
            {
                // Renders only when the entry has changed. For example, "a" followed by "a" is
                // skipped, and "a" followed by "b" renders. An image id with no entry always
                // renders.
                return State.Refresh[imgId] != lastKey;
            }

            return true;
        }

        return base.ShouldRender();
    }

    /// <summary>
    /// Runs as the hidden img's onload handler. The flags make the next render show the visible
    /// image with the same renewalId as the src that just loaded.
    /// </summary>
    private async void OnImageLoaded()
    {
        imageLoaded = true;
        forceRender = true;
        keepRenewalId = true;
        isLoading = false;
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", divName);
        builder.AddAttribute(2, "class", "c-fill");
        // Until a positive height is reported, only the empty measured div is rendered.
        if (ActualHeight > 0 && Generator != null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", $"width: {ActualWidth}px; height: {ActualHeight}px; position: relative");
            builder.OpenComponent<MudLoading>(5);
            builder.AddComponentParameter(6, "Loading", isLoading);
            builder.AddComponentParameter(7, "Overlap", true);
            builder.AddComponentParameter(8, "LoaderType", LoaderType.Circular);
            builder.AddComponentParameter(9, "Darken", false);
            builder.AddComponentParameter(10, "Color", Color.Primary);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
            {
                // Built inside the fragment, so each render picks up the renewalId that
                // ShouldRender has just chosen.
                var src = Generator.GetUrl(new AsyncImageGenerator.ImageArgs(ActualWidth, ActualHeight)) + "&v=" + renewalId;
                content.OpenElement(12, "div");
                content.AddAttribute(13, "style", $"width: {ActualWidth}px; height: {ActualHeight}px; display: grid; place-items: center;");
                content.AddAttribute(14, "class", "svg-provider-grid relative");
                // imageLoaded is never reset in this class. Once it is true, every later render
                // shows the visible img with no onload handler and no skeleton.
                if (imageLoaded)
                {
                    content.OpenElement(15, "img");
                    content.AddAttribute(16, "src", src);
                    content.CloseElement();
                }
                else
                {
                    // The hidden img fetches the URL in the background while the skeleton is
                    // shown, and its load event calls OnImageLoaded.
                    content.OpenElement(17, "img");
                    content.AddAttribute(18, "src", src);
                    content.AddAttribute(19, "onload", EventCallback.Factory.Create<ProgressEventArgs>(this, OnImageLoaded));
                    content.AddAttribute(20, "style", "display: none");
                    content.CloseElement();
                    content.AddMarkupContent(21, "\r\n            ");
                    content.OpenComponent<MudSkeleton>(22);
                    content.AddComponentParameter(23, "SkeletonType", SkeletonType.Rectangle);
                    content.AddComponentParameter(24, "Animation", Animation.Wave);
                    content.CloseComponent();
                }
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
