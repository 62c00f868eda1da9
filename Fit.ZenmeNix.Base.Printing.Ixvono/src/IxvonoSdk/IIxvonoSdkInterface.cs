/*
 * Defines, per printer port number, the printer operations: listing printers; reading status,
 * base, printing, extension and firmware info; configuring; printing a MagickImage; setting a
 * counter; and updating firmware. AllocatePrinting and Stop take no port.
 */
using System.Collections.Generic;

using ImageMagick;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk
{
    public interface IIxvonoSdkInterface
    {
        void AllocatePrinting(bool printing);

        void ConfigurePrinter(long lPortNum, IxvonoSdkPrinterConfiguration configuration);

        IxvonoSdkPrinterBaseInfo GetBaseInfo(long lPortNum);

        uint GetExtensionStatus(long lPortNum);

        string GetFirmwVersion(long lPortNum);

        List<IxvonoSdkPrinter> GetPrinters();

        IxvonoSdkPrinterPrintingInfo GetPrintingInfo(long lPortNum);

        long GetStatus(long lPortNum);

        void Print(long lPortNum, MagickImage bitmap);

        void SetCounterP(long lPortNum, long lCounter);

        void Stop();

        void UpdateFirmware(long lPortNum, IxvonoFirmwareUpdateData data);
    }
}
