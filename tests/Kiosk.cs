using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.BlazorApp;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Virtual;
using Fit.ZenmeNix.Domain;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.Test;

/// <summary>
/// A copy of the app's D3Data in a temporary folder, with the configuration, printer options,
/// services and catalog set up from it by the program's own helpers.
/// </summary>
public sealed class Kiosk : IDisposable
{
    public Kiosk()
    {
        var root = Directory.CreateTempSubdirectory("kiosk");
        CopyDirectory(new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "D3Data")), root);
        FileSystem = new AppFileSystem(root);
        TestCode.BaseDir = FileSystem.CatalogDirectory.FullName;
        Configuration = ProgramHelper.GetAppConfiguration(FileSystem);
        var options = ProgramHelper.GetIxvonoSystemOptions();
        Services = new ServiceCollection()
            .AddSingleton(FileSystem)
            .AddSingleton(Configuration)
            .AddSingleton(options)
            .AddSingleton<IIxvonoSdkInterface>(new VirtualIxvonoSdkInterface(() => Configuration.IxvonoSdk.VirtualPrinters, options, FileSystem.TempDirectory))
            .AddDatabase(FileSystem)
            .AddDomainObjects()
            .BuildServiceProvider();
        TestCode.ReloadCatalog(Services, Configuration.Catalog);
    }

    public AppFileSystem FileSystem { get; }
    public AppConfiguration Configuration { get; }
    public ServiceProvider Services { get; }
    public CatalogData Catalog => Global.Catalog;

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

    public void Dispose()
    {
        Services.Dispose();
        FileSystem.BaseDirectory.SafeDelete();
    }

    private static void CopyDirectory(DirectoryInfo from, DirectoryInfo to)
    {
        foreach (var file in from.GetFiles("*", SearchOption.AllDirectories))
        {
            var target = new FileInfo(Path.Combine(to.FullName, Path.GetRelativePath(from.FullName, file.FullName)));
            target.Directory!.Create();
            file.CopyTo(target.FullName);
        }
    }
}
