/*
 * Wraps one SDK printer port, forwarding each call to the shared IIxvonoSdkInterface with the
 * stored port number and logging through LogAndReturn. LogAndReturn keeps the last JSON text per
 * log name in a static map shared by all instances, so a repeated value logs only "*".
 * ConfigurePrinter, Print and SetCounterP log before calling the SDK, while the getters log the
 * SDK's result; GetExtendedInfo and UpdateFirmware do not log.
 */
using ImageMagick;
using Newtonsoft.Json;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;

public class IxvonoSdkPrinter
{
    private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Keyed by log name only, not by port, so two printers returning the same value share one
    /// entry.
    /// </summary>
    private static Dictionary<string, string> lastLogs = new Dictionary<string, string>();

    IIxvonoSdkInterface sdkInterface;
    long lPortNum;
    int deviceID;

    public IxvonoSdkPrinter(IIxvonoSdkInterface sdkInterface, long lPortNum, int deviceID, int unitID)
    {
        this.sdkInterface = sdkInterface;
        this.lPortNum = lPortNum;
        this.deviceID = deviceID;
    }

    public int DeviceID => deviceID;

    public void ConfigurePrinter(IxvonoSdkPrinterConfiguration configuration)
    {
        this.LogAndReturn("ConfigurePrinter", configuration);
        sdkInterface.ConfigurePrinter(lPortNum, configuration);
    }

    public IxvonoSdkPrinterBaseInfo GetBaseInfo()
    {
        var result = sdkInterface.GetBaseInfo(lPortNum);
        return this.LogAndReturn(nameof(GetBaseInfo), result);
    }

    public IxvonoSdkPrinterExtendedInfo GetExtendedInfo()
    {
        // The extension status is read from the SDK only for DeviceID 40 with parsed firmware 1.2
        // or later; in every other case it is 0.
        var fwVersion = IxvonoPrinter.ParseFirmwareVersion(sdkInterface.GetFirmwVersion(lPortNum));
        return new IxvonoSdkPrinterExtendedInfo
        {
            ExtensionStatus = (uint)(this.DeviceID == 40 && fwVersion >= 1.2m
            ? sdkInterface.GetExtensionStatus(lPortNum)
            : 0)
        };
    }

    public uint GetExtensionStatus()
    {
        var result = sdkInterface.GetExtensionStatus(lPortNum);
        return this.LogAndReturn(nameof(GetExtensionStatus), result);
    }

    public IxvonoSdkPrinterPrintingInfo GetPrintingInfo()
    {
        var result = sdkInterface.GetPrintingInfo(lPortNum);
        return this.LogAndReturn(nameof(GetPrintingInfo), result);
    }

    public long GetStatus()
    {
        var result = sdkInterface.GetStatus(lPortNum);
        return this.LogAndReturn(nameof(GetStatus), result);
    }

    public void Print(MagickImage bitmap)
    {
        this.LogAndReturn(nameof(Print), 0);
        sdkInterface.Print(lPortNum, bitmap);
    }

    public void SetCounterP(long value)
    {
        this.LogAndReturn(nameof(SetCounterP), value);
        sdkInterface.SetCounterP(lPortNum, value);
    }

    public void UpdateFirmware(IxvonoFirmwareUpdateData data)
    {
        sdkInterface.UpdateFirmware(lPortNum, data);
    }

    /// <summary>
    /// Serializes result to JSON and logs it in full only when it differs from the last text stored
    /// for logName; otherwise it logs "*". Locking the static logger guards lastLogs across all
    /// instances. Print always passes 0, so only its first call logs a value.
    /// </summary>
    private T LogAndReturn<T>(string logName, T result)
    {
        lock (logger)
        {
            var newLog = JsonConvert.SerializeObject(result);
            if (!lastLogs.TryGetValue(logName, out var oldLog))
            {
                oldLog = string.Empty;
            }
            if (oldLog != newLog)
            {
                logger.Info($"{logName} => {newLog}");
                lastLogs[logName] = newLog;
            }
            else
            {
                logger.Info($"{logName} => *");
            }
            return result;
        }
    }
}
