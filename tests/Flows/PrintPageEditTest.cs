/*
 * Drives an order of prints to its pages, then opens three flows directly through the facade's
 * user interface and checks the order creator's state after each one. The edit dialog rotates one
 * page's crop. The variant flow changes that page's size. The second variant flow adds a page of
 * that size. Closed and Variant are shared by these steps: Closed waits for the edit-product step
 * to be back on top before it reads the order, so each flow ends before the next one opens.
 */
using Bunit;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using MudBlazor;
using OrderCreatorState = Fit.ZenmeNix.Application.OrderCreator.State;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Flows;

/// <summary>
/// The pages of an order of prints, changed by the page's edit dialog and by the variant dialog.
/// </summary>
[Collection(nameof(KioskApp))]
public class PrintPageEditTest
{
    [Fact]
    public async Task RotatingAPagesCropAndChoosingAVariantChangeTheOrdersPages()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        var id = (await PrintOrder.ToPages(app, page)).OrderPages.Keys.First();
        // A dialog's step ends when the dialog closes, and the pages show again.
        async Task<OrderCreatorState> Closed()
        {
            await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is EditProductStep);
            return await app.Facade.GetState<OrderCreatorState>();
        }

        await app.Facade.UserInterface.OpenFlow(new EditSinglePhotoPageFlow(id));
        page.WaitForComponent<EditSinglePhotoPageDialog>();
        await PrintOrder.Click(page, "button", "Rotate");
        // The rotation is confirmed in the order creator's state, not in the view: once rotated,
        // the page's frame is taller than it is wide.
        await app.WaitFor<OrderCreatorState>(x => x.OrderPages[id].FlexyPage.Height > x.OrderPages[id].FlexyPage.Width);
        // The button in the dialog's title closes the edit dialog.
        await page.InvokeAsync(() => page.Find(".mud-dialog-title button").Click());
        // A snapshot taken after the rotation; both variant flows below take their product and
        // options from it.
        var pages = (await Closed()).OrderPages;

        async Task<OrderCreatorState> Variant(Flow flow)
        {
            await app.Facade.UserInterface.OpenFlow(flow);
            IRenderedComponent<MudSelect<string>> size = null!;
            // Single throws while no select or more than one is labelled Size, so WaitForAssertion
            // keeps retrying until the variant dialog has rendered its select.
            page.WaitForAssertion(() => size = page.FindComponents<MudSelect<string>>().Single(x => x.Instance.Label == "Size"));
            // Raises the select's ValueChanged directly instead of opening its list.
            await size.InvokeAsync(() => size.Instance.ValueChanged.InvokeAsync("15x20"));
            await PrintOrder.Click(page, "button", "OK");
            return await Closed();
        }
        var changed = await Variant(new ChangeSinglePhotoProductVariantFlow(pages[id].Product, pages[id].ProductOptions, [id]));
        // The change leaves two pages: the edited one is now 15x20, and the other is still 10x15.
        // Order() sorts the formats so the check does not depend on dictionary order.
        Assert.Equal(["10x15", "15x20"], changed.OrderPages.Values.Select(x => x.ProductOptions["Format"]).Order());
        var added = await Variant(new AddSinglePhotoProductVariantFlow(pages[id].Product, pages[id].ProductOptions, [pages.Keys.Last()]));
        // Three formats where there were two shows that this flow added a page rather than
        // changing one.
        Assert.Equal(["10x15", "15x20", "15x20"], added.OrderPages.Values.Select(x => x.ProductOptions["Format"]).Order());
    }
}
