/*
 * Updates printer firmware on a background task from a Firmware.xml catalog in the firmwares
 * directory, and does nothing if that file is absent. For each listed printer it takes the first
 * untyped Firmware entry for the printer's model. It updates only when the printer's version lies
 * in the range from FromVersion up to, but not including, Version. The firmware file and any
 * ColorData files are resolved in the same directory and passed to the printer.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing.Ixvono;
using System.Xml.Linq;
using System.Xml;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class UpdateFirmwareStep : GoingForwardExecuteTaskStep {
    protected override async Task DoExecute(AppFacade facade) {
        await Task.Run(() => {
            var firmwaresDirectory = facade.FileSystem.FirmwaresDirectory;
            var pp = ServiceLocator.GetService<IxvonoService>();
            var firmwareFile = DirectoryUtils.GetChildFile(firmwaresDirectory, "Firmware.xml");
            if (!firmwareFile.Exists)
                return;
            var firmwares = XElement.Load(firmwareFile.FullName);
            foreach (var p in pp.GetPrinters()) {

                // Select a Firmware file for this printer
                var firmware = GetFirmwareByModel(firmwares, p.Model, string.Empty);
                if (firmware == null)
                    continue;

                // Don't update if the printer version is older than the minimum required version
                var fromVersion = firmware.GetAttributeDecimalValueOrDefault("FromVersion", decimal.Zero);
                if (p.FirmwVersionNumber < fromVersion)
                    continue;

                // Already up to date
                var version = XmlConvert.ToDecimal(firmware.Attribute("Version").Value);
                // Example: a printer at 1.10 with FromVersion 1.00 and Version 1.20 is updated,
                // while one at 1.20 or 0.90 is skipped.
                if (p.FirmwVersionNumber >= version)
                    continue;

                // Extract all paths of files
                var file = DirectoryUtils.GetChildFile(firmwaresDirectory, firmware.Attribute("File").Value);
                var colorDataElements = firmware.Descendants("ColorData").ToList();
                var colorDataFiles = new List<FileInfo>();
                foreach (var colorDataElement in colorDataElements)
                    colorDataFiles.Add(DirectoryUtils.GetChildFile(firmwaresDirectory, colorDataElement.Attribute("File").Value));
                p.UpdateFirmware(file, colorDataFiles);
            }
        });
    }
    protected override string GetMessage() {
        return "FirmwareUpdating";
    }
    private static XElement GetFirmwareByModel(XElement element, string model, string type) {
        // The model match is an exact, case-sensitive comparison, and Type must be absent or
        // empty. The first match in document order wins.
        return element.Descendants("Firmware").Where(x => model == x.Attribute("Model").Value && x.GetAttributeValueOrDefault("Type", string.Empty) == type).FirstOrDefault();
    }
}
