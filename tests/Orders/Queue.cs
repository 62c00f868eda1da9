using AngleSharp.Dom;
using Bunit;
using Fit.Base.Utils;
using Fit.Test.Flows;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.ZenmeNix.BlazorApp.Components.Layouts;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.Test.Orders;

/// <summary>
/// What the order and print-queue tests share: the virtual printer's status, the print queue, the
/// printed sheets and the orders dialog of the app bar.
/// </summary>
internal static class Queue
{
    /// <summary>
    /// Puts the virtual printer in error (STATUS_SYSTEM_ERR01) or takes it out, through a
    /// configuration file among the app's local data, which the next start of the app removes.
    /// </summary>
    public static void PrinterError(KioskApp app, bool error)
    {
        var file = app.Facade.FileSystem.LocalConfigurationDirectory.GetChildFile("VirtualPrinter.conf");
        if (!error)
        {
            file.Delete();
            return;
        }
        var conf = File.ReadAllText(app.Facade.FileSystem.ProgramConfigurationDirectory.GetChildFile("VirtualPrinter.conf").FullName);
        File.WriteAllText(file.FullName, conf.Replace("Status = 65537", "Status = 524289"));
    }

    public static int Pages(KioskApp app, PrinterQueueDocumentPageStatus status) =>
        app.Services.GetRequiredService<IDatabaseContext>().Database.GetCollection<PrinterQueueDocumentPage>().Count(x => x.Status == status);

    /// <summary>
    /// The sheets that the virtual printer printed.
    /// </summary>
    public static int Sheets(KioskApp app) => app.Facade.FileSystem.TempDirectory.GetFiles("*---*.jpg", SearchOption.AllDirectories).Length;

    /// <summary>
    /// Opens the orders dialog from the app bar's menu, once it lists the order as the condition
    /// wants it.
    /// </summary>
    public static async Task<IRenderedComponent<OrdersDialog>> OpenOrders(IRenderedComponent<MainLayout> page, string status)
    {
        await page.InvokeAsync(() => page.Find(".mud-menu button").Click());
        await PrintOrder.Click(page, ".mud-menu-item", "Orders");
        IRenderedComponent<OrdersDialog> dialog = null!;
        page.WaitForAssertion(() => Assert.Contains(status, (dialog = page.FindComponent<OrdersDialog>()).Find("tbody tr").TextContent), TimeSpan.FromSeconds(60));
        return dialog;
    }

    /// <summary>
    /// Clicks a button of the dialog's first order once it is enabled: 1 print (or resume),
    /// 2 pause, 3 stop, 4 edit (0 expands the row).
    /// </summary>
    public static Task Click(IRenderedComponent<OrdersDialog> dialog, int button)
    {
        IElement Button() => dialog.Find("tbody tr").QuerySelectorAll("button")[button];
        dialog.WaitForAssertion(() => Assert.False(Button().HasAttribute("disabled")), TimeSpan.FromSeconds(60));
        return dialog.InvokeAsync(() => Button().Click());
    }
}
