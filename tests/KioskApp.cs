using Bunit;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.BlazorApp.Components.Layouts;
using Fit.ZenmeNix.BlazorApp.Components.Pages;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Ljbc1994.Blazor.IntersectionObserver;
using Microsoft.AspNetCore.Mvc.Testing;
using MudBlazor.Services;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test;

/// <summary>
/// The kiosk app itself, started by its own Program.Main on a test server, with the D3Data folder
/// beside the tests as its data: what a run leaves there (database, orders, logs, temporary and
/// printed files) is removed first. Its page renders through bUnit, where the views play their part
/// in the flows as in the browser.
/// </summary>
internal sealed class KioskApp : WebApplicationFactory<Fit.ZenmeNix.BlazorApp.Program>
{
    private readonly BunitContext context = new();

    /// <param name="restart">Keeps what the previous run left, as the program finds it when it
    /// starts again.</param>
    public KioskApp(bool restart = false)
    {
        var data = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "D3Data"));
        foreach (var name in restart ? [] : new[] { "Roaming", "Local", "Personal" })
        {
            data.GetChildDirectory(name, false).SafeDelete();
        }
        _ = Server;
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        // The browser's layout: an element measures 800 x 600 pixels.
        context.JSInterop.Setup<BoundingRect>("getElementBoundingRect", _ => true).SetResult(new BoundingRect { Width = 800, Height = 600 });
        context.Services.AddMudServices();
        context.Services.AddIntersectionObserver();
        context.Services.AddFallbackServiceProvider(Services.CreateScope().ServiceProvider);
    }

    public AppFacade Facade => Services.GetRequiredService<AppFacade>();

    /// <summary>
    /// The calls that the page made to its JavaScript.
    /// </summary>
    public BunitJSInterop JSInterop => context.JSInterop;

    /// <summary>
    /// The silo takes free ports, so that test runs beside a running app don't collide.
    /// </summary>
    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder) =>
        builder.ConfigureServices(services => services.Configure<Orleans.Configuration.EndpointOptions>(x => (x.SiloPort, x.GatewayPort) = (MockRunner.FreePort(), MockRunner.FreePort())));

    public CatalogData Catalog => Global.Catalog;

    /// <summary>
    /// Loads the catalog as the order creator does when an order starts.
    /// </summary>
    public void LoadCatalog() => TestCode.ReloadCatalog(Services, Facade.Configuration.Catalog);

    /// <summary>
    /// The printers online now, as the printer monitor reads them.
    /// </summary>
    public OutputProfileAvailability Availability() =>
        new() { OnlinePrinters = Catalog.OutputProfiles.SelectMany(x => x.GetOnlinePrinters()).ToList() };

    public SelectedOptionsContext Context(Product product, SelectedOptions options) => new()
    {
        OutputProfileAvailability = Availability(),
        ProductConfiguration = product.Configuration,
        ProductOptions = Catalog.ProductOptions.ToDictionary(),
        SelectedOptions = options,
    };

    /// <summary>
    /// Renders the app's page in its layout, which opens the application flow.
    /// </summary>
    public IRenderedComponent<MainLayout> Render() => context.Render<MainLayout>(p => p.Add(x => x.Body, b =>
    {
        b.OpenComponent<Home>(0);
        b.CloseComponent();
    }));

    /// <summary>
    /// Reads a state until it satisfies the condition, as a screen waits for its next render.
    /// </summary>
    public async Task<T> WaitFor<T>(Func<T, bool> condition, int seconds = 60)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (true)
        {
            var state = await Facade.GetState<T>();
            if (condition(state)) return state;
            if (DateTime.Now > until) throw new TimeoutException($"{typeof(T).FullName} did not get there: {(state is UserInterfaceState ui ? ui.Layers.LastOrDefault()?.Step : state)}");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Waits until no action of a view is under way: the views' actions share one lock of the
    /// process (FlazorView.Dispatch), and a click while one runs is skipped.
    /// </summary>
    public static async Task ViewActionsDone()
    {
        var viewActions = (SemaphoreSlim)typeof(Fit.Flazor.FlazorView).GetField("semaphore", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
        if (await viewActions.WaitAsync(TimeSpan.FromSeconds(60))) viewActions.Release();
    }

    public override async ValueTask DisposeAsync()
    {
        // An action still under way when the page goes would keep the views' lock for good.
        await ViewActionsDone();
        await context.DisposeAsync();
        // Photos and page pictures still in the making would go on reporting to the order creator
        // once its silo has gone, which ends the test process: the order creator stops making them
        // while the silo still hears the last ones.
        await Facade.OrderCreator.Reset();
        await Task.Delay(1000);
        await base.DisposeAsync();
    }
}

[CollectionDefinition(nameof(KioskApp), DisableParallelization = true)]
public class KioskAppCollection;
