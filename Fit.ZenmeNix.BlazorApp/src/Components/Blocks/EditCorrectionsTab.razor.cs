/*
 * Renders an image-correction editor for the current image held in State, with every control bound
 * to that image's Correction values. A dock layout holds three collapsible panels in its center
 * area: colour (R, G, B, saturation, temperature), light (brightness, contrast, gamma, highlights,
 * shadows) and details (sharpness). A single reset-all button sits in its bottom area. Each slider
 * reads its value from State.GetCurrentFlexyImage().Correction and writes back through
 * ModifyFlexyImage with an action that sets one property. Each panel's reset button, and the
 * bottom one, go through ModifyFlexyImageCorrection and call a reset method on the correction
 * object.
 */
using Fit.Base.Services;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

/// <summary>
/// Subclasses OrderCreatorViewBase and relies on it for State, T, ModifyFlexyImage and
/// ModifyFlexyImageCorrection. It defines no fields of its own, so all data shown here is read from
/// State each time the tree is built.
/// </summary>
public class EditCorrectionsTab : OrderCreatorViewBase
{
    /// <summary>
    /// Builds the whole UI by hand with RenderTreeBuilder. Each integer passed first is a sequence
    /// number that Blazor's diffing uses to match frames between renders. The numbers must stay
    /// fixed for a given position and rise through the method, so new frames need fresh numbers
    /// rather than a renumbering of existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // When State is null nothing at all is emitted, not even the dock, because every control
        // below dereferences State.
        if (State != null)
        {
            // DockPart takes two RenderFragment parameters, Center and Bottom, so the scrolling
            // panels and the reset-all button are laid out separately.
            __builder.OpenComponent<DockPart
                >(0);
            // The Center content is a delegate that DockPart invokes when it renders, so the State
            // reads inside it happen then, not at this point in the method.
            __builder.AddAttribute(1, "Center", (RenderFragment)((RenderTreeBuilder __builder2) => {
                __builder2.OpenComponent<MudStack
                    >(2);
                // The c-full class is applied to the stack, the wrapping div and the panels
                // container alike, so all three layers carry the same sizing class.
                __builder2.AddComponentParameter(3, "Class", "c-full");
                __builder2.AddAttribute(4, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                    __builder3.OpenElement(5, "div");
                    __builder3.AddAttribute(6, "class", "c-full");
                    // Elevation 0 and Outlined false give the three panels a flat look. Their
                    // order here (colour, light, details) is the on-screen order.
                    __builder3.OpenComponent<MudExpansionPanels
                        >(7);
                    __builder3.AddComponentParameter(8, "Elevation", 0);
                    __builder3.AddComponentParameter(9, "Class", "c-full");
                    __builder3.AddComponentParameter(10, "Outlined", false);
                    __builder3.AddAttribute(11, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                        __builder4.OpenComponent<MudExpansionPanel
                            >(12);
                        // Each panel's Text is looked up through T with a key cast to
                        // TranslationRequest. The same pattern supplies every slider label and
                        // button caption in this method.
                        __builder4.AddComponentParameter(13, "Text", T[(TranslationRequest)"Correction.Color"]);
                        // The Icon parameter receives raw SVG path markup as a string. The Replace
                        // call rewrites one substring of it each time this line runs, before the
                        // panel receives it.
                        __builder4.AddComponentParameter(14, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 22C6.49 22 2 17.51 2 12S6.49 2 12 2s10 4.04 10 9c0 3.31-2.69 6-6 6h-1.77c-.28 0-.5.22-.5.5 0 .12.05.23.13.33.41.47.64 1.06.64 1.67 0 1.38-1.12 2.5-2.5 2.5zm0-18c-4.41 0-8 3.59-8 8s3.59 8 8 8c.28 0 .5-.22.5-.5 0-.16-.08-.28-.14-.35-.41-.46-.63-1.05-.63-1.65 0-1.38 1.12-2.5 2.5-2.5H16c2.21 0 4-1.790 4-4 0-3.86-3.59-7-8-7z\"/><circle cx=\"6.5\" cy=\"11.5\" r=\"1.5\"/><circle cx=\"9.5\" cy=\"7.5\" r=\"1.5\"/><circle cx=\"14.5\" cy=\"7.5\" r=\"1.5\"/><circle cx=\"17.5\" cy=\"11.5\" r=\"1.5\"/>".Replace("1.790 4", "1.79 4"));
                        __builder4.AddAttribute(15, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) => {
                            __builder5.OpenComponent<MudStack
                                >(16);
                            __builder5.AddAttribute(17, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder6) => {
                                // SingleCorrectionPart is a reusable slider-like part that takes a
                                // label, a current Value and an OnSet callback. The colour, light
                                // and details panels together hold eleven of them.
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(18);
                                __builder6.AddComponentParameter(19, "Text", T[(TranslationRequest)"Correction.R"]);
                                // Value is read from the image's Correction on every render rather
                                // than kept in a field. Whatever ModifyFlexyImage leaves on the
                                // image is what the part shows the next time this fragment runs.
                                // GetCurrentFlexyImage is called again for each slider, not
                                // cached.
                                __builder6.AddComponentParameter(20, "Value", State.GetCurrentFlexyImage().Correction.R);
                                // OnSet is a plain Func<double, Task>, not an EventCallback, so
                                // this component is not named as a receiver. Any re-render after a
                                // change depends on SingleCorrectionPart or on ModifyFlexyImage.
                                __builder6.AddComponentParameter(21, "OnSet", (Func<double, Task>)(async (double value) => {
                                    // The incoming value is captured by the inner action, and
                                    // ModifyFlexyImage supplies the FlexyImage it runs against.
                                    // For example, a value of 12.5 leads to x.Correction.R = 12.5
                                    // on that image.
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.R = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                // These markup frames hold only the whitespace between sibling
                                // components. They take up their own sequence numbers but render
                                // no visible element.
                                __builder6.AddMarkupContent(22, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(23);
                                __builder6.AddComponentParameter(24, "Text", T[(TranslationRequest)"Correction.G"]);
                                // Same read-then-write pattern as R, but bound to Correction.G.
                                // Only the property name and the translation key differ from the R
                                // slider.
                                __builder6.AddComponentParameter(25, "Value", State.GetCurrentFlexyImage().Correction.G);
                                __builder6.AddComponentParameter(26, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.G = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(27, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(28);
                                __builder6.AddComponentParameter(29, "Text", T[(TranslationRequest)"Correction.B"]);
                                // Bound to Correction.B, finishing the three channel sliders
                                // before saturation and temperature.
                                __builder6.AddComponentParameter(30, "Value", State.GetCurrentFlexyImage().Correction.B);
                                __builder6.AddComponentParameter(31, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.B = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(32, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(33);
                                __builder6.AddComponentParameter(34, "Text", T[(TranslationRequest)"Correction.Saturation"]);
                                // Saturation lives in the colour panel, so the colour reset button
                                // further down is the one that sits beside it.
                                __builder6.AddComponentParameter(35, "Value", State.GetCurrentFlexyImage().Correction.Saturation);
                                __builder6.AddComponentParameter(36, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Saturation = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(37, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(38);
                                __builder6.AddComponentParameter(39, "Text", T[(TranslationRequest)"Correction.Temperature"]);
                                // Temperature is the last colour slider. Like R, G, B and
                                // saturation it passes no Min or Max, so SingleCorrectionPart's
                                // own defaults apply.
                                __builder6.AddComponentParameter(40, "Value", State.GetCurrentFlexyImage().Correction.Temperature);
                                __builder6.AddComponentParameter(41, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Temperature = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(42, "\r\n                ");
                                __builder6.OpenComponent<MudStack
                                    >(43);
                                // AlignItems.End pushes the panel's reset button to the end edge
                                // of its own small stack, apart from the sliders above it.
                                __builder6.AddComponentParameter(44, "AlignItems", (MudBlazor.AlignItems?)MudBlazor.AlignItems.End);
                                __builder6.AddAttribute(45, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder7) => {
                                    __builder7.OpenComponent<MudButton
                                        >(46);
                                    // Reset buttons use ModifyFlexyImageCorrection, which hands
                                    // over the correction object itself rather than the whole
                                    // image, and call ResetColor on it. Passing this to
                                    // EventCallback.Factory.Create makes this component the
                                    // receiver of the click.
                                    __builder7.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)(async () => {
                                        await ModifyFlexyImageCorrection(new Action<FlexyImageCorrection>((FlexyImageCorrection x) => {
                                            x.ResetColor();
                                        }));
                                    })));
                                    __builder7.AddAttribute(48, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder8) => {
                                        // The caption uses the same Correction.Reset key as the
                                        // light and details panels' buttons.
                                        __builder8.AddContent(49, T[(TranslationRequest)"Correction.Reset"]);
                                    }));
                                    __builder7.CloseComponent();
                                }));
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(50, "\r\n            ");
                        // A divider separates each pair of neighbouring panels. There are two,
                        // between colour and light and between light and details.
                        __builder4.OpenComponent<MudDivider
                            >(51);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(52, "\r\n            ");
                        __builder4.OpenComponent<MudExpansionPanel
                            >(53);
                        // The light panel follows the same structure as the colour panel: a stack
                        // of sliders, then an end-aligned reset button.
                        __builder4.AddComponentParameter(54, "Text", T[(TranslationRequest)"Correction.Light"]);
                        // Another raw SVG markup string for the panel icon, passed as it stands
                        // without any Replace.
                        __builder4.AddComponentParameter(55, "Icon", "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,9c1.65,0,3,1.35,3,3s-1.35,3-3,3s-3-1.35-3-3S10.35,9,12,9 M12,7c-2.76,0-5,2.24-5,5s2.24,5,5,5s5-2.24,5-5 S14.76,7,12,7L12,7z M2,13l2,0c0.55,0,1-0.45,1-1s-0.45-1-1-1l-2,0c-0.55,0-1,0.45-1,1S1.45,13,2,13z M20,13l2,0c0.55,0,1-0.45,1-1 s-0.45-1-1-1l-2,0c-0.55,0-1,0.45-1,1S19.45,13,20,13z M11,2v2c0,0.55,0.45,1,1,1s1-0.45,1-1V2c0-0.55-0.45-1-1-1S11,1.45,11,2z M11,20v2c0,0.55,0.45,1,1,1s1-0.45,1-1v-2c0-0.55-0.45-1-1-1C11.45,19,11,19.45,11,20z M5.99,4.58c-0.39-0.39-1.03-0.39-1.41,0 c-0.39,0.39-0.39,1.03,0,1.41l1.06,1.06c0.39,0.39,1.03,0.39,1.41,0s0.39-1.03,0-1.41L5.99,4.58z M18.36,16.95 c-0.39-0.39-1.03-0.39-1.41,0c-0.39,0.39-0.39,1.03,0,1.41l1.06,1.06c0.39,0.39,1.03,0.39,1.41,0c0.39-0.39,0.39-1.03,0-1.41 L18.36,16.95z M19.42,5.99c0.39-0.39,0.39-1.03,0-1.41c-0.39-0.39-1.03-0.39-1.41,0l-1.06,1.06c-0.39,0.39-0.39,1.03,0,1.41 s1.03,0.39,1.41,0L19.42,5.99z M7.05,18.36c0.39-0.39,0.39-1.03,0-1.41c-0.39-0.39-1.03-0.39-1.41,0l-1.06,1.06 c-0.39,0.39-0.39,1.03,0,1.41s1.03,0.39,1.41,0L7.05,18.36z\"/>");
                        __builder4.AddAttribute(56, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) => {
                            __builder5.OpenComponent<MudStack
                                >(57);
                            __builder5.AddAttribute(58, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder6) => {
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(59);
                                __builder6.AddComponentParameter(60, "Text", T[(TranslationRequest)"Correction.Brightness"]);
                                // Brightness, contrast and gamma, like the colour sliders, pass no
                                // Min or Max.
                                __builder6.AddComponentParameter(61, "Value", State.GetCurrentFlexyImage().Correction.Brightness);
                                __builder6.AddComponentParameter(62, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Brightness = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(63, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(64);
                                __builder6.AddComponentParameter(65, "Text", T[(TranslationRequest)"Correction.Contrast"]);
                                __builder6.AddComponentParameter(66, "Value", State.GetCurrentFlexyImage().Correction.Contrast);
                                __builder6.AddComponentParameter(67, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Contrast = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(68, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(69);
                                __builder6.AddComponentParameter(70, "Text", T[(TranslationRequest)"Correction.Gamma"]);
                                __builder6.AddComponentParameter(71, "Value", State.GetCurrentFlexyImage().Correction.Gamma);
                                __builder6.AddComponentParameter(72, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Gamma = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(73, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(74);
                                __builder6.AddComponentParameter(75, "Text", T[(TranslationRequest)"Correction.Highlights"]);
                                __builder6.AddComponentParameter(76, "Value", State.GetCurrentFlexyImage().Correction.Highlights);
                                __builder6.AddComponentParameter(77, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Highlights = value;
                                    }));
                                }));
                                // Highlights is limited to 0.0 to 100.0. Only this slider and
                                // Shadows pass explicit bounds in this method.
                                __builder6.AddComponentParameter(78, "Min", 0.0);
                                __builder6.AddComponentParameter(79, "Max", 100.0);
                                // CloseComponent must come after the Min and Max frames.
                                // Parameters added after closing would attach to the wrong frame.
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(80, "\r\n                ");
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(81);
                                __builder6.AddComponentParameter(82, "Text", T[(TranslationRequest)"Correction.Shadows"]);
                                __builder6.AddComponentParameter(83, "Value", State.GetCurrentFlexyImage().Correction.Shadows);
                                __builder6.AddComponentParameter(84, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Shadows = value;
                                    }));
                                }));
                                // Shadows gets the same 0.0 to 100.0 range as Highlights, again
                                // added after OnSet and before the component is closed.
                                __builder6.AddComponentParameter(85, "Min", 0.0);
                                __builder6.AddComponentParameter(86, "Max", 100.0);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(87, "\r\n                ");
                                __builder6.OpenComponent<MudStack
                                    >(88);
                                __builder6.AddComponentParameter(89, "AlignItems", (MudBlazor.AlignItems?)MudBlazor.AlignItems.End);
                                __builder6.AddAttribute(90, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder7) => {
                                    __builder7.OpenComponent<MudButton
                                        >(91);
                                    // The light panel's button calls ResetLight on the correction,
                                    // through the same receiver-based callback as the colour
                                    // reset.
                                    __builder7.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)(async () => {
                                        await ModifyFlexyImageCorrection(new Action<FlexyImageCorrection>((FlexyImageCorrection x) => {
                                            x.ResetLight();
                                        }));
                                    })));
                                    __builder7.AddAttribute(93, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder8) => {
                                        __builder8.AddContent(94, T[(TranslationRequest)"Correction.Reset"]);
                                    }));
                                    __builder7.CloseComponent();
                                }));
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(95, "\r\n            ");
                        __builder4.OpenComponent<MudDivider
                            >(96);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(97, "\r\n            ");
                        __builder4.OpenComponent<MudExpansionPanel
                            >(98);
                        // The details panel holds a single slider plus its reset button.
                        __builder4.AddComponentParameter(99, "Text", T[(TranslationRequest)"Correction.Details"]);
                        __builder4.AddComponentParameter(100, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 13c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm0 4c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm0-8c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm-3 .5c-.28 0-.5.22-.5.5s.22.5.5.5.5-.22.5-.5-.22-.5-.5-.5zM6 5c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm15 5.5c.28 0 .5-.22.5-.5s-.22-.5-.5-.5-.5.22-.5.5.22.5.5.5zM14 7c.55 0 1-.45 1-1s-.45-1-1-1-1 .45-1 1 .45 1 1 1zm0-3.5c.28 0 .5-.22.5-.5s-.22-.5-.5-.5-.5.22-.5.5.22.5.5.5zm-11 10c-.28 0-.5.22-.5.5s.22.5.5.5.5-.22.5-.5-.22-.5-.5-.5zm7 7c-.28 0-.5.22-.5.5s.22.5.5.5.5-.22.5-.5-.22-.5-.5-.5zm0-17c.28 0 .5-.22.5-.5s-.22-.5-.5-.5-.5.22-.5.5.22.5.5.5zM10 7c.55 0 1-.45 1-1s-.45-1-1-1-1 .45-1 1 .45 1 1 1zm0 5.5c-.83 0-1.5.67-1.5 1.5s.67 1.5 1.5 1.5 1.5-.67 1.5-1.5-.67-1.5-1.5-1.5zm8 .5c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm0 4c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm0-8c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm0-4c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm3 8.5c-.28 0-.5.22-.5.5s.22.5.5.5.5-.22.5-.5-.22-.5-.5-.5zM14 17c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm0 3.5c-.28 0-.5.22-.5.5s.22.5.5.5.5-.22.5-.5-.22-.5-.5-.5zm-4-12c-.83 0-1.5.67-1.5 1.5s.67 1.5 1.5 1.5 1.5-.67 1.5-1.5-.67-1.5-1.5-1.5zm0 8.5c-.55 0-1 .45-1 1s.45 1 1 1 1-.45 1-1-.45-1-1-1zm4-4.5c-.83 0-1.5.67-1.5 1.5s.67 1.5 1.5 1.5 1.5-.67 1.5-1.5-.67-1.5-1.5-1.5zm0-4c-.83 0-1.5.67-1.5 1.5s.67 1.5 1.5 1.5 1.5-.67 1.5-1.5-.67-1.5-1.5-1.5z\"/>");
                        __builder4.AddAttribute(101, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) => {
                            __builder5.OpenComponent<MudStack
                                >(102);
                            __builder5.AddAttribute(103, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder6) => {
                                __builder6.OpenComponent<SingleCorrectionPart
                                    >(104);
                                __builder6.AddComponentParameter(105, "Text", T[(TranslationRequest)"Correction.Sharpness"]);
                                // Sharpness is the only value in this panel and passes no explicit
                                // range.
                                __builder6.AddComponentParameter(106, "Value", State.GetCurrentFlexyImage().Correction.Sharpness);
                                __builder6.AddComponentParameter(107, "OnSet", (Func<double, Task>)(async (double value) => {
                                    await ModifyFlexyImage(new Action<FlexyImage>((FlexyImage x) => {
                                        x.Correction.Sharpness = value;
                                    }));
                                }));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(108, "\r\n                ");
                                __builder6.OpenComponent<MudStack
                                    >(109);
                                __builder6.AddComponentParameter(110, "AlignItems", (MudBlazor.AlignItems?)MudBlazor.AlignItems.End);
                                __builder6.AddAttribute(111, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder7) => {
                                    __builder7.OpenComponent<MudButton
                                        >(112);
                                    // ResetDetails is the correction method called by this panel's
                                    // button. As with the other panels, the button reaches it
                                    // through ModifyFlexyImageCorrection.
                                    __builder7.AddComponentParameter(113, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)(async () => {
                                        await ModifyFlexyImageCorrection(new Action<FlexyImageCorrection>((FlexyImageCorrection x) => {
                                            x.ResetDetails();
                                        }));
                                    })));
                                    __builder7.AddAttribute(114, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder8) => {
                                        __builder8.AddContent(115, T[(TranslationRequest)"Correction.Reset"]);
                                    }));
                                    __builder7.CloseComponent();
                                }));
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    // The closing calls unwind in reverse order of opening: the panels container
                    // first, then the wrapping div opened with OpenElement. An unbalanced call
                    // here would corrupt the frame tree.
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            // The Bottom fragment sits outside the scrolling panels. The reset-all button stays in
            // DockPart's bottom area whichever panels are expanded.
            __builder.AddAttribute(116, "Bottom", (RenderFragment)((RenderTreeBuilder __builder2) => {
                __builder2.OpenComponent<MudStack
                    >(117);
                __builder2.AddComponentParameter(118, "AlignItems", (MudBlazor.AlignItems?)MudBlazor.AlignItems.End);
                __builder2.AddAttribute(119, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) => {
                    __builder3.OpenComponent<MudButton
                        >(120);
                    // ResetAll goes through the same ModifyFlexyImageCorrection path as the
                    // per-panel buttons. It covers the correction as a whole rather than one
                    // group.
                    __builder3.AddComponentParameter(121, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)(async () => {
                        await ModifyFlexyImageCorrection(new Action<FlexyImageCorrection>((FlexyImageCorrection x) => {
                            x.ResetAll();
                        }));
                    })));
                    __builder3.AddAttribute(122, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) => {
                        // The caption uses its own key, Correction.ResetAll, separate from the
                        // per-panel Correction.Reset.
                        __builder4.AddContent(123, T[(TranslationRequest)"Correction.ResetAll"]);
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            // Closes the DockPart opened at sequence 0. Its Center and Bottom fragments were
            // attached as attributes before this point, as Blazor requires for a component's
            // parameters.
            __builder.CloseComponent();
        }
    }
}
