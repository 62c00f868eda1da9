/*
 * Starts a KioskApp host for each test and calls its HTTP endpoints through the client it creates,
 * checking the bytes, status codes and files each call leaves. The file endpoint is checked both
 * for a file it serves and for a path that leads out of the data folder. The dynamic image
 * endpoint is asked once before the image exists and once after DynamicImageState reports it,
 * since its answer depends on the state at the time of the request. The tests are in the KioskApp
 * collection, so xUnit runs them one after another rather than alongside the other tests of that
 * collection.
 */
using System.Net;
using Bunit;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.Data;
using ImageMagick;
using static Fit.Test.Settings.SettingsTest;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;

namespace Fit.Test.Api;

/// <summary>
/// The app's HTTP endpoints, called through its host as the page, the image parts and the desktop
/// shell call them.
/// </summary>
[Collection(nameof(KioskApp))]
public class ApiTest
{
    [Fact]
    public async Task FilesGivesTheAppsFileWhosePathItsAddressCarries()
    {
        // await using disposes the host when the test ends, even when an assert fails first.
        await using var app = new KioskApp();
        var file = app.Facade.FileSystem.ImagesDirectory.GetChildDirectory("Products", false).GetChildFile("Prints.png");

        // EscapeDataString also encodes the slashes and any drive colon, so the whole path travels
        // as a single segment after /api/files/.
        var bytes = await app.CreateClient().GetByteArrayAsync("/api/files/" + Uri.EscapeDataString(file.FullName));

        Assert.Equal(File.ReadAllBytes(file.FullName), bytes);

        // A file outside the app's data folder is not given, whatever way its path takes.
        var outside = Path.Combine(app.Facade.FileSystem.BaseDirectory.FullName, "..", "outside.txt");
        // The file is really written, so a 404 can only come from the path being refused, not from
        // the file being missing.
        File.WriteAllText(outside, "outside");
        // Path.Combine leaves the ".." unresolved, so the address starts inside the base directory
        // and leads out of it.
        Assert.Equal(HttpStatusCode.NotFound, (await app.CreateClient().GetAsync("/api/files/" + Uri.EscapeDataString(outside))).StatusCode);
    }

    [Fact]
    public async Task ADynamicImageIsGivenOnceTheQueueHasMadeIt()
    {
        await using var app = new KioskApp();
        var photos = Photos(app, 1);
        (app.Facade.Settings.CustomDirectory1, app.Facade.Settings.DisplayCommonDirectories) = (photos, false);
        var page = await ChoosePhotosFrom(app, photos);
        await page.InvokeAsync(() => page.FindComponent<PhotoPart>().Find(".mud-paper").Click());
        await Click(page, "button", "Next");
        // An order page gets its FlexyPage once its composition has been built; the generator
        // below needs that page's id.
        var state = await app.WaitFor<OrderCreatorState>(x => x.OrderPages.Values.Any(y => y.FlexyPage != null));
        var orderPage = state.OrderPages.Values.First(x => x.FlexyPage != null);
        var generator = new PageLayoutAsyncImageGenerator(app.Facade.FileSystem.DynamicImagesDirectory, state, orderPage.Id, "2x2");
        // 200 by 300: a page wider than tall reaches the width of 200 before the height of 300,
        // which is why the assert checks the width.
        var size = new AsyncImageGenerator.ImageArgs(200, 300);
        var client = app.CreateClient();

        // The first request comes before any image for this id exists.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(generator.GetUrl(size))).StatusCode);
        // The image's part asks again when told that the image is made.
        await app.WaitFor<DynamicImageState>(x => x.Refresh.ContainsKey(generator.GetImageId(size)));
        var response = await client.GetAsync(generator.GetUrl(size));
        // EnsureSuccessStatusCode throws on a second 404, so the test fails here rather than in
        // MagickImage.
        using var image = new MagickImage(await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync());
        // The landscape page fits the width asked.
        Assert.Equal((MagickFormat.Png, 200u), (image.Format, image.Width));
    }

    [Fact]
    public async Task ApplyProtectionScramblesTheOrdersFiles()
    {
        await using var app = new KioskApp();
        // The order folder lies under the database's orders directory, where the endpoint looks
        // for files.
        var order = app.Services.GetRequiredService<IDatabaseContext>().OrdersDirectory.CreateSubdirectory("order");
        var photo = order.GetChildFile("photo.jpg");
        File.WriteAllBytes(photo.FullName, [1, 2, 3]);

        (await app.CreateClient().PostAsync("/api/Utils/ApplyProtection", null)).EnsureSuccessStatusCode();

        Assert.False(photo.Exists);
        // Each byte is XORed with 7 (1 to 6, 2 to 5, 3 to 4), and the result is written under the
        // old name with "_p" appended.
        Assert.Equal([1 ^ 7, 2 ^ 7, 3 ^ 7], File.ReadAllBytes(photo.FullName + "_p"));
    }

    [Fact]
    public async Task StopAnswersOnceThePrinterSdkIsStopped()
    {
        await using var app = new KioskApp();

        // Only the status code is checked; the body is ignored.
        Assert.Equal(HttpStatusCode.OK, (await app.CreateClient().PostAsync("/api/Utils/Stop", null)).StatusCode);
    }
}
