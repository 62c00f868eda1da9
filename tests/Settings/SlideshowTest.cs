/*
 * Checks that a photo's slideshow button opens one carousel that holds all the order's photos and
 * starts at the photo whose button was clicked.
 */
using Bunit;
using Fit.ZenmeNix.Application.OrderCreator;
using MudBlazor;
using static Fit.Test.Settings.SettingsTest;

namespace Fit.Test.Settings;

[Collection(nameof(KioskApp))]
public class SlideshowTest
{
    [Fact]
    public async Task APhotosSlideshowButtonPlaysThePhotosOfTheOrderFromThatPhoto()
    {
        await using var app = new KioskApp();
        var photos = Photos(app, 2);
        (app.Facade.Settings.CustomDirectory1, app.Facade.Settings.DisplayCommonDirectories) = (photos, false);
        var page = await ChoosePhotosFrom(app, photos);

        // Slideshow buttons are found by a fragment of their inner markup, and Last() takes the
        // final match, so the carousel should open on the second photo.
        await page.InvokeAsync(() => page.FindAll("button").Where(x => x.InnerHtml.Contains("M15,3l2.3")).Last().Click());
        await Until(page, () => page.FindComponents<MudCarousel<Photo>>().Count == 1);

        var carousel = page.FindComponent<MudCarousel<Photo>>().Instance;
        Assert.Equal(["photo0.jpg", "photo1.jpg"], carousel.ItemsSource.Select(x => x.Name));
        // Index 1 of the two items is photo1.jpg, the photo whose button was clicked.
        Assert.Equal(1, carousel.SelectedIndex);
    }
}
