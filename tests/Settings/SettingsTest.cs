/*
 * Checks the settings dialog opened from the app bar. Confirmed settings must survive a restart
 * that keeps the data. Cancel must store nothing. Ticked option values and uploaded theme pictures
 * must reach the reloaded catalog. Every step goes through bUnit clicks and changes. The helpers
 * Until and Click poll the rendered markup for up to 60 seconds, so each action waits for its
 * element. OpenSettings, Until, Click, Photos and ChoosePhotosFrom are internal, so other test
 * classes use them too.
 */
using AngleSharp.Dom;
using Bunit;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.ZenmeNix.BlazorApp.Components.Layouts;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.BlazorApp.Components.Views;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using ImageMagick;
using Microsoft.AspNetCore.Components.Forms;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Settings;

/// <summary>
/// The settings dialog as the app bar opens it: what it stores, what a restart reads back and what
/// the app then does with it.
/// </summary>
[Collection(nameof(KioskApp))]
public class SettingsTest
{
    [Fact]
    public async Task SettingsConfirmedInTheDialogAreStoredAndAppliedWhenTheAppStartsAgain()
    {
        // The folder path is declared outside the first app's scope so that the restarted app can
        // look for the same folder.
        string photos;
        await using (var app = new KioskApp())
        {
            photos = Photos(app, 1);
            var page = await OpenSettings(app.Render());
            // A mouse-down on the dialog's first select opens its list of items.
            await page.InvokeAsync(() => page.Find(".mud-dialog .mud-select .mud-input-control").MouseDown());
            await Click(page, ".mud-list-item", "Italiano - Italian");
            await Click(page, ".mud-tab", "Photo sources");
            await page.InvokeAsync(() => page.FindComponents<SelectDirectoryPart>()[0].Find("input").Change(photos));
            await Switch(page, "Desktop and Pictures folders", false);
            await Click(page, ".mud-dialog button", "OK");
            // The app is disposed only after the dialog has closed.
            await Until(page, () => page.FindComponents<SettingsDialog>().Count == 0);
            // The program ends, and with it its hold on the database.
            app.Services.GetRequiredService<IDatabaseContext>().Database.Dispose();
        }

        // With restart set, Roaming, Local and Personal are kept. The stored settings and the
        // photo folder under Personal are both still there.
        await using var restarted = new KioskApp(restart: true);
        // This finds a media-source tile named after the folder, so it times out unless the folder
        // setting was read back.
        await ChoosePhotosFrom(restarted, photos);
        Assert.Equal("it", restarted.Facade.TranslationService.CurrentLanguage);
    }

    [Fact]
    public async Task CancelLeavesTheSettingsAsTheyWere()
    {
        await using var app = new KioskApp();
        var page = await OpenSettings(app.Render());
        await Click(page, ".mud-tab", "Photo sources");
        await Switch(page, "USB drive", false);
        await Click(page, ".mud-dialog button", "Cancel");
        await Until(page, () => page.FindComponents<SettingsDialog>().Count == 0);

        // The USB switch was turned off, but the setting still reads true.
        Assert.True(app.Facade.Settings.DisplayRemovableDevice);
        // No AppSettings document with id 0 was written.
        Assert.Null(app.Services.GetRequiredService<IDatabaseContext>().Database.GetCollection<AppSettings>().FindById(0));
    }

    [Fact]
    public async Task OnlyTheOptionValuesTickedInSettingsAreOfferedOnceTheCatalogReloads()
    {
        await using var app = new KioskApp();
        var page = await OpenSettings(app.Render());
        // The catalog object is kept so that the reload below can be detected by reference.
        var catalog = app.Catalog;
        await Click(page, ".mud-tab", "Products");
        await Click(page, ".mud-expand-panel-header", "Prints");
        await page.InvokeAsync(() => page.FindAll(".mud-checkbox").First(x => x.TextContent.Trim() == "10x15 cm").QuerySelector("input").Change(true));
        await Click(page, ".mud-dialog button", "OK");
        await Until(page, () => app.Catalog != catalog);

        var prints = app.Catalog.Products.Single(x => x.Id == "Prints");
        // The two new() arguments pass empty selections, so every combination of the reloaded
        // catalog is offered.
        var combos = prints.GetCombos(new PossibleOptionsWithDetailsContext { OutputProfileAvailability = app.Availability(), ProductConfiguration = prints.Configuration, ProductOptions = app.Catalog.ProductOptions.ToDictionary() }, new(), new());
        Assert.Equal(["10x15"], combos.Single(x => x.OptionKey == "Format").OptionValues.Select(x => x.Id));
        // Ticking a format value leaves the finishes unrestricted.
        Assert.Equal(["Glossy", "Matte"], combos.Single(x => x.OptionKey == "PaperFinish").OptionValues.Select(x => x.Id));
    }

