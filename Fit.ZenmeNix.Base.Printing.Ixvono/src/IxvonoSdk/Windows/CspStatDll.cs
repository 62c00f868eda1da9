/*
 * Declares P/Invoke entry points of the native cspstat64.dll, grouped into counters, printer
 * information and printer tasks. Every call except GetPrinterPortNum takes the printer's port
 * number as a 64-bit long. Text results come back through StringBuilder buffers whose capacity the
 * caller sets. bool results use the default four-byte Win32 BOOL marshaling.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Windows
{
    public static class CspStatDll
    {
        /// <summary>
        /// The library is resolved on the first call to any of these methods, so a missing DLL
        /// surfaces then as a DllNotFoundException.
        /// </summary>
        private const string DllName = "cspstat64.dll";

        #region Counters

        [DllImport(DllName)]
        public static extern long GetCounterA(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetCounterB(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetCounterL(long lPortNum);

        /// <summary>
        /// The EX counter variants also take a media selector as uint.
        /// </summary>
        [DllImport(DllName)]
        public static extern long GetCounterLifeEX(long lPortNum, uint dwMedia);

        [DllImport(DllName)]
        public static extern long GetCounterM(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetCounterMatte(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetCounterMatteEX(long lPortNum, uint dwMedia);

        [DllImport(DllName)]
        public static extern long GetCounterP(long lPortNum);

        #endregion Counters

        #region Printer info

        /// <summary>
        /// Returns an unsigned 32-bit value, which IIxvonoSdkInterface.GetExtensionStatus exposes
        /// as uint too.
        /// </summary>
        [DllImport(DllName)]
        public static extern uint GetExtensionStatus(long lPortNum);

        /// <summary>
        /// StringBuilder is marshaled as an ANSI character buffer, the DllImport default. The
        /// native code writes into the builder's capacity, so the caller must allocate enough
        /// before the call.
        /// </summary>
        [DllImport(DllName)]
        public static extern long GetFirmwVersion(long lPortNum, StringBuilder p);

        [DllImport(DllName)]
        public static extern long GetFreeBuffer(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetInitialMediaCount(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetMedia(long lPortNum, StringBuilder p);

        [DllImport(DllName)]
        public static extern long GetMediaCounter(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetMediaCounterH(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetMediaLotNo(long lPortNum, StringBuilder p);

        [DllImport(DllName)]
        public static extern long GetPQTY(long lPortNum);

        /// <summary>
        /// portArray is a pointer to memory the caller allocates and frees; size tells the native
        /// code how much it may fill.
        /// </summary>
        [DllImport(DllName)]
        public static extern long GetPrinterPortNum(nint portArray, int size);

        [DllImport(DllName)]
        public static extern long GetResolutionH(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetResolutionV(long lPortNum);

        [DllImport(DllName)]
        public static extern long GetRfidMediaClass(long lPortNum, StringBuilder p);

        [DllImport(DllName)]
        public static extern long GetSensorInfo(long lPortNum, StringBuilder p);

        [DllImport(DllName)]
        public static extern long GetSerialNo(long lPortNum, StringBuilder p);

        [DllImport(DllName)]
        public static extern long GetStatus(long lPortNum);

        #endregion Printer info

        #region Printer task

        /// <summary>
        /// lpBuff is a raw pointer, so the image bytes must stay allocated and unmoved for the
        /// whole call.
        /// </summary>
        [DllImport(DllName)]
        public static extern long SendImageData(long lPortNum, nint lpBuff, long lXPos, long lYPos, long lWidth, long lHeight);

        [DllImport(DllName)]
        public static extern bool SetColorDataClear(long lPortNum);

        [DllImport(DllName)]
        public static extern bool SetColorDataVersion(long lPortNum, string data, int dataLen);

        /// <summary>
        /// The array is passed as a pointer to its contents, and dataLen tells the native side how
        /// many bytes to read.
        /// </summary>
        [DllImport(DllName)]
        public static extern bool SetColorDataWrite(long lPortNum, byte[] data, int dataLen);

        [DllImport(DllName)]
        public static extern bool SetCounterP(long lPortNum, long lCounter);

        [DllImport(DllName)]
        public static extern bool SetCreaseLine(long lPortNum, ushort numOfCreaseLine, ushort numOfPerPos, ushort pitchOfPerPos, ushort[] posOfCreaseLine);

        /// <summary>
        /// ctMode is a uint, the same type as the CspStatConsts.CUTTER_MODE values.
        /// </summary>
        [DllImport(DllName)]
        public static extern bool SetCutterMode(long lPortNum, uint ctMode);

        [DllImport(DllName)]
        public static extern int SetFirmwDataWrite(long lPortNum, string data, int dataLen);

        [DllImport(DllName)]
        public static extern int SetFirmwUpdateMode(long lPortNum);

        [DllImport(DllName)]
        public static extern long SetFullCutterSetUp(long lPortNum, long lCutSize1, long lCutSize2, long lCutSize3, long lCutSize4);

        [DllImport(DllName)]
        public static extern long SetMediaSize(long lPortNum, int media);

        [DllImport(DllName)]
        public static extern bool SetOvercoatFinish(long lPortNum, uint ovcoat);

        [DllImport(DllName)]
        public static extern bool SetPrinterRestart(long lPortNum);

        [DllImport(DllName)]
        public static extern bool SetPrintSpeed(long lPortNum, long lPrintSpeed);

        [DllImport(DllName)]
        public static extern long SetResolution(long lPortNum, int nResolution);

        /// <summary>
        /// The CspStatConsts.PRINT_RETRY values are int constants, but being non-negative constants
        /// they convert implicitly to this uint.
        /// </summary>
        [DllImport(DllName)]
        public static extern bool SetRetryControl(long lPortNum, uint retry);

        [DllImport(DllName)]
        public static extern bool SetSlitterCtrl(long lPortNum, ushort pos);

        /// <summary>
        /// Sets the native driver's USB timeout for that port. It is separate from
        /// IxvonoCore.UsbTimeout, which the USB path uses.
        /// </summary>
        [DllImport(DllName)]
        public static extern long SetUSBTimeout(long lPortNum, long time);

        #endregion Printer task
    }
}
