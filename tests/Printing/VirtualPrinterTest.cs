using Fit.ZenmeNix.Base.Printing.Ixvono;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Virtual;
using System.Reflection;
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;
using ImageMagick;
using static Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoPrinter;
using static Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSystemOptions;

namespace Fit.Test.Printing;

public class VirtualPrinterTest
{
    /// <summary>
    /// One model, one 4x6 media size, one glossy finish and the two statuses that every table has.
    /// </summary>
    public static IxvonoSystemOptions Options()
    {
        var options = new IxvonoSystemOptions
        {
            DerivedMediaSizes = [],
            DuplexRules = [],
            RewindRules = [],
            ExtensionStatuses = [new ExtensionStatus { Value = 0, Description = "None" }],
            MediaClasses = [new MediaClass { Id = "Normal", MediaLotNo = "" }],
            MediaSizes = [new MediaSize { Id = "PC", Media = "4x6", SetMediaSize = 1, Width = 4, Length = 6, ProductFormat = "10x15" }],
            Models = [new Model { Id = "DS620", DeviceID = 620 }],
            OvercoatFinishes = [new OvercoatFinish { Id = "Glossy", SetOvercoatFinish = 0 }],
            Rules = [new Rule { Models = "DS620", MediaSize = "PC", Width = 120, Height = 180, TransmissionDataArea = "0,0,120,180" }],
            Statuses =
            [
                new Status { Code = "STATUS_BASE", Value = "10000" },
                new Status { Code = "STATUS_USUALLY_IDLE", BaseCode = "STATUS_BASE", Value = "1", ActivityType = "I" },
                new Status { Code = "STATUS_SYSTEM_ERR01", BaseCode = "STATUS_BASE", Value = "2", ActivityType = "E" },
            ],
        };
        options.Load(false);
        return options;
    }

    [Fact]
    public async Task PrintingAnImageWritesItsSheetAsAJpegInThePrintersFolder()
    {
        var output = Directory.CreateTempSubdirectory();
        var (printer, printed) = await PrintAPhoto(Options(), output, sdk => sdk);

        Assert.Equal(("DS620", "PC", 101L), (printer.Model, printer.MediaSize, printed.Single().ExpectedCounterP));
        var sheet = Assert.Single(output.GetDirectories("V1").Single().GetFiles());
        Assert.EndsWith("---PC---Glossy.jpg", sheet.Name);
        Assert.Equal(101, printer.GetCounterP());
    }

    [Fact]
    public async Task ASimplexSheetOnMediaWithASlitterIsConfiguredToBeCut()
    {
        var options = Options();
        options.MediaSizes[0].Slitter = 2.0;
        var recorder = DispatchProxy.Create<IIxvonoSdkInterface, ConfigurationRecorder>();
        await PrintAPhoto(options, Directory.CreateTempSubdirectory(), sdk => { ((ConfigurationRecorder)(object)recorder).Sdk = sdk; return recorder; });

        // The sheet's configuration (the other sets only the finish) cuts it at 2 inches, in hundredths.
        Assert.Equal((ushort)200, ((ConfigurationRecorder)(object)recorder).Configurations.Single(x => x.MediaSize != null).SlitterPosition);
    }

    /// <summary>
    /// Prints a red photo on the virtual printer V1, which writes its sheets into output, through the
    /// SDK that sdk makes of the virtual one.
    /// </summary>
    private static async Task<(IxvonoPrinter Printer, List<PrintedImage> Printed)> PrintAPhoto(IxvonoSystemOptions options, DirectoryInfo output, Func<IIxvonoSdkInterface, IIxvonoSdkInterface> sdk)
    {
        var printers = new List<VirtualIxvonoSdkPrinter> { new() { SerialNo = "V1", DeviceID = 620, Media = "4x6", Status = 0x10001 } };
        var service = new IxvonoService(sdk(new VirtualIxvonoSdkInterface(() => printers, options, output)), options);
        var photo = new FileInfo(Path.Combine(output.FullName, "photo.png"));
        new MagickImage(MagickColors.Red, 60, 90).Write(photo.FullName);

        var printer = service.GetPrinters().Single();
        printer.VerifyPrinterRestart();
        return (printer, await printer.Print([new PrintImage { Id = "p1", MediaSize = printer.MediaSize, OvercoatFinish = "Glossy", Dpi = 300, Compose = () => Task.FromResult(photo) }]));
    }

    /// <summary>
    /// Passes every call on to the SDK and keeps the configurations that the printers are sent.
    /// </summary>
    public class ConfigurationRecorder : DispatchProxy
    {
        public IIxvonoSdkInterface Sdk { get; set; } = null!;
        public List<IxvonoSdkPrinterConfiguration> Configurations { get; } = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method!.Name == nameof(IIxvonoSdkInterface.ConfigurePrinter))
            {
                Configurations.Add((IxvonoSdkPrinterConfiguration)args![1]!);
            }
            try
            {
                // The printers found call the SDK back through this recorder; a printer's port is
                // its place in the list.
                var result = method.Invoke(Sdk, args);
                return result is List<IxvonoSdkPrinter> found ? found.Select((x, i) => new IxvonoSdkPrinter((IIxvonoSdkInterface)(object)this, i, x.DeviceID, 0)).ToList() : result;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException!;
            }
        }
    }
}
