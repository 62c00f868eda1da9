/*
 * Drives whole orders through the rendered page with bUnit, and through the app facade where a
 * drag or command is easier to send directly. Each test clicks tiles and buttons, waits on
 * OrderCreatorState or UserInterfaceState, and then asserts on the order pages, the sheets that
 * are printed or an exported PDF. Because the state objects are read again after each step, the
 * asserts see the state after the last command. PhotoBookOfTwelvePages gives the editing tests a
 * shared photo book.
 */
using Bunit;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.BlazorApp.Components.Layouts;
using Fit.ZenmeNix.BlazorApp.Components.Blocks;
using Fit.ZenmeNix.BlazorApp.Components.Views;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text;
using System.Text.RegularExpressions;
using static Fit.Test.Flows.CompositionOrder;
using static Fit.ZenmeNix.Shared.HostMessages;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Flows;

/// <summary>
/// Cards, photo books and calendars as the kiosk's page makes them: the product and option tiles,
/// the photos, the steps of the product, the composition editor, the cart and the printer.
/// </summary>
[Collection(nameof(KioskApp))]
public class CompositionTest
{
    [Fact]
    public async Task ACardOfAPhotoHasItOnItsFrontAndPrintsTheWholePhotoOnOneSheet()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        // The strings after the photo count are the tiles clicked on the way to the product.
        await ChoosePhotos(app, page, 1, "Cards", "Greeting card", "Default");
        await Click(page, "button", "Next");

        // Assert.Single both checks that there is exactly one page and returns it.
        var front = Assert.Single(await EditorPages(app, page)).FlexyPage!;
        Assert.Equal("Front", front.LogicalPageType);
        Assert.Single(front.AllUsedImages);

