using Bunit;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Orders;
using ImageMagick;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Flows;

/// <summary>
/// An order of prints as the kiosk's page takes it: product and format tiles, the folder of the
/// settings, the photos, the cart, and Print, which saves the order and prints it.
/// </summary>
[Collection(nameof(KioskApp))]
public class PrintOrderTest
{
    [Fact]
    public async Task TwoPhotosOfAFolderAreSavedAsAnOrderAndPrintedAsTwoSheetsOnTheVirtualPrinter()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        var state = await PrintOrder.ToPages(app, page);

        await PrintOrder.Confirm(app, page, "Print", "Smith");
        await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is PrintingOrderStep);

        var database = app.Services.GetRequiredService<IDatabaseContext>().Database;
        await app.WaitFor<UserInterfaceState>(_ => database.GetCollection<PrinterQueueDocumentPage>().Count(x => x.Status == PrinterQueueDocumentPageStatus.Printed) == 2, 120);
        Assert.Equal("Smith", database.GetCollection<Order>().FindById(state.CurrentOrderId).Name);
        var sheets = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "D3Data", "Local", "Temp"))
            .GetFiles("*---PC---Glossy.jpg", SearchOption.AllDirectories).Select(x => new MagickImage(x.FullName)).ToList();
        Assert.Equal(2, sheets.Count);
        Assert.All(sheets, sheet =>
        {
            Assert.Equal((1248u, 1844u), (sheet.Width, sheet.Height));
            Assert.All(new[] { PixelChannel.Red, PixelChannel.Blue }, x => Assert.InRange(sheet.Statistics().GetChannel(x)!.Mean, 80, 175));
        });
    }

    [Fact]
    public async Task TheFirstOrderAfterThePrintResolutionIsChangedInTheSettingsIsPrintedAtIt()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        // The settings are closed while the product tiles are shown, which reloads the catalog.
        await app.WaitFor<UserInterfaceState>(x => x.Layers.LastOrDefault()?.Step is SelectProductStep);
        app.Facade.Settings.PrintResolution = 600;
        await new SettingsStep().OnClosing(app.Facade);

        await PrintOrder.ToPages(app, page);
        await PrintOrder.Confirm(app, page, "Print", "Smith");
        var database = app.Services.GetRequiredService<IDatabaseContext>().Database;
        await app.WaitFor<UserInterfaceState>(_ => database.GetCollection<PrinterQueueDocumentPage>().Count(x => x.Status == PrinterQueueDocumentPageStatus.Printed) == 2, 120);
        // At 600 dpi the sheet keeps the doubled length and the width of 300 dpi.
        Assert.All(new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "D3Data", "Local", "Temp")).GetFiles("*.jpg", SearchOption.AllDirectories).Select(x => new MagickImageInfo(x.FullName)),
            x => Assert.Equal((1248u, 3688u), (x.Width, x.Height)));
    }
}
