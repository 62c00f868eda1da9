/*
 * Renders the app's page and waits until its start-up steps have run, leaving product selection as
 * the top layer with its tile view. One test checks the order of the tiles and the product behind
 * each. The other pushes a message box through the facade and clicks its yes button in the markup.
 */
using Bunit;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.BlazorApp.Components.Pages;
using Fit.ZenmeNix.BlazorApp.Components.Views;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.Test.App;

/// <summary>
/// The app's page in its layout, rendered by bUnit on the started app: its views run the flows'
/// steps as they do in the browser.
/// </summary>
[Collection(nameof(KioskApp))]
public class HomeTest
{
    [Fact]
    public async Task HomeShowsTheStartUpStepsThenTheProductTilesOfTheCatalog()
    {
        await using var app = new KioskApp();
        var page = app.Render();

        page.WaitForAssertion(() =>
        {
            // Layers.Last() is the top layer, the step that is showing now.
            var layer = page.FindComponent<Home>().Instance.State.Layers.Last();
            Assert.IsType<SelectProductStep>(layer.Step);
            var view = page.FindComponent<SelectTileView>().Instance;
            // Matching ids show that the tile view on the page belongs to the top step and not to
            // an earlier layer.
            Assert.Equal(layer.Component.Id, view.StepComponentId);
            // Single requires each tile to hold exactly one child, and that child's Argument is
            // cast to Product to read its id.
            Assert.Equal(["Category.Prints.Name:Prints", "Category.Cards.Name:Card", "Category.PhotoBooks.Name:PhotoBook", "Category.Calendars.Name:Calendar"],
                view.Args.Tiles.Select(x => $"{x.Title.Key}:{((Product)x.Children.Single().Argument).Id}"));
        }, TimeSpan.FromSeconds(60));
    }

    [Fact]
    public async Task AMessageBoxStepHandsItsBoxAndAnswerToItsView()
    {
        await using var app = new KioskApp();
        var page = app.Render();
        // Waiting for the tiles means the start-up steps are done before the message box is put on
        // top.
        page.WaitForAssertion(() => page.FindComponent<SelectTileView>(), TimeSpan.FromSeconds(60));

        var answer = app.Facade.UserInterface.ShowMessageBox(new MessageBox { Title = "Order", Message = "Print it now?", YesText = "Print", NoText = "Later" });

        page.WaitForAssertion(() => Assert.Contains("Print it now?", page.Markup), TimeSpan.FromSeconds(30));
        page.FindAll("button").Single(x => x.TextContent.Trim() == "Print").Click();
        // Clicking the button with YesText must complete the answer with true; WaitAsync fails the
        // test after 30 seconds instead of letting it hang.
        Assert.True(await answer.WaitAsync(TimeSpan.FromSeconds(30)));
    }
}
