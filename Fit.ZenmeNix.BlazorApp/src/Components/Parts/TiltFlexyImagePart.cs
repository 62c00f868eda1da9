/*
 * Shows a FlexyImage through SvgProviderPart in embedded mode with the grid overlay on, passing
 * along the image's loading flag.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public class TiltFlexyImagePart : ComponentBase
{
    [Parameter]
    public FlexyImage FlexyImage { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SvgProviderPart>(0);
        __builder.AddComponentParameter(1, "ShowGridOverlay", true);
        // FlexyImage must be set before the first render, because its provider and loading flag
        // are read on every render.
        __builder.AddComponentParameter(2, "SvgProvider", FlexyImage.GetSvgProvider());
        __builder.AddComponentParameter(3, "IsLoading", FlexyImage.IsLoading);
        __builder.AddComponentParameter(4, "Embedded", true);
        __builder.CloseComponent();
    }
}
