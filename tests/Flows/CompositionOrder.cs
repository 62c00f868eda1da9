using AngleSharp.Dom;
using Bunit;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Layouts;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.BlazorApp.Components.Views;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using ImageMagick;
using ImageMagick.Drawing;
using MudBlazor;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Flows;

/// <summary>
/// What the composition tests share: a folder of photos, red on their left half and blue on their
/// right, as the custom folder of the settings; the clicks that take an order from the product
/// tiles to its photos, into the composition editor and through the cart to the printer.
/// </summary>
internal static class CompositionOrder
{
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Clicks the tiles of the product and its options, then the folder's, and selects its photos
    /// once their thumbnails have loaded.
    /// </summary>
    public static async Task ChoosePhotos(KioskApp app, IRenderedComponent<MainLayout> page, int photos, params string[] tiles)
    {
        var folder = Directory.CreateTempSubdirectory("composition");
        for (var i = 0; i < photos; i++)
        {
            using var image = new MagickImage(MagickColors.Red, 600, 400);
            image.Draw(new Drawables().FillColor(MagickColors.Blue).Rectangle(300, 0, 600, 400));
            image.Write(Path.Combine(folder.FullName, $"{i:00}.jpg"));
        }
        app.Facade.Settings.CustomDirectory1 = folder.FullName;
        // Until the printer monitor has seen the virtual printer, no product can be printed.
        await app.WaitFor<OrderCreatorState>(x => x.OutputProfileAvailability?.OnlinePrinters.Count > 0);

        foreach (var tile in tiles.Append(folder.Name))
        {
            await Click(page, ".mud-paper", tile);
        }
        await app.WaitFor<OrderCreatorState>(x => x.CurrentMediaEntries.Count == photos && x.CurrentMediaEntries.All(e => e is MediaFile { IsLoading: false }));
        page.WaitForAssertion(() => Assert.Equal(photos, page.FindComponents<PhotoPart>().Count(x => !x.Instance.Photo.IsLoading)), Wait);
        await Tool(page, "Select all");
        await app.WaitFor<OrderCreatorState>(x => x.OrderImages.Count == photos);
    }

    /// <summary>
    /// Waits for the composition editor and for the photos of its pages; returns the pages of the
    /// composition edited.
    /// </summary>
    public static async Task<List<OrderPage>> EditorPages(KioskApp app, IRenderedComponent<MainLayout> page)
    {
        IEnumerable<OrderPage> Pages(OrderCreatorState state) => state.OrderPages.Values.Where(x => x.OrderCompositionId == state.CurrentOrderCompositionId);
        page.WaitForAssertion(() => page.FindComponent<EditCompositionProductView>(), Wait);
        var state = await app.WaitFor<OrderCreatorState>(x => Pages(x).Any() && Pages(x).All(p => p.FlexyPage!.AllUsedImages.All(i => i.Files.Count > 0)));
        return Pages(state).OrderBy(x => x.Position).ToList();
    }

    /// <summary>
    /// Goes on to the cart and prints the order; returns the sheets once the virtual printer has
    /// written that many.
    /// </summary>
    public static async Task<List<MagickImage>> Print(KioskApp app, IRenderedComponent<MainLayout> page, int sheets)
    {
        await Click(page, "button", "Next");
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is CartStep);
        await Click(page, "button", "Print");
        page.WaitForElement(".mud-dialog input").Change("Smith");
        await Click(page, "button", "OK");
        var database = app.Services.GetRequiredService<IDatabaseContext>().Database;
        page.WaitForAssertion(() => Assert.Equal(sheets, database.GetCollection<PrinterQueueDocumentPage>().Count(x => x.Status == PrinterQueueDocumentPageStatus.Printed)), TimeSpan.FromSeconds(180));
        var folder = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "D3Data", "Local", "Temp"));
        return folder.GetFiles("*.jpg", SearchOption.AllDirectories).Select(x => new MagickImage(x.FullName)).ToList();
    }

    /// <summary>
    /// Clicks the button of the bar whose tooltip is the text.
    /// </summary>
    public static async Task Tool(IRenderedComponent<MainLayout> page, string text)
    {
        page.WaitForAssertion(() => Assert.Single(page.FindComponents<MudTooltip>(), x => x.Instance.Text == text), Wait);
        var tool = page.FindComponents<MudTooltip>().Single(x => x.Instance.Text == text);
        await KioskApp.ViewActionsDone();
        await tool.InvokeAsync(() => tool.Find("button").Click());
    }

    /// <summary>
    /// Clicks the element that shows the text, on the top layer of the page once it is there, and
    /// waits for the page to change.
    /// </summary>
    public static async Task Click(IRenderedComponent<MainLayout> page, string selector, string text)
    {
        IElement Find() => page.FindAll(selector).Last(x => x.TextContent.Trim() == text);
        page.WaitForAssertion(() => Assert.True(page.FindAll(selector).Any(x => x.TextContent.Trim() == text), text + " in " + string.Join("|", page.FindAll(selector).Select(x => x.TextContent.Trim()))), Wait);
        var markup = page.Markup;
        await KioskApp.ViewActionsDone();
        await page.InvokeAsync(() => Find().Click());
        page.WaitForState(() => page.Markup != markup, Wait);
    }
}
