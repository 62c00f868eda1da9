/*
 * Drives real printers through native CspStatDll calls. Nearly every native call goes through
 * SafeGet. SafeGet logs the call with an id, runs it under the shared lock, throws once Stop has
 * been called, and logs OK or NOK using a per-call acceptance test. It returns the raw result
 * either way, so a rejected value is logged but not thrown. GetPrinters reads port pairs from an
 * unmanaged buffer and keeps the list cached while printing is allocated. ConfigurePrinter sends
 * only the settings that are set. UpdateFirmware runs a fixed sequence under the lock: enter
 * update mode, write the firmware, poll until idle, then write the color data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Fit.Base.Utils;
using ImageMagick;
using NLog;
using System.Linq;
using System.Runtime.InteropServices;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Windows;

public class WindowsIxvonoSdkInterface : IIxvonoSdkInterface
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Used only in UpdateFirmware, to turn a raw status value into a named status code.
    /// </summary>
    private IxvonoSystemOptions options;

    private readonly object locker;
    private List<IxvonoSdkPrinter> cachedPrinters;
    private int printingAllocations;
    /// <summary>
    /// Set by Stop through Volatile.Write. SafeGet checks it under the lock and the UpdateFirmware
    /// catch filter reads it.
    /// </summary>
    private bool stopped;

    public WindowsIxvonoSdkInterface(IxvonoSystemOptions options)
    {
        this.options = options;
        locker = new object();
        cachedPrinters = new();
    }

    public void AllocatePrinting(bool printing)
    {
        lock (locker)
        {
            logger.Info($"AllocatePrinting => {printing}");
            if (printing)
                ++printingAllocations;
            else
                --printingAllocations;
        }
    }
    /// <summary>
    /// Sends each non-null setting in this fixed order, one native call per setting. A rejected
    /// result is only logged, so the later settings are still sent.
    /// </summary>
    public void ConfigurePrinter(long lPortNum, IxvonoSdkPrinterConfiguration configuration)
    {
        if (configuration.CutterMode != null)
            SafeSet(
                "SetCutterMode",
                () => CspStatDll.SetCutterMode(lPortNum, configuration.CutterMode.Value)
            );
        // The tuple's four values are passed to the native call in their declared order, and a
        // result of 1 counts as success.
        if (configuration.FullCutterSetUp != null)
            configuration.FullCutterSetUp.Value.Use(x =>
                SafeGet(
                    "SetFullCutterSetUp",
                    () =>
                        CspStatDll.SetFullCutterSetUp(
                            lPortNum,
                            x.lCutLength,
                            x.lStandbyLength,
                            x.lFeedLength,
                            x.lMode
                        ),
                    result => result == 1
                )
            );
        if (configuration.MediaSize != null)
            SafeGet(
                "SetMediaSize",
                () => CspStatDll.SetMediaSize(lPortNum, configuration.MediaSize.Value),
                result => result == 1
            );
        if (configuration.PrintSpeed != null)
            SafeSet(
                "SetPrintSpeed",
                () => CspStatDll.SetPrintSpeed(lPortNum, configuration.PrintSpeed.Value)
            );
        if (configuration.Resolution != null)
            SafeGet(
                "SetResolution",
                () => CspStatDll.SetResolution(lPortNum, configuration.Resolution.Value),
                result => result == 1
            );
        if (configuration.RetryControl != null)
            SafeSet(
                "SetRetryControl",
                () => CspStatDll.SetRetryControl(lPortNum, configuration.RetryControl.Value)
            );
        if (configuration.OvercoatFinish != null)
            SafeSet(
                "SetOvercoatFinish",
                () => CspStatDll.SetOvercoatFinish(lPortNum, configuration.OvercoatFinish.Value)
            );
        // The native call returns a bool here, so true counts as success.
        if (configuration.CreaseLines != null)
            configuration.CreaseLines.Use(x =>
                SafeGet(
                    "SetCreaseLine",
                    () =>
                        CspStatDll.SetCreaseLine(
                            lPortNum,
                            x.NumOfCreaseLine,
                            x.NumOfPerPos,
                            x.PitchOfPerPos,
                            x.PosOfCreaseLine
                        ),
                    result => result
                )
            );
        if (configuration.SlitterPosition != null)
            SafeGet(
                "SetSlitterCtrl",
                () => CspStatDll.SetSlitterCtrl(lPortNum, configuration.SlitterPosition.Value),
                result => result
            );
        if (configuration.USBTimeout != null)
            SafeGet(
                "SetUSBTimeout",
                () => CspStatDll.SetUSBTimeout(lPortNum, configuration.USBTimeout.Value),
                result => result == 1
            );
    }
    /// <summary>
    /// Each field comes from its own native call. Media has its leading zeros removed, so "0012"
    /// becomes "12". Status goes through the private GetStatus with its sentinel checks.
    /// </summary>
    public IxvonoSdkPrinterBaseInfo GetBaseInfo(long lPortNum)
    {
        return new IxvonoSdkPrinterBaseInfo
        {
            FirmwVersion = SafeGetString(
                "GetFirmwVersion",
                sb => CspStatDll.GetFirmwVersion(lPortNum, sb)
            ),
            Media = SafeGetString("GetMedia", sb => CspStatDll.GetMedia(lPortNum, sb)).TrimStart('0'),
            MediaCounter = SafeGetInt64(
                "GetMediaCounter",
                () => CspStatDll.GetMediaCounter(lPortNum)
            ),
            MediaLotNo = SafeGetString(
                "GetMediaLotNo",
                sb => CspStatDll.GetMediaLotNo(lPortNum, sb)
            ),
            RfidMediaClass = SafeGetString(
                "GetRfidMediaClass",
                sb => CspStatDll.GetRfidMediaClass(lPortNum, sb)
            ),
            SerialNo = SafeGetString("GetSerialNo", sb => CspStatDll.GetSerialNo(lPortNum, sb)),
            Status = GetStatus(lPortNum)
        };
    }
    public uint GetExtensionStatus(long lPortNum)
    {
        // One specific value counts as NOK, but it is still returned to the caller unchanged.
        return SafeGet(
            "GetExtensionStatus",
            () => CspStatDll.GetExtensionStatus(lPortNum),
            result => result != 2147483648u
        );
    }

    public string GetFirmwVersion(long lPortNum)
    {
        return SafeGetString(
            "GetFirmwVersion",
            stringBuilder => CspStatDll.GetFirmwVersion(lPortNum, 
        stringBuilder));
    }

    public List<IxvonoSdkPrinter> GetPrinters()
    {
        List<IxvonoSdkPrinter> newItems = new();
        lock (locker)
        {
            if (printingAllocations > 0)
            {
                logger.Info("GetPrinters => Cached");
                return cachedPrinters.ToList();
            }
            logger.Info("GetPrinters => Get");

            // 24 bytes: 12 entries of two bytes each, since the loop below reads port i at offsets
            // 2i and 2i + 1.
            int size =
                Marshal.SizeOf(typeof(sbyte)) * 12 * 2;

            IntPtr portArray = IntPtr.Zero;
            try
            {
                portArray = Marshal.AllocHGlobal(size);
                // The result is the number of ports. A negative value is logged as NOK and the
                // loop below then does not run.
                long num = SafeGetInt64(
                    "GetPrinterPortNum",
                    () => CspStatDll.GetPrinterPortNum(portArray, size)
                );

                byte[] portArrayBytes = new byte[size];
                Marshal.Copy(portArray, portArrayBytes, 0, size);
                // Only entries whose first byte is 40 become printers, and the port number is the
                // entry index i. Example: if entry 0 fails the test and entry 1 passes, the list
                // holds only port 1, built from bytes 2 and 3.
                for (int i = 0; i < num; i++)
                {
                    int usbVendorID = portArrayBytes[i * 2];
                    if (usbVendorID == 40)
                    {
                        int usbProductID = portArrayBytes[i * 2 + 1];
                        IxvonoSdkPrinter ixvonoSdkPrinter = new IxvonoSdkPrinter(this, i, usbVendorID, usbProductID);
                        newItems.Add(ixvonoSdkPrinter);
                    }
                }
            }
            finally
            {
                // Freed in finally, so the buffer is released even when SafeGet throws "Stopped".
                if (portArray != IntPtr.Zero)
                    Marshal.FreeHGlobal(portArray);
            }
            cachedPrinters = newItems.ToList();
        }
        return newItems;
    }
    /// <summary>
    /// Every counter is a separate locked native call. A negative result is logged as NOK but still
    /// stored.
    /// </summary>
    public IxvonoSdkPrinterPrintingInfo GetPrintingInfo(long lPortNum)
    {
        return new IxvonoSdkPrinterPrintingInfo
        {
            CounterP = SafeGetInt64("GetCounterP", () => CspStatDll.GetCounterP(lPortNum)),
            CounterH = SafeGetInt64("GetMediaCounterH", () => CspStatDll.GetMediaCounterH(lPortNum)),
            FreeBuffer = SafeGetInt64(
                "GetFreeBuffer",
                () => CspStatDll.GetFreeBuffer(lPortNum)
            ),
            CounterA = SafeGetInt64("GetCounterA", () => CspStatDll.GetCounterA(lPortNum)),
            CounterB = SafeGetInt64("GetCounterB", () => CspStatDll.GetCounterB(lPortNum)),
            CounterL = SafeGetInt64("GetCounterL", () => CspStatDll.GetCounterL(lPortNum)),
            CounterM = SafeGetInt64("GetCounterM", () => CspStatDll.GetCounterM(lPortNum)),
            CounterMatte = SafeGetInt64(
                "GetCounterMatte",
                () => CspStatDll.GetCounterMatte(lPortNum)
            ),
            Status = GetStatus(lPortNum)
        };
    }

    /// <summary>
    /// The interface method forwards to the private GetStatus, so callers get the same sentinel
    /// logging.
    /// </summary>
    long IIxvonoSdkInterface.GetStatus(long lPortNum)
    {
        return GetStatus(lPortNum);
    }

    public void Print(long lPortNum, MagickImage bitmap)
    {
        // Forces 8-bit true color, so the BGR byte array holds 3 bytes per pixel. Example: a 1200
        // x 1800 image gives 6,480,000 bytes.
        bitmap.Depth = 8;
        bitmap.ColorType = ColorType.TrueColor;
        byte[] pixelsByteArray = bitmap.GetPixels().ToByteArray(PixelMapping.BGR);
        
        // Pinning stops the garbage collector from moving the array while the native code reads it
        // through its address. The handle is freed in finally.
        GCHandle handle = GCHandle.Alloc(pixelsByteArray, GCHandleType.Pinned);
        try
        {
            SafeGet(
                "Print",
                () =>
                    CspStatDll.SendImageData(
                        lPortNum,
                        /*pixels*/ handle.AddrOfPinnedObject(),
                        /*lStartX*/ 0,
                        /*lStartY*/ 0,
                        bitmap.Width,
                        bitmap.Height
                    ),
                result => result == 1
            );
        }
        finally
        {
            handle.Free();
        }
    }

    public void SetCounterP(long lPortNum, long lCounter)
    {
        SafeSet("SetCounterP", () => CspStatDll.SetCounterP(lPortNum, lCounter));
    }

    /// <summary>
    /// Does not interrupt a native call that is already running. Every later SafeGet throws
    /// "Stopped", and so does the status polling in UpdateFirmware.
    /// </summary>
    public void Stop()
    {
        Volatile.Write(ref stopped, true);
    }

    public void UpdateFirmware(long lPortNum, IxvonoFirmwareUpdateData data)
    {
        // The whole update runs under the lock. Calls from other threads wait throughout, while
        // the nested SafeGet calls on this thread re-enter the lock.
        lock (locker)
        {
            SafeGet(
                "SetFirmwUpdateMode",
                () => CspStatDll.SetFirmwUpdateMode(lPortNum),
                result => result == 1
            );
            // A fixed 11-second pause between entering update mode and writing the firmware.
            Thread.Sleep(TimeSpan.FromSeconds(11));
            SafeGet(
                "SetFirmwDataWrite",
                () =>
                    CspStatDll.SetFirmwDataWrite(
                        lPortNum,
                        data.FirmwareData,
                        /*totalBytes*/ data.FirmwareData.Length
                    ),
                result => result == 1
            );
            Thread.Sleep(TimeSpan.FromSeconds(5));
            bool done = false;
            // Polls every 2 seconds until the status maps to STATUS_USUALLY_IDLE. Other errors are
            // swallowed and there is no timeout; only "Stopped" ends the wait.
            while (!done)
            {
                try
                {
                    long status = GetStatus(lPortNum);
                    // options.GetStatus turns the raw value into a status whose Code is compared
                    // by name.
                    done = options.GetStatus(status).Code == "STATUS_USUALLY_IDLE";
                }
                catch (Exception) when (!Volatile.Read(ref stopped))
                {
                    //Ignore
                }
                Thread.Sleep(TimeSpan.FromSeconds(2));
            }
            // Color data is written only after the printer reports idle. A clear is sent first,
            // then for each entry its version and then its data, with a 1-second pause after each.
            if (data.ColorDataList.Count > 0)
            {
                // Called directly rather than through SafeGet, so this call is not logged and not
                // checked for Stop.
                CspStatDll.SetColorDataClear(lPortNum);
                foreach (var colorData in data.ColorDataList)
                {
                    SafeSet(
                        "SetColorDataVersion",
                        () =>
                            CspStatDll.SetColorDataVersion(
                                lPortNum,
                                colorData.Version,
                                /*totalBytes*/ colorData.Version.Length
                            )
                    );
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    SafeSet(
                        "SetColorDataWrite",
                        () =>
                            CspStatDll.SetColorDataWrite(
                                lPortNum,
                                colorData.Data,
                                /*totalBytes*/ colorData.Data.Length
                            )
                    );
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
        }
    }

    /// <summary>
    /// Two specific raw values count as NOK, but they are still returned to the caller.
    /// </summary>
    private long GetStatus(long lPortNum)
    {
        return SafeGet(
            "GetStatus",
            () => CspStatDll.GetStatus(lPortNum),
            result => result != 2147483648L && result != 2147483649L
        );
    }

    /// <summary>
    /// The "Calling" line is logged before the lock is taken, so it appears even while the call
    /// waits for the lock. The call id pairs it with its OK or NOK line. Both branches return the
    /// same result, so the predicate only chooses the log line.
    /// </summary>
    private T SafeGet<T>(string log, Func<T> func, Predicate<T> accept)
    {
        var callId = IdGenerator.GenerateId();
        logger.Info("Calling: " + log + " - " + callId);
        lock (locker)
        {
            if (stopped)
                throw new ApplicationException("Stopped");

            var result = func();
            if (accept(result))
            {
                logger.Info($"OK: {log} => {result} - {callId}");
                return result;
            }

            logger.Info($"NOK: {log} => {result} - {callId}");
            return result;
        }
    }

    private long SafeGetInt64(string log, Func<long> func)
    {
        // Zero and positive values count as OK, and negative ones as NOK.
        return SafeGet(log, func, result => result >= 0);
    }

    private string SafeGetString(string log, Func<StringBuilder, long> func)
    {
        // The native call writes into this 256-capacity buffer. Only its OK or NOK is logged, and
        // the text is read whatever the result.
        StringBuilder stringBuilder = new StringBuilder(256);

        SafeGet(log, () => func(stringBuilder), result => result >= 0);

        var val = stringBuilder.ToString();
        // Trims surrounding whitespace, and returns an empty string when the buffer has no
        // content.
        return StringUtils.HasContent(val) ? val.Trim() : string.Empty;
    }

    private void SafeSet(string log, Func<bool> func)
    {
        // The native setter's bool return is the acceptance test, so false is logged as NOK and
        // nothing is thrown.
        SafeGet(log, func, result => result);
    }
}
