using Bunit;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Virtual;
using Fit.ZenmeNix.BlazorApp;
using Fit.ZenmeNix.BlazorApp.Components.Layouts;
using Fit.ZenmeNix.BlazorApp.Components.Pages;
using Fit.ZenmeNix.BlazorApp.Components.Views;
using MudBlazor.Services;

namespace Fit.Test.App;

/// <summary>
/// The app's page in its layout, rendered by bUnit against an in-process silo that holds the
/// program's services on a copy of D3Data, with no printer connected.
/// </summary>
[Collection(nameof(Kiosk))]
public class HomeTest
{
    [Fact]
    public Task HomeRendersTheViewOfTheCurrentStep() => Run(async (page, facade) =>
    {
        // The application flow runs its start-up steps and stops at the printer check.
        page.WaitForAssertion(() =>
        {
            var layer = page.FindComponent<Home>().Instance.State.Layers.Last();
            Assert.IsType<VerifyConnectedPrintersStep>(layer.Step);
            var view = page.FindComponent<MessageView>().Instance;
            Assert.Equal(layer.Component.Id, view.StepComponentId);
            Assert.Equal("View.VerifyConnectedPrintersStep.Text", view.Message.Text);
        }, TimeSpan.FromSeconds(30));
    });

    [Fact]
    public Task AMessageBoxStepHandsItsBoxAndAnswerToItsView() => Run(async (page, facade) =>
    {
        page.WaitForAssertion(() => page.FindComponent<MessageView>(), TimeSpan.FromSeconds(30));

        var answer = facade.UserInterface.ShowMessageBox(new MessageBox { Title = "Order", Message = "Print it now?", YesText = "Print", NoText = "Later" });

        page.WaitForAssertion(() => Assert.Contains("Print it now?", page.Markup), TimeSpan.FromSeconds(30));
        page.FindAll("button").Single(x => x.TextContent.Trim() == "Print").Click();
        Assert.True(await answer.WaitAsync(TimeSpan.FromSeconds(30)));
    });

    private static async Task Run(Func<IRenderedComponent<MainLayout>, AppFacade, Task> test)
    {
        using var kiosk = new Kiosk();
        var options = ProgramHelper.GetIxvonoSystemOptions();
        await new MockRunner(services => services
            .AddSingleton(kiosk.FileSystem)
            .AddSingleton(kiosk.Configuration)
            .AddSingleton(options)
            .AddSingleton<IIxvonoSdkInterface>(new VirtualIxvonoSdkInterface(() => [], options, kiosk.FileSystem.TempDirectory))
            .AddSingleton<AppFacade>()
            .AddSingleton<ITranslationServiceProvider>(new ExcelTranslationServiceProvider(kiosk.FileSystem.ProgramDataDirectory.GetChildDirectory("Translations")))
            .AddSingleton<TranslationService>()
            .AddSingleton<AppOperations>()
            .AddDatabase(kiosk.FileSystem)
            .AddDomainObjects()).ExecuteAsync(async sp =>
        {
            ServiceLocator.Configure(sp);
            await using var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.Services.AddMudServices();
            context.Services.AddFallbackServiceProvider(sp);
            var page = context.Render<MainLayout>(p => p.Add(x => x.Body, b =>
            {
                b.OpenComponent<Home>(0);
                b.CloseComponent();
            }));
            await test(page, sp.GetRequiredService<AppFacade>());
        });
    }
}
