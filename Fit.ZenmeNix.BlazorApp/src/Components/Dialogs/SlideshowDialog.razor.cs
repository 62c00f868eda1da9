/*
 * Slideshow dialog that, on each parameter update, finds where the starting photo sits among the
 * photos the arguments return for the current state.
 */
using System.Linq;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Blocks;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public partial class SlideshowDialog : OrderCreatorViewBase
{
    /// <summary>
    /// Stays -1 when no photo matches, because FindIndex returns -1 if InitialPhotoId is absent.
    /// </summary>
    private int selectedIndex = -1;

    [Parameter]
    public SlideshowStep.DialogParameters Args { get; set; }

    #region Lifecycle

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        selectedIndex = Args.GetPhotos(State).ToList().FindIndex(x => Args.InitialPhotoId == x.Id);
    }

    #endregion
}
