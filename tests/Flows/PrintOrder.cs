using AngleSharp.Dom;
using Bunit;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.ZenmeNix.BlazorApp.Components.Layouts;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using ImageMagick;
using ImageMagick.Drawing;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Flows;

/// <summary>
/// What the print-order tests share: a folder of two photos as the custom folder of the settings,
/// and the clicks that take an order of prints from the product tiles to its pages.
/// </summary>
internal static class PrintOrder
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Chooses Prints 10x15 and the folder, selects its two photos once their thumbnails have
    /// loaded, and goes on to the order's pages.
    /// </summary>
    public static async Task<OrderCreatorState> ToPages(KioskApp app, IRenderedComponent<MainLayout> page)
    {
        var folder = Directory.CreateTempSubdirectory("prints");
        foreach (var name in new[] { "a.jpg", "b.jpg" })
        {
            // Red on the left, blue on the right: a sheet shows both only if it shows the whole photo.
            using var photo = new MagickImage(MagickColors.Red, 600, 400);
            new Drawables().FillColor(MagickColors.Blue).Rectangle(300, 0, 600, 400).Draw(photo);
            photo.Write(Path.Combine(folder.FullName, name));
        }
        app.Facade.Settings.CustomDirectory1 = folder.FullName;
        // Until the printer monitor has seen the virtual printer, no product can be printed.
        await app.WaitFor<OrderCreatorState>(x => x.OutputProfileAvailability?.OnlinePrinters.Count > 0);

        foreach (var tile in new[] { "Prints", "Prints", "10x15 cm", folder.Name })
        {
            await Click(page, ".mud-paper", tile);
        }
        page.WaitForAssertion(() => Assert.Equal(2, page.FindComponents<PhotoPart>().Count(x => !x.Instance.Photo.IsLoading)), Wait);
        foreach (var photo in page.FindComponents<PhotoPart>())
        {
            await photo.InvokeAsync(() => photo.Find(".mud-paper").ClickAsync(new()));
        }
        await Next<EditProductStep>(app, page);
        return await app.WaitFor<OrderCreatorState>(x => x.OrderPages.Values.All(p => p.FlexyPage?.UserImages.Single().Files.Count > 0));
    }

    /// <summary>
    /// Goes on to the cart and confirms the order under a name with its Print or Save button.
    /// </summary>
    public static async Task Confirm(KioskApp app, IRenderedComponent<MainLayout> page, string button, string name)
    {
        await Next<CartStep>(app, page);
        await Click(page, "button", button);
        page.WaitForElement(".mud-dialog input").Change(name);
        await Click(page, "button", "OK");
    }

    /// <summary>
    /// Clicks the element that shows the text, on the top layer of the page once it is there.
    /// </summary>
    public static Task Click(IRenderedComponent<MainLayout> page, string selector, string text)
    {
        IElement Find() => page.FindAll(selector).Last(x => x.TextContent.Trim() == text);
        page.WaitForAssertion(() => Find(), Wait);
        // Not awaited: what a click opens, a dialog for one, may wait for the next click.
        return page.InvokeAsync(() => { _ = Find().ClickAsync(new()); });
    }

    /// <summary>
    /// Clicks Next until the user interface shows the step: a view runs one action at a time and
    /// drops a click that comes while another runs.
    /// </summary>
    public static async Task Next<TStep>(KioskApp app, IRenderedComponent<MainLayout> page)
    {
        for (var tries = 1; ; tries++)
        {
            await Click(page, "button", "Next");
            try
            {
                await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is TStep, 5);
                // The action that took the click ends when its wait dialog closes.
                page.WaitForAssertion(() => Assert.Empty(page.FindComponents<ProgressDialog>()), Wait);
                return;
            }
            catch (TimeoutException) when (tries < 10)
            {
            }
        }
    }
}
