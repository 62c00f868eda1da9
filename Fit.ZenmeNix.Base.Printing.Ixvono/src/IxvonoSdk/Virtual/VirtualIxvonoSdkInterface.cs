/*
 * Simulates the printer SDK without hardware, so the rest of the program can run against fake
 * printers. The printer list comes from a supplied delegate, and each printer's index in that list
 * becomes its port number. Printing writes the image as a JPEG into a subfolder named after the
 * printer's serial number. The file name holds a generated id plus the media size and overcoat
 * finish ids, which are looked up from the last values passed to ConfigurePrinter. Each port also
 * keeps a local counter P and a list of recent print times, which produce a simulated free buffer.
 * One lock guards the shared state, and while any printing allocation is open, GetPrinters returns
 * the cached list so the port numbers stay stable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Fit.Base.Utils;
using ImageMagick;
using NLog;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Virtual;

public class VirtualIxvonoSdkInterface : IIxvonoSdkInterface
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Called again on each GetPrinters call that does not return the cached list.
    /// </summary>
    private readonly Func<List<VirtualIxvonoSdkPrinter>> getPrinters;

    private IxvonoSystemOptions ixvonoSystemOptions;
    private DirectoryInfo outputDirectory;
    /// <summary>
    /// Holds counter P and print times per port. GetPrintingInfo creates an entry lazily and
    /// SetCounterP replaces it. Print needs an entry to exist already.
    /// </summary>
    private readonly Dictionary<long, PrinterLocalData> localDataByPortNum;
    /// <summary>
    /// Keyed by list index and rebuilt in GetPrinters, so every port-specific query needs
    /// GetPrinters to have run first.
    /// </summary>
    private readonly Dictionary<long, VirtualIxvonoSdkPrinter> printers;

    private List<IxvonoSdkPrinter> cachedPrinters;
    /// <summary>
    /// Shared by all ports. It stays 0 until ConfigurePrinter sets it, and Print matches it against
    /// the media size options.
    /// </summary>
    private int latestMediaSize;
    private uint latestOvercoatFinish;
    private object locker;
    /// <summary>
    /// A count of open print allocations. While it is above zero, GetPrinters serves the cached
    /// list.
    /// </summary>
    private int printingAllocations;

    public VirtualIxvonoSdkInterface(
        Func<List<VirtualIxvonoSdkPrinter>> getPrinters,
        IxvonoSystemOptions ixvonoSystemOptions,
        DirectoryInfo outputDirectory
    )
    {
        this.getPrinters = getPrinters;
        this.ixvonoSystemOptions = ixvonoSystemOptions;
        this.outputDirectory = outputDirectory;
        localDataByPortNum = new();
        printers = new();
        cachedPrinters = new();
        locker = new();
    }

    /// <summary>
    /// Each true call adds one and each false call subtracts one, so balanced pairs bring the count
    /// back to zero.
    /// </summary>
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
    /// Ignores the port and every setting except media size and overcoat finish. Those two are
    /// stored for the file name built in Print.
    /// </summary>
    public void ConfigurePrinter(long lPortNum, IxvonoSdkPrinterConfiguration configuration)
    {
        if (configuration.MediaSize != null)
            latestMediaSize = configuration.MediaSize.Value;
        if (configuration.OvercoatFinish != null)
            latestOvercoatFinish = configuration.OvercoatFinish.Value;
    }

    public IxvonoSdkPrinterBaseInfo GetBaseInfo(long lPortNum)
    {
        lock (locker)
        {
            return new IxvonoSdkPrinterBaseInfo
            {
                FirmwVersion = printers[lPortNum].FirmwVersion,
                Media = printers[lPortNum].Media,
                MediaCounter = printers[lPortNum].MediaCounter,
                MediaLotNo = printers[lPortNum].MediaLotNo,
                RfidMediaClass = printers[lPortNum].RfidMediaClass,
                SerialNo = printers[lPortNum].SerialNo,
                Status = printers[lPortNum].Status
            };
        }
    }

    public uint GetExtensionStatus(long lPortNum)
    {
        lock (locker)
        {
            return printers[lPortNum].ExtensionStatus;
        }
    }

    public string GetFirmwVersion(long lPortNum)
    {
        lock (locker)
        {
            return printers[lPortNum].FirmwVersion;
        }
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

            // The delegate's list replaces the whole printer map. Example: three printers become
            // ports 0, 1 and 2, each built with that printer's DeviceID and UnitID.
            var newPrinters = getPrinters();
            printers.Clear();
            for (long i = 0; i < newPrinters.Count; i++)
                printers[i] = newPrinters[(int)i];

            foreach (var printer in printers)
                newItems.Add(
                    new IxvonoSdkPrinter(this, printer.Key, printer.Value.DeviceID, printer.Value.UnitID)
                );
            // Stores a copy, so a caller that changes the returned list does not change the cache.
            cachedPrinters = newItems.ToList();
        }
        return newItems;
    }

    public IxvonoSdkPrinterPrintingInfo GetPrintingInfo(long lPortNum)
    {
        lock (locker)
        {
            if (!localDataByPortNum.ContainsKey(lPortNum))
                localDataByPortNum[lPortNum] = new() { CounterP = 0, PrintTimes = new() };
            // Keeps only the print times from the last 3 seconds. Example: prints 1 s and 4 s ago
            // leave one entry, so FreeBuffer is 2 - 1 = 1. Three recent prints would give -1.
            localDataByPortNum[lPortNum].PrintTimes = localDataByPortNum[lPortNum]
                .PrintTimes
                .Where(x => x > DateTime.Now - TimeSpan.FromSeconds(3))
                .ToList();
            return new IxvonoSdkPrinterPrintingInfo
            {
                CounterP = localDataByPortNum[lPortNum].CounterP,
                CounterH = printers[lPortNum].CounterH,
                FreeBuffer = 2 - localDataByPortNum[lPortNum].PrintTimes.Count,
                CounterA = printers[lPortNum].CounterA,
                CounterB = printers[lPortNum].CounterB,
                CounterL = printers[lPortNum].CounterL,
                CounterM = printers[lPortNum].CounterM,
                CounterMatte = printers[lPortNum].CounterMatte,
                Status = printers[lPortNum].Status
            };
        }
    }

    public long GetStatus(long lPortNum)
    {
        lock (locker)
        {
            // The lock is re-entrant, so GetPrintingInfo can take it again on this thread. As a
            // side effect, this also prunes the port's old print times.
            return GetPrintingInfo(lPortNum).Status;
        }
    }

    public void Print(long lPortNum, MagickImage bitmap)
    {
        lock (locker)
        {
            // Increments the counter and records a print time, which lowers FreeBuffer for the
            // next 3 seconds.
            localDataByPortNum[lPortNum].CounterP++;
            localDataByPortNum[lPortNum].PrintTimes.Add(DateTime.Now);
            var printer = printers[lPortNum];
            var serialNumber = printer.SerialNo;
            var directory = outputDirectory.GetChildDirectory(serialNumber, true);

            // First throws if no option matches the last configured value, including the default
            // of 0 before any configuration.
            var mediaSizeId = ixvonoSystemOptions.MediaSizes
                .First(x => x.SetMediaSize == latestMediaSize)
                .Id;
            var overcoatFinishId = ixvonoSystemOptions.OvercoatFinishes
                .First(x => x.SetOvercoatFinish == latestOvercoatFinish)
                .Id;
            // Produces a name such as "generatedId---mediaSizeId---overcoatFinishId", and the next
            // line gives it the .jpg extension.
            var fileName = string.Join(
                "---",
                IdGenerator.GenerateId(),
                mediaSizeId,
                overcoatFinishId
            );
            FileInfo file = directory.GetChildFile(fileName).WithChangedExtension(".jpg");
            bitmap.Write(file.FullName, MagickFormat.Jpg);
        }
    }

    public void SetCounterP(long lPortNum, long lCounter)
    {
        // Replaces the entry outright, so the recent print times are cleared as well and
        // FreeBuffer returns to 2.
        localDataByPortNum[lPortNum] = new() { CounterP = (int)lCounter, PrintTimes = new() };
    }

    public void Stop() { }

    public void UpdateFirmware(long lPortNum, IxvonoFirmwareUpdateData data)
    {
        lock (locker)
        {
            // Holds the lock for 5 seconds to mimic an update, so every locked call on this
            // interface waits during that time.
            Thread.Sleep(5000);
        }
    }

    /// <summary>
    /// Simulated per-port state that is not part of the supplied printer objects.
    /// </summary>
    private class PrinterLocalData
    {
        public int CounterP { get; set; }

        public List<DateTime> PrintTimes { get; set; } = new();
    }
}

/// <summary>
/// Values that the virtual interface reports back unchanged for a port. DeviceID and UnitID are
/// passed into each IxvonoSdkPrinter that GetPrinters creates.
/// </summary>
public class VirtualIxvonoSdkPrinter
{
    public long CounterA { get; set; }

    public long CounterB { get; set; }

    public long CounterH { get; set; }

    public long CounterL { get; set; }

    public long CounterM { get; set; }

    public long CounterMatte { get; set; }
    public int DeviceID { get; set; }

    public uint ExtensionStatus { get; set; }

    public string FirmwVersion { get; set; }

    public string Media { get; set; }

    public long MediaCounter { get; set; }

    public string MediaLotNo { get; set; } = string.Empty;

    public string RfidMediaClass { get; set; } = string.Empty;

    public string SerialNo { get; set; } = string.Empty;

    public long Status { get; set; }
    public int UnitID { get; set; }
}
