/*
 * Renders a tilt-angle editor in the Top slot of a DockPart. A SingleCorrectionPart shows the
 * current image's correction tilt angle and writes a new value back through the inherited
 * ModifyFlexyImage. A button below it, aligned to the end of its stack, sets the angle to zero
 * through ModifyFlexyImageCorrection instead. Nothing renders while State is null.
 */
using System;
using System.Threading.Tasks;
using Fit.Base.Services;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

public class EditTiltTab : OrderCreatorViewBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (State != null)
        {
            __builder.OpenComponent<DockPart>(0);
            __builder.AddAttribute(1, "Top", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<MudBlazor.MudStack>(2);
                __builder2.AddComponentParameter(3, "Style", "width: 100%");
                __builder2.AddAttribute(4, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<SingleCorrectionPart>(5);
                    __builder3.AddComponentParameter(6, "Text", T["Correction.TiltAngle"]);
                    // The current image is looked up again on every render, so this value is never
                    // cached between renders and shows the angle as it is at render time.
                    __builder3.AddComponentParameter(7, "Value", State.GetCurrentFlexyImage().Correction.TiltAngle);
                    // The lambda captures the value coming from the part and assigns it to the
                    // image's tilt angle; awaiting ModifyFlexyImage means the part's OnSet task
                    // completes only after that modification has finished.
                    __builder3.AddComponentParameter(8, "OnSet", (Func<double, Task>)(async value => await ModifyFlexyImage(_ => _.Correction.TiltAngle = value)));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(9, "\r\n        ");
                    __builder3.OpenComponent<MudBlazor.MudStack>(10);
                    __builder3.AddComponentParameter(11, "AlignItems", global::MudBlazor.AlignItems.End);
                    __builder3.AddAttribute(12, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<MudBlazor.MudButton>(13);
                        // Reset assigns zero directly through the correction-level helper rather
                        // than going through the SingleCorrectionPart, so it does not depend on
                        // the part's input.
                        __builder4.AddComponentParameter(14, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ModifyFlexyImageCorrection(x => x.TiltAngle = 0)));
                        __builder4.AddAttribute(15, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.AddContent(16, T["Correction.Reset"]);
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
