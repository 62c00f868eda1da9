using Fit.ZenmeNix.Application.UserInterface.Steps;
using UserInterfaceState = Fit.ZenmeNix.Application.UserInterface.State;

namespace Fit.Test.Orders;

/// <summary>
/// The firmware step of the application flow, with a newer firmware listed for the virtual
/// printer's model (DS620, firmware 1.10), whose update takes five seconds.
/// </summary>
[Collection(nameof(KioskApp))]
public class FirmwareTest
{
    [Fact]
    public async Task AtTheStartAPrinterIsUpdatedToTheNewerFirmwareListedForItsModel()
    {
        await using var app = new KioskApp();
        var firmwares = app.Facade.FileSystem.FirmwaresDirectory;
        try
        {
            File.WriteAllText(Path.Combine(firmwares.FullName, "Firmware.xml"), """<Firmwares><Firmware Model="DS620" Version="1.20" File="DS620.fw" /></Firmwares>""");
            File.WriteAllText(Path.Combine(firmwares.FullName, "DS620.fw"), "firmware");
            app.Render();
            await app.WaitFor<UserInterfaceState>(x => x.Layers.LastOrDefault()?.Step is UpdateFirmwareStep);
            var updating = DateTime.Now;
            await app.WaitFor<UserInterfaceState>(x => x.Layers.Last().Step is SelectProductStep);
            Assert.InRange(DateTime.Now - updating, TimeSpan.FromSeconds(4.5), TimeSpan.FromSeconds(60));
        }
        finally
        {
            firmwares.Delete(true);
        }
    }
}
