/*
 * Maps each monitored printer's status to a MudBlazor color. On request, it opens a message box
 * with the printer's localized details, taking the inch media text when the unit setting is inches
 * and the plain media text otherwise.
 */
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Immutable;
using System.Net;

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public partial class PrintersMonitorPart
{
    public Fit.ZenmeNix.Application.PrinterMonitor.State State { get; set; }

    public Color GetColorByPrinter(OutputProfilePrinter printer)
    {
        // Warning and Error get their own colors; any other status value falls through to Success.
        return printer.Status switch
        {
            OutputProfilePrinterStatus.Warning => Color.Warning,
            OutputProfilePrinterStatus.Error => Color.Error,
            _ => Color.Success,
        };
    }

    private Task DisplayInfo(OutputProfilePrinter printer)
    {
        // The unit setting is matched without regard to case; any value other than "Inches" keeps
        // the default Media text.
        bool inInches = Facade.Settings.UnitOfMeasure.SafeEquals("Inches", StringComparison.OrdinalIgnoreCase);
        List<(string Description, string Value)> infos =
        [
            ("Model", printer.Model),
            ("SerialNumber",  printer.SerialNumber),
            ("Media", inInches ? printer.MediaInInches : printer.Media),
            ("RemainingPaper",  printer.RemainingPaper),
            ("Status",  printer.StatusDescription),
            ("Firmware",  printer.FirmwareVersion),
            ("MediaLotNo", printer.MediaLotNo)
        ];

        // Extension status is listed only when its value is positive; zero or negative values add
        // no entry.
        if (printer.ExtensionStatusValue > 0)
        {
            infos.Add(("ExtensionStatus",  printer.ExtensionStatusDescription));
        }

        // Each entry becomes a localized heading followed by its HTML-encoded value, so angle
        // brackets in printer text show as text. Entries are separated by blank lines and wrapped
        // as MarkupString so the headings render.
        string message = string.Join("<br /><br />", infos.Select(x => $"<h3>{T[x.Description]}</h3>" + WebUtility.HtmlEncode(x.Value)));
        return DialogService.ShowMessageBox(printer.Model, (MarkupString)message, T["Ok"]!);
    }
}