        var sheet = Assert.Single(await Print(app, page, 1));
        // A portrait sheet, 1248 wide and 1844 high.
        Assert.Equal((1248u, 1844u), (sheet.Width, sheet.Height));
        // The photo's red and blue halves lie along the sheet's length, as the page turns on it.
        var pixels = sheet.GetPixels();
        // Samples the middle column at rows 461 and 1383 of 1844. A pixel with red above 200 and
        // blue below 60 counts as red, and the reverse counts as blue; any other pixel keeps its
        // own text so a failure shows it. Order sorts the names, so the assert needs one half of
        // each colour but not which one is on top.
        Assert.Equal(["Blue", "Red"], new[] { sheet.Height / 4, sheet.Height * 3 / 4 }
            .Select(y => pixels.GetPixel((int)sheet.Width / 2, (int)y).ToColor()!)
            .Select(x => x.R > 200 && x.B < 60 ? "Red" : x.B > 200 && x.R < 60 ? "Blue" : x.ToString()).Order());
    }

    [Fact]
    public async Task APhotoBookTakesItsPhotosInTheOrderSortedThePagesChosenAndItsTitleAndPrintsASheetAPage()
    {
        await using var app = new KioskApp();
        // Turns on photo sorting, so the sort view appears after the first Next.
        app.Facade.Settings.SupportsPhotoSorting = true;
        var page = app.Render();
        await ChoosePhotos(app, page, 14, "Photo books", "Photo book", "12 to 24 pages", "Default");
        await Click(page, "button", "Next");

        // The last photo is dragged before the first.
        page.WaitForElement(".draop-zone-left", Wait);
        var sort = page.FindComponent<SortFilesView>();
        // The photos in their order before the drag.
        var photos = (await app.Facade.GetState<OrderCreatorState>()).OrderImages.Values.OrderBy(x => x.SortingPosition).ToList();
        // Replays a drag: the photo is marked as dragged, then the left zone receives DragOver and
        // then Drop.
        await sort.InvokeAsync(() => sort.Instance.SetDraggedPhoto(photos.Last().Id!));
        await sort.InvokeAsync(() => sort.Find(".draop-zone-left").DragOver());
        await sort.InvokeAsync(() => sort.Find(".draop-zone-left").Drop());
        // The drag has landed once the last photo's position lies before the first photo's.
        await app.WaitFor<OrderCreatorState>(x => x.OrderImages[photos.Last().Id!].SortingPosition < x.OrderImages[photos.First().Id!].SortingPosition);
        await Click(page, "button", "Next");
        await Click(page, ".mud-paper", "12");
        page.WaitForElement("input").Input("Summer");
        await Click(page, "button", "Next");

        var pages = await EditorPages(app, page);
        // Twelve pages in all: the cover and then 11 plain pages.
        Assert.Equal(["Cover", .. Enumerable.Repeat("Page", 11)], pages.Select(x => x.FlexyPage!.LogicalPageType));
        Assert.Equal("Summer", pages[0].FlexyPage!.Items.OfType<FlexyText>().Single().Text);
        Assert.Equal(photos.Last().MediaFile!.Id, pages[0].FlexyPage!.AllUsedImages.Single().SourceId);
        // Both sorted lists are equal, so each of the 14 photos is used once and none is left out
        // or repeated.
        Assert.Equal(photos.Select(x => x.MediaFile!.Id).Order(), pages.SelectMany(x => x.FlexyPage!.AllUsedImages).Select(x => x.SourceId).Order());

        // There is one sheet for each of the 12 pages, and every sheet is 1848 by 2444.
        Assert.All(await Print(app, page, 12), x => Assert.Equal((1848u, 2444u), (x.Width, x.Height)));
    }

    [Fact]
    public async Task APhotoBookTitleEnteredAfterGoingBackFromTheEditorReachesTheCover()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        await PhotoBookOfTwelvePages(app, page);

        await Click(page, "button", "Back");
        // The Back button leads from the editor to the title step.
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is SetPhotoBookTitleStep);
        page.WaitForElement("input").Input("Summer 2026");
        await Click(page, "button", "Next");
        var pages = await EditorPages(app, page);
        // The new title replaces the empty one on the cover, which is page 0.
        Assert.Equal("Summer 2026", pages[0].FlexyPage!.Items.OfType<FlexyText>().Single().Text);
    }

    [Fact]
    public async Task APhotoDraggedOntoAnotherSwapsWithItAndAnItemDraggedOffThePageWaitsInTheWorkAreaUntilDraggedBack()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        // Page 1 is the first page after the cover. Only its id is kept, and Now finds the page
        // again in fresh state.
        var pageId = (await PhotoBookOfTwelvePages(app, page))[1].FlexyPage!.Id;
        async Task<(OrderCreatorState State, FlexyPage Page)> Now()
        {
            var state = await app.Facade.GetState<OrderCreatorState>();
            return (state, state.OrderPages.Values.Single(x => x.FlexyPage!.Id == pageId).FlexyPage!);
        }
        // UniqueId names the item on the page and SourceId the photo it shows. The swap moves the
        // photos between the items.
        var photos = (await Now()).Page.AllUsedImages.Take(2).Select(x => (x.UniqueId, x.SourceId)).ToList();

        // The first photo, dragged by its content onto the second, swaps with it.
        await app.Facade.OrderCreator.DropFlexyObject(photos[0].UniqueId, FlexyDragSourceType.Content, photos[1].UniqueId, 0.5, 0.5);
        Assert.Equal([photos[1].SourceId, photos[0].SourceId], (await Now()).Page.AllUsedImages.Take(2).Select(x => x.SourceId));

        // The second, dragged by its box off the page, waits in the work area, and dragged back
        // onto the page, leaves it.
        await app.Facade.OrderCreator.DropFlexyObject(photos[1].UniqueId, FlexyDragSourceType.Box, null, 0, 0);
        var (state, flexyPage) = await Now();
        var parked = Assert.Single(state.WorkingAreaItems);
        // The item is removed from the page itself, not just hidden.
        Assert.DoesNotContain(flexyPage.Items, x => x.UniqueId == photos[1].UniqueId);
        await app.Facade.OrderCreator.StartDrag(parked);
        // Coordinates 0.5 and 0.5 drop the item in the middle of the page.
        await app.Facade.OrderCreator.DropApplicableObjectOnFlexyObject(pageId, 0.5, 0.5);
        (state, flexyPage) = await Now();
        Assert.Empty(state.WorkingAreaItems);
        // After the swap this item shows the first photo, so the first photo's source is what must
        // return to the page.
        Assert.Contains(flexyPage.AllUsedImages, x => x.SourceId == photos[0].SourceId);

        // The first, dragged by its content onto the page, is placed there as a photo of its own
        // and leaves its slot empty.
        await app.Facade.OrderCreator.DropFlexyObject(photos[0].UniqueId, FlexyDragSourceType.Content, pageId, 0.5, 0.5);
        flexyPage = (await Now()).Page;
        // The slot keeps its item id but no longer has a source.
        Assert.Empty(flexyPage.Items.OfType<FlexyImage>().Single(x => x.UniqueId == photos[0].UniqueId).SourceId);
        // After the swap the first item showed the second photo. That photo now appears exactly
        // once, on an item with a new id.
        Assert.Single(flexyPage.AllUsedImages, x => x.SourceId == photos[1].SourceId && x.UniqueId != photos[0].UniqueId);

        // Brought to front, a photo is drawn over the page's other items, even twice over; sent to
        // back, under them.
        var photo = flexyPage.UserImages.First().UniqueId;
        await app.Facade.OrderCreator.ExecuteFlexyPageItemCommand(photo, FlexyPageItemCommandType.BringToFront);
        // A second BringToFront keeps the photo last; it does not toggle it back.
        await app.Facade.OrderCreator.ExecuteFlexyPageItemCommand(photo, FlexyPageItemCommandType.BringToFront);
        Assert.Equal(photo, (await Now()).Page.OrderedItems.Last().UniqueId);
        await app.Facade.OrderCreator.ExecuteFlexyPageItemCommand(photo, FlexyPageItemCommandType.SendToBack);
        // The background items are left out, because they stay under everything else.
        Assert.Equal(photo, (await Now()).Page.OrderedItems.First(x => x.KnownType is not (FlexyPageItemKnownType.SheetBackground or FlexyPageItemKnownType.ContentBackground)).UniqueId);
    }

    [Fact]
    public async Task ALayoutDraggedFromTheLayoutsTabOntoAPageAppliesToThatPageAndKeepsItsPhotos()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        var pages = (await PhotoBookOfTwelvePages(app, page)).Select(x => x.FlexyPage!).ToList();
        // The tab offers the layouts of the page shown, the cover with its one photo.
        var target = pages.Skip(1).First(x => x.AllUsedImages.Count() == 1);
        await Click(page, ".mud-tab", "Layouts");
        // A layout other than the target's current one is chosen, so applying it makes a visible
        // change.
        var layout = page.FindComponent<EditPageLayoutsTab>().FindComponent<EditApplicableObjects>().Instance.Items.First(x => x.UniqueId != target.AppliedLayout?.Id);

        await app.Facade.OrderCreator.StartDrag(layout);
        await app.Facade.OrderCreator.DropApplicableObjectOnFlexyObject(target.Id, 0.5, 0.5);
        var now = (await app.Facade.GetState<OrderCreatorState>()).OrderPages.Values.Select(x => x.FlexyPage!).ToDictionary(x => x.Id);
        Assert.Equal(layout.UniqueId, now[target.Id].AppliedLayout?.Id);
        // The page keeps the same single photo under its new layout.
        Assert.Equal(target.AllUsedImages.Single().SourceId, now[target.Id].AllUsedImages.Single().SourceId);
        // Each other page keeps the layout it had.
        Assert.All(pages.Where(x => x != target), x => Assert.Equal(x.AppliedLayout?.Id, now[x.Id].AppliedLayout?.Id));
    }

    /// <summary>
    /// A photo book of 14 photos and 12 pages, with no title, in the editor; returns its pages.
    /// </summary>
    private static async Task<List<OrderPage>> PhotoBookOfTwelvePages(KioskApp app, IRenderedComponent<MainLayout> page)
    {
        await ChoosePhotos(app, page, 14, "Photo books", "Photo book", "12 to 24 pages", "Default");
        await Click(page, "button", "Next");
        await Click(page, ".mud-paper", "12");
        // Waits for the title step, then goes on without entering a title.
        page.WaitForElement("input");
        await Click(page, "button", "Next");
        return await EditorPages(app, page);
    }

    [Fact]
    public async Task ACalendarHasAPageAMonthFromTheMonthChosen()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        // Next year is used, so the year tile is always one of the future years on offer.
        var year = DateTime.Today.Year + 1;
        await ChoosePhotos(app, page, 12, "Calendars", "Calendar", $"{year}", "March");
        await Click(page, "button", "Next");

        var pages = await EditorPages(app, page);
        // Range(2, 12) gives 2 to 13, and each x maps to (year + x / 12, x % 12 + 1). So 2 gives
        // March of year, 11 gives December, 12 gives January of year + 1, and 13 gives February of
        // year + 1.
        Assert.Equal(Enumerable.Range(2, 12).Select(x => (year + x / 12, x % 12 + 1)),
            pages.Select(x => x.FlexyPage!.Items.OfType<FlexyMonth>().Single()).Select(x => (x.Year, x.Month)));
        Assert.All(pages, x => Assert.Single(x.FlexyPage!.AllUsedImages));
        // Each month is drawn as a picture of its page.
        await app.WaitFor<OrderCreatorState>(x => x.OrderPages.Values.All(p => p.FlexyPage!.Items.OfType<FlexyMonth>().Single().Files.Count > 0));
    }

    [Fact]
    public async Task ATemplateSavedFromACardAppliesItsPagesAndOptionsToAnotherCard()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        // The first card takes the Pastel theme, so the template carries an option that differs
        // from the second card's.
        await ChoosePhotos(app, page, 1, "Cards", "Greeting card", "Pastel");
        await Click(page, "button", "Next");
        await EditorPages(app, page);
        await Click(page, ".mud-tab", "Cliparts");
        // The first element with this inline style is taken as a clipart to add.
        var heart = page.WaitForElement("div[style='position: relative']");
        await page.InvokeAsync(() => heart.Click());
        await app.WaitFor<OrderCreatorState>(x => x.OrderPages.Values.Single().FlexyPage!.Items.Any(i => i.KnownType == FlexyPageItemKnownType.Clipart));
        await Tool(page, "Save as template");
        page.WaitForElement(".mud-dialog input").Change("Hearts");
        await Click(page, "button", "OK");

        // A second card, of the same photo, in the default theme.
        await Click(page, "button", "Next");
        await Click(page, "button", "Add a product");
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is SelectProductStep);
        foreach (var tile in new[] { "Cards", "Greeting card", "Default" })
        {
            await Click(page, ".mud-paper", tile);
        }
        page.WaitForAssertion(() => page.FindComponent<SelectFilesView>(), Wait);
        await Tool(page, "Select all");
        // Two order images: the same photo, chosen again for the second card.
        await app.WaitFor<OrderCreatorState>(x => x.OrderImages.Count == 2);
        await Click(page, "button", "Next");
        var second = (await EditorPages(app, page)).Single();
        Assert.Single(second.FlexyPage!.AllUsedImages);
        // Before the template is applied, the second card has no clipart.
        Assert.DoesNotContain(second.FlexyPage.Items, x => x.KnownType == FlexyPageItemKnownType.Clipart);

        await Click(page, ".mud-tab", "Templates");
        await Click(page, "button", "Hearts");
        // Waits on the second composition only, because the first card already has a clipart.
        var state = await app.WaitFor<OrderCreatorState>(x => x.OrderPages.Values.Any(p => p.OrderCompositionId == second.OrderCompositionId && p.FlexyPage!.Items.Any(i => i.KnownType == FlexyPageItemKnownType.Clipart)));
        var applied = state.OrderPages.Values.Single(x => x.OrderCompositionId == second.OrderCompositionId).FlexyPage!;
        // The template keeps the second card's own photo rather than bringing the first card's
        // photo.
        Assert.Equal(state.OrderImages.Values.Single(x => x.OrderCompositionId == second.OrderCompositionId).MediaFile!.Id, applied.AllUsedImages.Single().SourceId);
        // The template also carries the Pastel theme option over to the second card.
        Assert.Equal("Pastel", state.OrderCompositions[second.OrderCompositionId!].ProductOptions["Theme"]);
    }

    [Fact]
    public async Task ExportAsPdfWritesTheCompositionWhereTheShellAnswersToSaveIt()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        await ChoosePhotos(app, page, 1, "Cards", "Greeting card", "Default");
        await Click(page, "button", "Next");
        await EditorPages(app, page);
        // Only the path is made here; the file itself does not exist yet.
        var pdf = new FileInfo(Path.Combine(Directory.CreateTempSubdirectory("pdf").FullName, "card.pdf"));

        await Tool(page, "Export as PDF");
        // The shell answers the request to choose a file with the path chosen.
        var client = app.CreateClient();
        // The answer is a JSON payload plus the assembly-qualified name of its type.
        var answer = new { Payload = System.Text.Json.JsonSerializer.Serialize(new SelectFileToSave.Response { FilePath = pdf.FullName }), PayloadType = typeof(SelectFileToSave.Response).AssemblyQualifiedName };
        // Posts the answer every second until the file appears or Wait runs out. pdf.Refresh is
        // needed because FileInfo caches Exists.
        for (var until = DateTime.Now + Wait; !pdf.Exists && DateTime.Now < until; pdf.Refresh())
        {
            await client.PostAsJsonAsync("api/HostMessage/Post", answer);
            await Task.Delay(1000);
        }
        // The file is read once it is written whole.
        await app.WaitFor<OrderCreatorState>(_ => { try { return File.ReadAllText(pdf.FullName).TrimEnd().EndsWith("%%EOF"); } catch (IOException) { return false; } });
        Assert.StartsWith("%PDF", File.ReadAllText(pdf.FullName));
    }

    [Fact]
    public async Task APdfShowsAPhotoWithItsCorrectionAppliedOnce()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        await ChoosePhotos(app, page, 1, "Cards", "Greeting card", "Default");
        await Click(page, "button", "Next");
        var front = Assert.Single(await EditorPages(app, page));
        // The photo fills the card, red on its left and blue on its right; mirrored, it is blue on
        // the left, and twice mirrored red again.
        var imageId = front.FlexyPage!.AllUsedImages.Single().UniqueId;

        // The page is the first picture of the file: lines of red, green and blue bytes, deflated.
        async Task<byte[]> LeftOfThePhoto(Action<FlexyImageCorrection> correct)
        {
            await app.Facade.OrderCreator.ModifyFlexyImage([imageId], x => correct(x.Correction));
            // Waits until the photo has finished loading and every file's name contains "-F-" plus
            // the hash of the new correction. This means the files made for this correction are
            // the ones exported.
            await app.WaitFor<OrderCreatorState>(x => x.OrderPages.Values.Single().FlexyPage!.AllUsedImages.Single() is { IsLoading: false } photo && photo.Files.Values.All(f => f.Name.Contains("-F-" + photo.Correction.Hash())));
            var pdf = Path.Combine(Directory.CreateTempSubdirectory("pdf").FullName, "card.pdf");
            await app.Facade.OrderCreator.ExportAsPdf(front.OrderCompositionId!, pdf, 96);
            var bytes = File.ReadAllBytes(pdf);
            // Latin1 maps each byte to one character, so the match's index is also a byte offset.
            // The three groups give the width, the height and the stream's length.
            var picture = Regex.Match(Encoding.Latin1.GetString(bytes), @"/Width (\d+)\s*/Height (\d+)\s*/ColorSpace /DeviceRGB[^>]*/Length (\d+)>> stream\n");
            var (width, height) = (int.Parse(picture.Groups[1].Value), int.Parse(picture.Groups[2].Value));
            var pixels = new MemoryStream();
            // Inflates exactly Length bytes, starting just after "stream\n".
            new ZLibStream(new MemoryStream(bytes, picture.Index + picture.Length, int.Parse(picture.Groups[3].Value)), CompressionMode.Decompress).CopyTo(pixels);
            // Each pixel takes 3 bytes. The pixel taken is a quarter of the way in on the middle
            // row: with width 400 and height 600 that is (300 * 400 + 100) * 3, which is offset
            // 360300.
            return pixels.ToArray().AsSpan((height / 2 * width + width / 4) * 3, 3).ToArray();
        }

        var left = await LeftOfThePhoto(x => x.Flop = true);
        // Blue is above 200 and red below 60.
        Assert.True(left[2] > 200 && left[0] < 60, $"the left of the photo is {Convert.ToHexString(left)}, not blue");

        // A warmer colour and then the black and white filter: the photo is grey, as the filter
        // works on the warmed pixels and keeps them.
        left = await LeftOfThePhoto(x => (x.Temperature, x.FilterId) = (50, "BlackAndWhite"));
        // The picture counts as grey when its red and green are each within 8 of its blue.
        Assert.True(Math.Abs(left[0] - left[2]) < 8 && Math.Abs(left[1] - left[2]) < 8, $"the left of the photo is {Convert.ToHexString(left)}, not grey");
    }
}
