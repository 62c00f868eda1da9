/*
 * Holds the fixed values for the USB path: two print resolutions, two numeric status values, media
 * codes, and the ASCII keywords sent in queries. The short keywords such as INFO, MNT_RD or TBL_WT
 * have at most six characters. The longer ones have at most sixteen. So each fits BuildQuery's
 * 6-byte first or 16-byte second argument field without being cut.
 */
namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.MacOS.Helpers
{
    public class IxvonoConstants
    {
        /// <summary>
        /// BuildImagePlane compares its dpi argument with these two values to pick the vertical
        /// pixels-per-meter it writes into the bitmap header.
        /// </summary>
        public const int IxvonoDpi300 = 300;

        public const int IxvonoDpi600 = 600;

        /// <summary>
        /// Plain decimal values, unlike the 0x80000000-based values in the Windows
        /// CspStatConsts.STATUS class.
        /// </summary>
        public const int IxvonoStatusError = 3000;

        public const int IxvonoStatusTimeout = 4000;

        /// <summary>
        /// Media size codes are seven-character strings, and the media type codes below are
        /// four-digit strings.
        /// </summary>
        public static readonly string IxvonoCodeMedia3_5x5 = "MT00200";
        public static readonly string IxvonoCodeMedia4_5x8 = "MT00161";
        public static readonly string IxvonoCodeMedia4x6 = "MT00150";
        public static readonly string IxvonoCodeMediaTypePD = "0002";
        public static readonly string IxvonoCodeMediaTypePP = "0003";
        public static readonly string IxvonoCodeMediaTypeSD = "0001";
        public static readonly string IxvonoKeywordCntrl = "CNTRL";
        public static readonly string IxvonoKeywordCntrlCreaseLine = "CREASE_LINE";
        public static readonly string IxvonoKeywordCntrlCutter = "CUTTER";
        public static readonly string IxvonoKeywordCntrlDecurl = "DECURL";
        public static readonly string IxvonoKeywordCntrlFullCutterSet = "FULL_CUTTER_SET";
        public static readonly string IxvonoKeywordCntrlOvercoat = "OVERCOAT";
        public static readonly string IxvonoKeywordCntrlPrinterRestart = "RESTART";
        public static readonly string IxvonoKeywordCntrlPrintRetry = "BUFFCNTRL";
        public static readonly string IxvonoKeywordCntrlPrintSpeed = "PRINTSPEED";
        /// <summary>
        /// Exactly 16 characters, so as a second argument it fills the whole field and leaves no
        /// trailing space padding.
        /// </summary>
        public static readonly string IxvonoKeywordCntrlSlitterShiftVl = "SLITTER_SHIFT_VL";
        public static readonly string IxvonoKeywordCntrlStart = "START";
        public static readonly string IxvonoKeywordFwUpd = "FW_UPD";
        public static readonly string IxvonoKeywordFwUpdFlashProgram = "FLASH_PROGRAM";
        public static readonly string IxvonoKeywordFwUpdFlashRewrite = "FLASH_REWRITE";
        /// <summary>
        /// These plane names must match the cases in IxvonoCore.BuildImagePlane. Any other string
        /// there falls back to the cyan channel.
        /// </summary>
        public static readonly string IxvonoKeywordImage = "IMAGE";
        /// <summary>
        /// BuildImagePlane maps CPLANE, MPLANE and YPLANE to offsets 0, 1 and 2 within each
        /// three-byte pixel. These fields are static readonly rather than const, so they cannot
        /// serve as switch case labels, and that switch repeats the strings as literals.
        /// </summary>
        public static readonly string IxvonoKeywordImageCPlane = "CPLANE";
        public static readonly string IxvonoKeywordImageMPlane = "MPLANE";
        public static readonly string IxvonoKeywordImageMulticut = "MULTICUT";
        public static readonly string IxvonoKeywordImageYPlane = "YPLANE";
        public static readonly string IxvonoKeywordInfo = "INFO";
        public static readonly string IxvonoKeywordInfoCutPaper = "UNIT_CUT_PAPER";
        /// <summary>
        /// EXTENSION_STATUS and MEDIA_CLASS_RFID are both 16 characters, the most BuildQuery copies
        /// into the second argument.
        /// </summary>
        public static readonly string IxvonoKeywordInfoExtensionStatus = "EXTENSION_STATUS";
        public static readonly string IxvonoKeywordInfoFirmwareVersion = "FVER";
        public static readonly string IxvonoKeywordInfoFreePBuffer = "FREE_PBUFFER";
        public static readonly string IxvonoKeywordInfoMedia = "MEDIA";
        public static readonly string IxvonoKeywordInfoMediaClass = "MEDIA_CLASS_RFID";
        public static readonly string IxvonoKeywordInfoMediaColorOffset = "MCOLOR";
        public static readonly string IxvonoKeywordInfoMediaLot = "MLOT";
        public static readonly string IxvonoKeywordInfoMQty = "MQTY";
        public static readonly string IxvonoKeywordInfoMQtyDefault = "MQTY_DEFAULT";
        public static readonly string IxvonoKeywordInfoPanoramaPrint = "PANORAMA_PRINT";
        public static readonly string IxvonoKeywordInfoResolutionH = "RESOLUTION_H";
        public static readonly string IxvonoKeywordInfoResolutionV = "RESOLUTION_V";
        public static readonly string IxvonoKeywordInfoRQty = "RQTY";
        public static readonly string IxvonoKeywordInfoSensor = "SENSOR";
        public static readonly string IxvonoKeywordInfoSerialNumber = "SERIAL_NUMBER";
        /// <summary>
        /// MNT_RD, MNT_WT, FW_UPD, STATUS and the three TBL_ keywords are all six characters, the
        /// full width of the first argument field.
        /// </summary>
        public static readonly string IxvonoKeywordMntRd = "MNT_RD";
        public static readonly string IxvonoKeywordMntRdCounterA = "COUNTER_A";
        public static readonly string IxvonoKeywordMntRdCounterB = "COUNTER_B";
        public static readonly string IxvonoKeywordMntRdCounterLife = "COUNTER_LIFE";
        public static readonly string IxvonoKeywordMntRdCounterM = "COUNTER_M";
        public static readonly string IxvonoKeywordMntRdCounterMatte = "COUNTER_MATTE";
        public static readonly string IxvonoKeywordMntRdCounterP = "COUNTER_P";
        public static readonly string IxvonoKeywordMntWt = "MNT_WT";
        public static readonly string IxvonoKeywordMntWtSetCounterP = "COUNTERP_SET";
        public static readonly string IxvonoKeywordMntWtStandByTime = "STANDBY_TIME";
        public static readonly string IxvonoKeywordStatus = "STATUS";
        public static readonly string IxvonoKeywordTblCl = "TBL_CL";
        public static readonly string IxvonoKeywordTblRd = "TBL_RD";
        /// <summary>
        /// The letters xxx are part of the literal; BuildQuery copies the string byte for byte and
        /// substitutes nothing.
        /// </summary>
        public static readonly string IxvonoKeywordTblRdCwdChecksum = "CWDxxx_Checksum";
        public static readonly string IxvonoKeywordTblRdCwdVersion = "CWDxxx_Version";
        public static readonly string IxvonoKeywordTblWt = "TBL_WT";
        public static readonly string IxvonoKeywordTblWtUpdateData = "CTRLD_UPDATE_CW";
        /// <summary>
        /// Like every keyword here it is plain ASCII, so the (byte) cast in BuildQuery keeps each
        /// character's value.
        /// </summary>
        public static readonly string IxvonoKeywordTblWtUpdateDataVersion = "Version";
    }
}
