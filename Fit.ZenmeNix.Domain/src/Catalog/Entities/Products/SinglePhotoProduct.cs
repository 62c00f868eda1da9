/*
 * Builds a single-photo product page from a user image and carries over state from a previously
 * built page when one is given. Subclasses create the raw page in CreateFlexyPageByOptions.
 * CreateFlexyPageFromUserImage then copies per-image settings and a frame layout from the existing
 * page, binds any image without a source to the user image, copies graphics and applies
 * backgrounds. RecreateFlexyPageByOptions rebuilds a page from the existing page's first image.
 * Theme, background group, sheet background and page layout are reported as unsupported options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products
{
    public abstract class SinglePhotoProduct : Product
    {
        protected abstract FlexyPage CreateFlexyPageByOptions(SelectedOptionsContext selectedOptionsContext, UserImage userImage);



        public FlexyPage CreateFlexyPageFromUserImage(SelectedOptionsContext selectedOptionsContext, UserImage userImage,
            FlexyPage existingPage)
        {
            ProductOptionMap productOptions = ProductOptionMap.From(selectedOptionsContext);


            // When the subclass returns null, that null is returned at once and the copying and
            // background steps are skipped.
            FlexyPage newFpage = CreateFlexyPageByOptions(selectedOptionsContext, userImage);
            if (newFpage == null)
                return newFpage;
            if (existingPage != null)
            {
                // Image settings are copied index by index only when both pages hold the same
                // number of user images; otherwise nothing is copied. A copied stretch that
                // disagrees with the selected option is then redone as Fit or Fill.
                if (newFpage.UserImages.Count == existingPage.UserImages.Count)
                {
                    for (var i = 0; i < newFpage.UserImages.Count; i++)
                    {
                        var newFpageImage = newFpage.UserImages[i];
                        var existingImage = existingPage.UserImages[i];
                        newFpageImage.CopyFrom(existingImage);
                        if (productOptions.ImageStretch == ProductStretchValue.Uniform 
                            && newFpageImage.Stretch != FlexyImageStretch.Uniform)
                            newFpageImage.Fit();
                        if (productOptions.ImageStretch == ProductStretchValue.UniformToFill && newFpageImage.Stretch != FlexyImageStretch.UniformToFill)
                            newFpageImage.Fill();
                    }
                }

               
                // The old layout is reused only when it is a frame layout that reports it can
                // apply to the new page.
                if (existingPage.AppliedLayout is FrameProductPageLayout && existingPage.AppliedLayout.CanApply(newFpage))
                    newFpage.ApplyLayout(existingPage.AppliedLayout);
            }
            
           
           
            foreach (FlexyImage image in newFpage.UserImages)
            {
                // A sourceless image is bound to the user image and made not hit-testable. Any
                // stretch option other than Uniform leads to Fill.
                if (StringUtils.IsNullOrEmpty(image.SourceId))
                {
                    image.IsHitTestVisible = false;
                    image.SourceId = userImage.Id.ToString();
                    image.SourceWidth = userImage.Width;
                    image.SourceHeight = userImage.Height;
                    
                    if (productOptions.ImageStretch == ProductStretchValue.Uniform)
                        image.Fit();
                    else
                        image.Fill();
                }
            }
            
             
             if (existingPage != null)
                newFpage.CopyGraphicsFrom(existingPage);
            
            // existingPage may be null here, so the second list can hold one null entry.
            ApplyBackgrounds(productOptions, new List<FlexyPage> { newFpage }, new List<FlexyPage> { existingPage });
            return newFpage;
        }
        
        public FlexyPage RecreateFlexyPageByOptions(SelectedOptionsContext selectedOptionsContext, FlexyPage existingPage)
        {
            // First throws when the existing page has no user images. The rebuilt UserImage takes
            // the current local time as its date.
            var userImage = existingPage.UserImages.First();
            
            return CreateFlexyPageFromUserImage(selectedOptionsContext,
                new UserImage(userImage.SourceId, userImage.SourceWidth, userImage.SourceHeight, DateTime.Now), existingPage);
        }
        
        protected override bool IsOptionSupported(string optionKey)
        {
            switch (optionKey)
            {
                case "Theme": return false;
                case "BackgroundGroup": return false;
                case "SheetBackground": return false;
                case "PageLayout": return false;
                default: return base.IsOptionSupported(optionKey);
            }
        }
    }
}
