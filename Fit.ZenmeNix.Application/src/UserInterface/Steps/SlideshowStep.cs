/*
 * Dialog step that opens "SlideshowDialog", titled by the translated "Slideshow", passing the
 * photo source function and the id of the first photo to show through DialogParameters.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System;
using System.Collections.Generic;
using Fit.Base.Services;
using Fit.Base.Utils;
using OrderCreator;
using Photo = OrderCreator.Photo;

public class SlideshowStep : DialogStep
{
    public class DialogParameters
    {
        /// <summary>
        /// Takes a State, so the dialog computes the photo list from the state it is given instead
        /// of holding a fixed list.
        /// </summary>
        public Func<State, IReadOnlyList<Photo>> GetPhotos
        {
            get;
            init;
        }
        
        public string InitialPhotoId
        {
            get;
            init;
        }
    }

    /// <summary>
    /// Both fields are set by the constructor and copied into new DialogParameters on each
    /// GetDialogArgs call.
    /// </summary>
    private Func<State, IReadOnlyList<Photo>> getPhotos;

    private string initialPhotoId;
    
    public SlideshowStep(Func<State, IReadOnlyList<Photo>> getPhotos, string initialPhotoId)
    {
        this.getPhotos = getPhotos;
        this.initialPhotoId = initialPhotoId;
    }
    
    public override DialogArgs GetDialogArgs()
    {
        var ts = ServiceLocator.GetService<TranslationService>();
        return new DialogArgs
        {
            Title = ts["Slideshow"],
            TypeName = "SlideshowDialog",
            Parameters = new DialogParameters
            {
                InitialPhotoId = initialPhotoId,
                GetPhotos = getPhotos,
            },
        };
    }
}
