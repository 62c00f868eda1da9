/*
 * Shows a slideshow through one SlideshowStep. It passes on the caller's selector, which picks the
 * photo list from the order creator state, and the id of the photo to start on.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using System.Collections.Generic;
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

/// <summary>
/// Flow for Slideshow.
/// </summary>
public class SlideshowFlow : Flow {
    private Func<OrderCreator.State, IReadOnlyList<Photo>> _getPhotos;
    private string _initialPhotoId;
    
    public SlideshowFlow(Func<OrderCreator.State, IReadOnlyList<Photo>> getPhotos, string initialPhotoId) {
        _getPhotos = getPhotos;
        _initialPhotoId = initialPhotoId;
    }

    // Overrides
    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new SlideshowStep(_getPhotos, _initialPhotoId);
    }
}