    [Fact]
    public async Task APictureUploadedToAThemeIsOfferedWithItOnceTheCatalogReloadsAndCanBeRemoved()
    {
        await using var app = new KioskApp();
        // The uploaded file's expected place in the catalog. The finally block deletes it if the
        // test stops partway.
        var picture = app.Facade.FileSystem.CatalogDirectory.GetChildDirectory("Themes", false).GetChildDirectory("Pastel", false).GetChildFile("Uploaded.jpg");
        try
        {
            var page = await OpenSettings(app.Render());
            await Click(page, ".mud-tab", "Themes");
            // The Themes tab renders its InputFile only after the tab has opened.
            await Until(page, () => page.FindComponents<InputFile>().Count > 0);
            // A 30 x 20 red JPEG is uploaded under the name Uploaded.jpg.
            await page.InvokeAsync(() => page.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(new MagickImage(MagickColors.Red, 30, 20).ToByteArray(MagickFormat.Jpeg), picture.Name)));
            await Until(page, () => page.FindAll(".mud-dialog img").Any(x => x.GetAttribute("src").EndsWith("Uploaded.jpg")));
            await Click(page, ".mud-dialog button", "OK");
            // The background's id is the file name without its extension.
            await Until(page, () => Backgrounds(app).Contains("Uploaded"));

            await OpenSettings(page);
            await Click(page, ".mud-tab", "Themes");
            await Until(page, () => page.FindAll(".mud-dialog .mud-paper:has(img)").Any());
            // Selects the tile showing the uploaded picture. The toolbar's last button then
            // removes it, once the message box confirms.
            await page.InvokeAsync(() => page.FindAll(".mud-dialog .mud-paper").First(x => x.QuerySelector("img")?.GetAttribute("src").EndsWith("Uploaded.jpg") == true).Click());
            await page.InvokeAsync(() => page.FindAll(".mud-dialog .mud-toolbar button").Last().Click());
            await Click(page, ".mud-message-box button", "OK");
            // The file is gone from disk before OK is pressed; after OK, the reloaded catalog no
            // longer lists it.
            await Until(page, () => !picture.SafeExists());
            await Click(page, ".mud-dialog button", "OK");
            await Until(page, () => !Backgrounds(app).Contains("Uploaded"));
        }
        finally
        {
            picture.SafeDelete();
        }
    }

    /// <summary>
    /// The cast assumes the Pastel value of the Theme option is a ProductTheme.
    /// </summary>
    private static List<string> Backgrounds(KioskApp app) =>
        ((ProductTheme)app.Catalog.ProductOptions["Theme"].Values.Single(x => x.Id == "Pastel")).Backgrounds.Select(x => x.Id).ToList();

    /// <summary>
    /// Opens the settings dialog from the app bar of the page, once it shows its first screen.
    /// </summary>
    internal static async Task<IRenderedComponent<MainLayout>> OpenSettings(IRenderedComponent<MainLayout> page)
    {
        // Waiting for the dialog to be absent lets the second call in the theme test wait until
        // the previous dialog has closed.
        await Until(page, () => page.FindComponents<SelectTileView>().Count > 0 && page.FindComponents<SettingsDialog>().Count == 0);
        await page.InvokeAsync(() => page.Find(".mud-menu button").Click());
        await Click(page, ".mud-menu-item", "Settings");
        // Tabs appearing show that the dialog has rendered.
        await Until(page, () => page.FindAll(".mud-dialog .mud-tab").Count > 0);
        return page;
    }

    /// <summary>
    /// Waits until what the page shows satisfies the condition.
    /// </summary>
    internal static async Task Until(IRenderedComponent<MainLayout> page, Func<bool> condition)
    {
        // The condition runs through InvokeAsync, on the renderer's dispatcher, every 100 ms. A
        // timeout throws with the page's markup.
        for (var until = DateTime.Now.AddSeconds(60); !await page.InvokeAsync(condition); await Task.Delay(100))
        {
            if (DateTime.Now > until) throw new TimeoutException(page.Markup);
        }
    }

    /// <summary>
    /// Clicks the element that shows the text, once it is there.
    /// </summary>
    internal static async Task Click(IRenderedComponent<MainLayout> page, string selector, string text)
    {
        await Until(page, () => page.FindAll(selector).Any(x => x.TextContent.Trim() == text));
        // The elements are found again here because the page may have rendered anew since Until
        // matched them.
        await page.InvokeAsync(() => page.FindAll(selector).First(x => x.TextContent.Trim() == text).Click());
    }

    private static Task Switch(IRenderedComponent<MainLayout> page, string label, bool value) =>
        page.InvokeAsync(() => page.FindAll(".mud-switch").First(x => x.TextContent.Trim() == label).QuerySelector("input").Change(value));

    /// <summary>
    /// A folder of photos, among the app's data that the next start of the app removes.
    /// </summary>
    internal static string Photos(KioskApp app, int count)
    {
        // CreateSubdirectory also succeeds when the folder exists. The photos are named
        // photo0.jpg, photo1.jpg and so on.
        var folder = app.Facade.FileSystem.PersonalDirectory.CreateSubdirectory("Photos");
        for (var i = 0; i < count; i++)
        {
            new MagickImage(MagickColors.Blue, 600, 400).Write(Path.Combine(folder.FullName, $"photo{i}.jpg"));
        }
        return folder.FullName;
    }

    /// <summary>
    /// Starts an order of prints from the folder, which the app offers as a media source, and waits
    /// for its photos.
    /// </summary>
    internal static async Task<IRenderedComponent<MainLayout>> ChoosePhotosFrom(KioskApp app, string folder)
    {
        var page = app.Render();
        async Task Tap<TStep>(Func<IElement, bool> tile) where TStep : Step
        {
            // The step's component id limits the tiles to those of the top layer, since views of
            // other layers may still be rendered.
            var id = (await app.WaitFor<UserInterfaceState>(x => x.Layers.LastOrDefault()?.Step is TStep)).Layers.Last().Component.Id;
            IEnumerable<IElement> Tiles() => page.FindComponents<SelectTileView>().Where(x => x.Instance.StepComponentId == id).SelectMany(x => x.FindAll("div[style*=grid-auto-rows] > .mud-paper")).Where(tile);
            await Until(page, () => Tiles().Any());
            await page.InvokeAsync(() => Tiles().First().Click());
        }
        // Tapping starts only once the order creator reports at least one online printer.
        await app.WaitFor<OrderCreatorState>(x => x.OutputProfileAvailability?.OnlinePrinters.Count > 0);
        // The product step is tapped twice, each time on the first tile of the product step then
        // on top.
        await Tap<SelectProductStep>(_ => true);
        await Tap<SelectProductStep>(_ => true);
        await Tap<SelectWorkflowProductOptionStep>(_ => true);
        await Tap<SelectMediaSourceStep>(x => x.TextContent.Trim() == Path.GetFileName(folder));
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is SelectFilesStep);
        // The photos' tiles are in view, as the browser reports them, until the photos have their
        // 500-pixel copies, made by the last of their loading steps.
        for (var until = DateTime.Now.AddSeconds(60); ; await Task.Delay(100))
        {
            var files = (await app.Facade.GetState<OrderCreatorState>()).CurrentMediaEntries.OfType<MediaFile>().ToList();
            // Loading is done when there is one entry per file in the folder and each has its
            // 500-pixel copy. Otherwise all entries are reported as visible again.
            if (files.Count == Directory.GetFiles(folder).Length && files.All(x => x.Files.ContainsKey(500))) break;
            if (DateTime.Now > until) throw new TimeoutException("the photos did not load");
            await app.Facade.OrderCreator.PromoteFilesByVisibility(files.Select(x => x.Id).ToList());
        }
        // Finally waits for the view to show a PhotoPart for each file.
        await Until(page, () => page.FindComponents<PhotoPart>().Count == Directory.GetFiles(folder).Length);
        return page;
    }
}
