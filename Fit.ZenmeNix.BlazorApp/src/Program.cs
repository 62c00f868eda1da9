/*
 * Builds and starts an ASP.NET Core host that serves API controllers and interactive
 * server-rendered Blazor components. Main first registers the UI libraries and Orleans. It then
 * prepares the app's directories and reads the configuration and printing options once,
 * registering them as singletons next to the app's services, database and domain objects. Runtime
 * checks pick the printer SDK and DataMind implementations for the current platform. After Build,
 * AppConfigurator.Configure runs before the request pipeline is set up and the host starts.
 */
using System.Xml.Serialization;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Shared;
using Fit.Flazor;
using LiteDB;
using Fit.Base;
using Fit.Base.Services;
using Fit.Base.Services.DataMind;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Base.Printing.Ixvono;
using Newtonsoft.Json;
using Fit.ZenmeNix.Application.Services;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.MacOS;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Virtual;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Windows;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Microsoft.AspNetCore.Hosting;
using MudExtensions.Services;
using Ljbc1994.Blazor.IntersectionObserver;
using MudBlazor.Services;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Fit.ZenmeNix.BlazorApp;

class Program
{
  private static void Main(string[] args)
  {
    var builder = WebApplication.CreateBuilder(args);

    builder.Services.AddControllers();

    // Add services to the container.
    builder.Services.AddRazorComponents()
           .AddInteractiveServerComponents();
    builder.Services.AddMudServices(mud =>
                                    {
                                      // Snackbars stack at the bottom left with the oldest on top,
                                      // stay visible for 2000 ms and fade in and out over 200 ms
                                      // each, and identical messages are not merged.
                                      mud.SnackbarConfiguration.PositionClass = MudBlazor.Defaults.Classes.Position.BottomLeft;
                                      mud.SnackbarConfiguration.PreventDuplicates = false;
                                      mud.SnackbarConfiguration.NewestOnTop = false;
                                      mud.SnackbarConfiguration.ShowCloseIcon = true;
                                      mud.SnackbarConfiguration.VisibleStateDuration = 2000;
                                      mud.SnackbarConfiguration.HideTransitionDuration = 200;
                                      mud.SnackbarConfiguration.ShowTransitionDuration = 200;
                                      mud.SnackbarConfiguration.SnackbarVariant = MudBlazor.Variant.Filled;
                                    }
    );
    builder.Services.AddMudExtensions();
    builder.Services.AddIntersectionObserver();


    // Configure Orleans
    builder.AddOrleansConfiguration();

    var fileSystem = ProgramHelper.GetAppFileSystem();

    // The TemporaryContext directory is deleted and then recreated before any service is built, so
    // it exists when the services first use it.
    TemporaryContext.TemporaryDirectory = new DirectoryInfo(fileSystem.TempDirectory.FullName).GetChildDirectory("TemporaryContext");
    TemporaryContext.TemporaryDirectory.SafeDelete();
    TemporaryContext.TemporaryDirectory.EnsureExists();

    // Points TestCode at the Catalog folder under the program data directory.
    TestCode.BaseDir = fileSystem.ProgramDataDirectory.GetChildDirectory("Catalog").FullName;

    // This configuration is read once at startup and is used both for the singleton registration
    // and for the printer SDK choice below.
    var appConfiguration = ProgramHelper.GetAppConfiguration(fileSystem);
    var ixvonoSystemOptions = ProgramHelper.GetIxvonoSystemOptions();
    

    builder.Services.AddSingleton<AppFacade>();
    builder.Services.AddSingleton<ITranslationServiceProvider>(new ExcelTranslationServiceProvider(fileSystem.ProgramDataDirectory.GetChildDirectory("Translations")));
    builder.Services.AddSingleton<TranslationService>();

    builder.Services.AddSingleton<AppConfigurator>();
    builder.Services.AddSingleton(fileSystem);
    builder.Services.AddSingleton(appConfiguration);    
    builder.Services.AddSingleton(ixvonoSystemOptions);
    builder.Services.AddSingleton<IFlexyImageCorrectionToImageModificationService, FlexyImageCorrectionToImageModificationService>();
    builder.Services.AddSingleton<AppOperations>();

    builder.Services.AddDatabase(fileSystem);
    builder.Services.AddDomainObjects();

    // Any configured virtual printer takes precedence over the operating-system checks, even on
    // Windows or macOS.
    if (appConfiguration.IxvonoSdk.VirtualPrinters.Count > 0)
    {
      // The lambda reads the configuration again on each call, so the virtual printer list comes
      // from the current settings rather than the startup snapshot.
      builder.Services.AddSingleton<IIxvonoSdkInterface>(new VirtualIxvonoSdkInterface(() => { return ProgramHelper.GetAppConfiguration(fileSystem).IxvonoSdk.VirtualPrinters; }, ixvonoSystemOptions, fileSystem.TempDirectory));
    } 
    else if (OperatingSystem.IsWindows())
    {
      builder.Services.AddSingleton<IIxvonoSdkInterface, WindowsIxvonoSdkInterface>(); // Ixvono.Sdk
    } 
    else
    if (OperatingSystem.IsMacOS())
    {
      builder.Services.AddSingleton<IIxvonoSdkInterface, MacOSIxvonoSdkInterface>(); // Ixvono.Sdk
    }

    // The native DataMind libraries exist for Windows and macOS only; on other operating systems
    // a pass-through stand-in leaves the pixels as they are.
    if (OperatingSystem.IsWindows())
    {
      builder.Services.AddSingleton<IDataMindInterface, WindowsDataMindInterface>();
    }
    else
    if (OperatingSystem.IsMacOS())
    {
      builder.Services.AddSingleton<IDataMindInterface, MacOSDataMindInterface>();
    }
    else
    {
      builder.Services.AddSingleton<IDataMindInterface, PassThroughDataMindInterface>();
    }

    // DataMindService is registered after the platform-specific IDataMindInterface it may depend
    // on.
    builder.Services.AddSingleton<DataMindService>();

    var app = builder.Build();

    // This call needs the built service provider, so it must come after Build, and it runs before
    // any request is handled.
    app.Services.GetRequiredService<AppConfigurator>().Configure();

    // Configure the HTTP request pipeline.
    if (!app.Environment.IsDevelopment())
    {
      // Only outside Development are errors sent to the /Error page, and HSTS is enabled in the
      // same case.
      app.UseExceptionHandler("/Error", createScopeForErrors: true);
      // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
      app.UseHsts();
    }

    app.UseHttpsRedirection();
    app.UseStaticFiles();
    app.UseAntiforgery();

    // Controller routes are mapped next to the Razor components, so API endpoints and pages are
    // served by the same host.
    app.MapControllers();

    app.MapRazorComponents<BlazorApp.Components.App>()
       .AddInteractiveServerRenderMode();

    // Run blocks until the host shuts down.
    app.Run();
  }
}
