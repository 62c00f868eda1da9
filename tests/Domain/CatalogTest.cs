/*
 * Loads the kiosk's catalog and checks its products: their order and types, that each default
 * option set fills every option key, and that each default gives at least one logical page. It
 * checks the page size each Prints format gives. It also builds a two-copy print order from a
 * solid blue photo and checks its envelope and the composed PNG.
 */
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Fit.ZenmeNix.Domain.Orders;
using ImageMagick;

namespace Fit.Test.Domain;

[Collection(nameof(KioskApp))]
public class CatalogTest
{
    [Fact]
    public async Task CatalogFromSystemConfListsItsFourProductsEachWithAFullDefaultSelection()
    {
        await using var kiosk = new KioskApp();
        kiosk.LoadCatalog();

        Assert.Equal(["Prints:PrintProduct", "Card:CardProduct", "PhotoBook:PhotoBookProduct", "Calendar:CalendarProduct"],
            kiosk.Catalog.Products.Select(x => $"{x.Id}:{x.GetType().Name}"));
        // Prints offers exactly these two formats, which the next test turns into page sizes.
        Assert.Equal(["10x15", "15x20"], kiosk.Catalog.Products[0].Configuration.AvailableOptions["Format"]);
        foreach (var product in kiosk.Catalog.Products)
        {
            // Defaults are built from the printers' current availability and the catalog's option
            // definitions.
            var options = product.CreateProductOptions(kiosk.Availability(), product.Configuration, kiosk.Catalog.ProductOptions.ToDictionary());
            // The message names the product and option key whose default came out null.
            Assert.All(product.Configuration.AllOptions, key => Assert.False(options.GetValueOrDefault(key) is null, $"{product.Id}.{key}"));
            Assert.NotEmpty(product.GetLogicalPages(kiosk.Context(product, options)));
        }
    }

    [Fact]
    public async Task TheFormatChosenPicksTheMediaSizeWhoseSheetSizesThePage()
    {
        await using var kiosk = new KioskApp();
        kiosk.LoadCatalog();
        var prints = kiosk.Catalog.Products.Single(x => x.Id == "Prints");

        (double, double) PageSize(string format)
        {
            // Single asserts that a print has exactly one logical page.
            var page = prints.GetLogicalPages(kiosk.Context(prints, new SelectedOptions { ["Format"] = format, ["PaperFinish"] = "Glossy" })).Single();
            return (page.FixedSide, page.MaxLength);
        }

        Assert.Equal((1248, 1844), PageSize("10x15"));
        Assert.Equal((1848, 2444), PageSize("15x20"));
    }

    [Fact]
    public async Task APrintOrderMakesOneEnvelopeOfItsCopiesAndItsPageComposesToAPng()
    {
        await using var kiosk = new KioskApp();
        kiosk.LoadCatalog();
        var prints = (SinglePhotoProduct)kiosk.Catalog.Products.Single(x => x.Id == "Prints");
        var options = new SelectedOptions { ["Format"] = "15x20", ["PaperFinish"] = "Matte", ["ImageStretch"] = "UniformToFill" };
        var order = new Order();
        // The composer and GetEnvelopes find the order's files in this folder, named by the
        // order's id.
        var orderDirectory = kiosk.Services.GetRequiredService<IDatabaseContext>().OrdersDirectory.CreateSubdirectory(order.Id);
        new MagickImage(MagickColors.Blue, 300, 200).Write(Path.Combine(orderDirectory.FullName, "photo.jpg"));
        // The UserImage refers to the file written above by its name "photo" and gives the same
        // 300×200 size.
        var flexyPage = prints.CreateFlexyPageFromUserImage(kiosk.Context(prints, options), new UserImage("photo", 300, 200, DateTime.Now), null);
        File.WriteAllText(Path.Combine(orderDirectory.FullName, "page.json"), flexyPage.Serialize());
        order.Prints.Add(new OrderPage { ProductId = prints.Id, ProductOptions = options, FlexyPageFileName = "page.json", Quantity = 2 });

        // Quantity 2 of one page gives a single envelope holding two pages.
        var envelope = Assert.Single(order.GetEnvelopes(kiosk.Catalog, kiosk.Availability(), orderDirectory, true));

        Assert.Equal(2, envelope.Pages.Count);
        // Format 15x20 with Matte gives output options MediaSize "6x8" and OvercoatFinish "Matte".
        Assert.All(envelope.Pages, x => Assert.Equal(("6x8", "Matte"), (x.OutputProfileOptions["MediaSize"], x.OutputProfileOptions["OvercoatFinish"])));
        var png = await kiosk.Services.GetRequiredService<FlexyPageComposer>().Compose(kiosk.Catalog, order.Id, "page.json", null);
        using var composed = new MagickImage(png.FullName);
        // Only the area is compared, so 2444×1848 passes whichever way round the sheet is
        // composed.
        Assert.Equal(2444u * 1848u, composed.Width * composed.Height);
        var centre = composed.GetPixels().GetPixel((int)composed.Width / 2, (int)composed.Height / 2).ToColor()!;
        // UniformToFill scales the all-blue photo to cover the page, so the centre pixel is nearly
        // pure blue.
        Assert.True(centre.B > 0xF0 && centre.R < 0x10, $"the photo fills the page: {centre}");
    }
}
