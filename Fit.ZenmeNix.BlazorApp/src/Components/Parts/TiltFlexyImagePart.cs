using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

/// <summary>
/// Renders a flexy image through SvgProviderPart in embedded mode with the grid overlay shown,
/// passing the image's loading state on so the part can reflect it.
/// </summary>
public class TiltFlexyImagePart : ComponentBase
{
    [Parameter]
    public FlexyImage FlexyImage { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<SvgProviderPart>(0);
        __builder.AddComponentParameter(1, "ShowGridOverlay", RuntimeHelpers.TypeCheck(true));
        // The cast to FlexyPageItem picks that type's GetSvgProvider; FlexyImage must not be null
        // when rendering, or this throws.
        __builder.AddComponentParameter(2, "SvgProvider", RuntimeHelpers.TypeCheck(((FlexyPageItem)FlexyImage).GetSvgProvider()));
        __builder.AddComponentParameter(3, "IsLoading", RuntimeHelpers.TypeCheck(FlexyImage.IsLoading));
        __builder.AddComponentParameter(4, "Embedded", RuntimeHelpers.TypeCheck(true));
        __builder.CloseComponent();
    }
}
