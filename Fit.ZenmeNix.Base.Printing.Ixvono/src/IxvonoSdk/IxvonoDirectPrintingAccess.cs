/*
 * Plain data types passed between callers and the SDK interface implementations below. They carry
 * a firmware update payload (firmware text plus a list of versioned color data blocks), the
 * printer's identity and media details, its counters and free buffer, an extension status value,
 * and a set of optional printer settings. Implementations fill the info types from the printer.
 * They read the configuration and firmware types as input.
 */
using System;
using System.Collections.Generic;
using Fit.Base.Utils;
using ImageMagick;
using NLog;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;

public class IxvonoFirmwareUpdateColorData
{
    public byte[] Data { get; set; }

    public string Version { get; set; }
}

public class IxvonoFirmwareUpdateData
{
    public string FirmwareData { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so update code can test Count and skip the color
    /// data step without a null check.
    /// </summary>
    public List<IxvonoFirmwareUpdateColorData> ColorDataList { get; set; } =
        new List<IxvonoFirmwareUpdateColorData>();
}

public class IxvonoSdkPrinterBaseInfo
{
    public string FirmwVersion { get; set; }

    public string Media { get; set; }

    public long MediaCounter { get; set; }

    public string MediaLotNo { get; set; }

    public string RfidMediaClass { get; set; }

    public string SerialNo { get; set; }

    public long Status { get; set; }
}

/// <summary>
/// Every setting is nullable. The implementations apply only the properties that are set and leave
/// a null one unchanged on the printer.
/// </summary>
public class IxvonoSdkPrinterConfiguration
{
    public CreaseLinesArgs CreaseLines { get; set; }

    public uint? CutterMode { get; set; }

    /// <summary>
    /// These four values travel together, so the Windows implementation sends them in a single
    /// native call in this order.
    /// </summary>
    public (
        long lCutLength,
        long lStandbyLength,
        long lFeedLength,
        long lMode
    )? FullCutterSetUp
    { get; set; }

    public int? MediaSize { get; set; }

    public uint? OvercoatFinish { get; set; }

    public long? PrintSpeed { get; set; }

    public int? Resolution { get; set; }

    public uint? RetryControl { get; set; }

    public ushort? SlitterPosition { get; set; }

    public long? USBTimeout { get; set; }

    /// <summary>
    /// Init-only values, so a crease line setup cannot change after the configuration is built.
    /// </summary>
    public class CreaseLinesArgs
    {
        public ushort NumOfCreaseLine { get; init; }

        public ushort NumOfPerPos { get; init; }

        public ushort PitchOfPerPos { get; init; }

        public ushort[] PosOfCreaseLine { get; init; }
    }
}

public class IxvonoSdkPrinterExtendedInfo
{
    public uint ExtensionStatus { get; set; }
}

public class IxvonoSdkPrinterPrintingInfo
{
    public long CounterA { get; set; }

    public long CounterB { get; set; }

    public long CounterH { get; set; }

    public long CounterL { get; set; }

    public long CounterM { get; set; }

    public long CounterMatte { get; set; }

    public long CounterP { get; set; }

    public long FreeBuffer { get; set; }

    public long Status { get; set; }
}
