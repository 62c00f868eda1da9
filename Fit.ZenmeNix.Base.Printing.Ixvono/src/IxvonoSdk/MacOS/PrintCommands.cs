/*
 * Exposes a printer's query and control commands over USB on macOS as static methods, each of
 * which opens its own short session through SafeConnect. SafeConnect finds the device by port
 * number, claims its first interface, opens endpoint 1 for writing and endpoint 2 for reading,
 * runs the caller's lambda, and then releases and closes the device even if the lambda throws.
 * Query methods send a keyword and sub-keyword pair from IxvonoConstants through IxvonoCore and
 * read the reply as text or as a number. The reply is either returned or appended to a caller's
 * StringBuilder. Setters format their arguments as zero-padded decimal strings and send them with
 * IxvonoCore.SendCommand, reporting success as a bool or as 1/0. The only state kept between calls
 * is IxvonoCore.UsbTimeout, so SetUSBTimeout must run before the calls it is meant to govern.
 */
namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.MacOS
{
    using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.MacOS.Helpers;
    using ImageMagick;
    using LibUsbDotNet.LibUsb;
    using LibUsbDotNet.Main;
    using NLog;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Holds no per-device state: every public method except SetUSBTimeout builds a new UsbContext
    /// through SafeConnect, so consecutive calls are independent USB sessions. Exceptions raised
    /// while connecting or transferring are not caught here and reach the caller.
    /// </summary>
    public static class PrintCommands
    {
        /// <summary>
        /// Shared by all methods. Setters log their name on entry, and a few also log the formatted
        /// payload and the outcome after sending.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shorthand for resolution index 0 ("300") and media 0, which takes the branch that sends
        /// no media argument.
        /// </summary>
        public static int GetColorDataChecksum(long lPortNum, StringBuilder sb)
        {
            return GetColorDataChecksumRes(lPortNum, sb, 0);
        }

        /// <summary>
        /// Forwards with media 0, so the reply is read without a media field.
        /// </summary>
        public static int GetColorDataChecksumRes(long lPortNum, StringBuilder sb, int resolution)
        {
            return GetColorDataChecksumResEX(lPortNum, sb, resolution, 0);
        }

        /// <summary>
        /// Always returns 0, whether or not the device answered. The checksum text is appended to
        /// sb, so a non-empty builder keeps its previous contents in front of the reply.
        /// </summary>
        public static int GetColorDataChecksumResEX(long lPortNum, StringBuilder sb, int resolution, int media)
        {
            // Maps the resolution index to the token placed in the command. Indexes outside 0 to 4
            // fall back to "300", the same as index 0.
            var strReso = resolution switch
            {
                0 => "300",
                1 => "600",
                2 => "610",
                3 => "620",
                4 => "310",
                _ => "300",
            };

            // Pads media to four digits, so 12 becomes "0012". The value is only sent when media
            // is 1 or more.
            var mediaStr = $"{media:0000}";
            // The command constant carries an "xxx" placeholder. For example, resolution 1 with
            // media 12 sends the command with "600" in place of "xxx", plus "0012".
            var cmdRdChecksum = IxvonoConstants.IxvonoKeywordTblRdCwdChecksum.Replace("xxx", strReso);

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var checkSum = string.Empty;

                // Zero and negative media both take the shorter form without the media field.
                if (media < 1)
                {
                    checkSum = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordTblRd, cmdRdChecksum);
                }
                else
                {
                    checkSum = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordTblRd, cmdRdChecksum, mediaStr);
                }

                sb.Append(checkSum);
            });

            return 0;
        }

        /// <summary>
        /// Same pattern as the checksum getters, but it reads the version command instead.
        /// </summary>
        public static int GetColorDataVersion(long lPortNum, StringBuilder sb)
        {
            return GetColorDataVersionRes(lPortNum, sb, 0);
        }

        public static int GetColorDataVersionRes(long lPortNum, StringBuilder sb, int resolution)
        {
            return GetColorDataVersionResEX(lPortNum, sb, resolution, 0);
        }

        /// <summary>
        /// Mirrors GetColorDataChecksumResEX: same resolution mapping, same media rule and the same
        /// constant return of 0. Only the command constant differs. The local keeps the name
        /// cmdRdChecksum even though it holds the version command.
        /// </summary>
        public static int GetColorDataVersionResEX(long lPortNum, StringBuilder sb, int resolution, int media)
        {
            var strReso = resolution switch
            {
                0 => "300",
                1 => "600",
                2 => "610",
                3 => "620",
                4 => "310",
                _ => "300",
            };

            var mediaStr = $"{media:0000}";
            var cmdRdChecksum = IxvonoConstants.IxvonoKeywordTblRdCwdVersion.Replace("xxx", strReso);

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var version = string.Empty;

                // As with the checksum, media below 1 omits the four-digit media field.
                if (media < 1)
                {
                    version = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordTblRd, cmdRdChecksum);
                }
                else
                {
                    version = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordTblRd, cmdRdChecksum, mediaStr);
                }

                sb.Append(version);
            });

            return 0;
        }

        /// <summary>
        /// Returns 0 if the lambda never assigns, but a connection failure throws rather than
        /// returning 0. The same holds for the other counter getters below.
        /// </summary>
        public static int GetCounterA(long lPortNum)
        {
            int counter = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                counter = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordMntRd, IxvonoConstants.IxvonoKeywordMntRdCounterA, 2);
            });

            return counter;
        }

        public static int GetCounterB(long lPortNum)
        {
            int counter = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                counter = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordMntRd, IxvonoConstants.IxvonoKeywordMntRdCounterB, 2);
            });

            return counter;
        }

        public static int GetCounterL(long lPortNum)
        {
            int counter = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                counter = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordMntRd, IxvonoConstants.IxvonoKeywordMntRdCounterLife, 2);
            });

            return counter;
        }

        public static int GetCounterM(long lPortNum)
        {
            int counter = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                counter = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordMntRd, IxvonoConstants.IxvonoKeywordMntRdCounterM, 2);
            });

            return counter;
        }

        public static int GetCounterMatte(long lPortNum)
        {
            int counter = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                // Passes 4 as the last argument to GetInfoAsInt, where the neighbouring counters
                // pass 2.
                counter = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordMntRd, IxvonoConstants.IxvonoKeywordMntRdCounterMatte, 4);
            });

            return counter;
        }

        public static int GetCounterP(long lPortNum)
        {
            int counter = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                counter = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordMntRd, IxvonoConstants.IxvonoKeywordMntRdCounterP, 2);
            });

            return counter;
        }

        /// <summary>
        /// Always returns 0. The cut-paper reply is appended to p without its "CUTP" prefix.
        /// </summary>
        public static int GetCutPaper(long lPortNum, StringBuilder p)
        {

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                string str = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoCutPaper);
                // Removes every "CUTP" occurrence, not just a leading one.
                str = str.Replace("CUTP", string.Empty);
                p.Append(str);
            });
            return 0;
        }

        /// <summary>
        /// The device value is read as int and cast to uint, so a negative reading wraps to a large
        /// unsigned number, for example -1 becomes 4294967295.
        /// </summary>
        public static uint GetExtensionStatus(long lPortNum)
        {
            int extensionStatus = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                extensionStatus = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoExtensionStatus, 0);
            });

            return (uint)extensionStatus;
        }

        public static int GetFirmwVersion(long lPortNum, StringBuilder p)
        {
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                string str = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoFirmwareVersion);
                p.Append(str);
            });

            return 0;
        }

        public static int GetFreeBuffer(long lPortNum)
        {
            int freeBuffer = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                freeBuffer = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoFreePBuffer, 3);
            });

            return freeBuffer;
        }

        public static int GetInitialMediaCount(long lPortNum)
        {
            int initialMediaCount = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                initialMediaCount = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoMQtyDefault, 4);
            });

            return initialMediaCount;
        }

        /// <summary>
        /// Always returns 0. The media reply is appended to p after removing every "MT" occurrence.
        /// </summary>
        public static int GetMedia(long lPortNum, StringBuilder p)
        {
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var media = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoMedia);
                media = media.Replace("MT", string.Empty);
                p.Append(media);
            });

            return 0;
        }

        /// <summary>
        /// Interprets the reply's characters as raw bytes of a big-endian number rather than as
        /// decimal text.
        /// </summary>
        public static int GetMediaColorOffset(long lPortNum)
        {
            int mediaColorOffset = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                // The "MC" marker is removed before decoding, so only the payload characters
                // contribute to the value.
                var readData = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoMediaColorOffset).Replace("MC", string.Empty);
                var hex = new StringBuilder();

                var asciiStr = readData;

                // Each character becomes its code in hex with at least two digits. For example
                // "AB" gives "41" then "42", so hex is "4142", which parses to 16706.
                foreach (var ch in asciiStr)
                {
                    hex.Append(Convert.ToInt32(ch).ToString("X2"));
                }

                // An empty payload gives an empty string, which int.Parse rejects with a
                // FormatException. More than four byte-sized characters exceed the int range and
                // throw an OverflowException. Either exception escapes through SafeConnect to the
                // caller.
                mediaColorOffset = int.Parse(hex.ToString(), NumberStyles.HexNumber);
            });

            return mediaColorOffset;
        }

        public static int GetMediaCounter(long lPortNum)
        {
            int mediaCounter = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                mediaCounter = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoMQty, 4);
            });

            return mediaCounter;
        }

        public static int GetMediaCounterH(long lPortNum)
        {
            int mediaCounterH = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                // Reads the sub-keyword IxvonoKeywordInfoRQty, while GetMediaCounter above reads
                // IxvonoKeywordInfoMQty.
                mediaCounterH = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoRQty, 4);
            });

            return mediaCounterH;
        }

        public static int GetMediaLotNo(long lPortNum, StringBuilder p)
        {
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var mediaLot = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoMediaLot);
                p.Append(mediaLot);
            });
            return 0;
        }

        /// <summary>
        /// Read as int and cast to uint, like GetExtensionStatus, so negative values wrap.
        /// </summary>
        public static uint GetPanoramaPrintable(long lPortNum)
        {
            int panoramaPrintable = 0;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                panoramaPrintable = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoPanoramaPrint, 0);
            });

            return (uint)panoramaPrintable;
        }

        public static int GetResolutionH(long lPortNum)
        {
            int resolutionH = 0;
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                resolutionH = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoResolutionH, 2);
            });

            return resolutionH;
        }

        public static int GetResolutionV(long lPortNum)
        {
            int resolutionV = 0;
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                resolutionV = IxvonoCore.GetInfoAsInt(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoResolutionV, 2);
            });

            return resolutionV;
        }

        public static int GetRfidMediaClass(long lPortNum, StringBuilder p)
        {
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var str = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoMediaClass);
                p.Append(str);
            });

            return 0;
        }

        public static int GetSensorInfo(long lPortNum, StringBuilder p)
        {

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var str = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoSensor);
                p.Append(str);
            });

            return 0;
        }

        public static int GetSerialNo(long lPortNum, StringBuilder p)
        {
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var str = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordInfo, IxvonoConstants.IxvonoKeywordInfoSerialNumber);
                p.Append(str);
            });

            return 0;
        }

        /// <summary>
        /// Sends the status keyword with an empty sub-keyword and expects the reply to be decimal
        /// digits.
        /// </summary>
        public static long GetStatus(long lPortNum)
        {
            bool success = false;
            // The -1 is overwritten by TryParse, which sets statusCode to 0 when it fails. In that
            // case the method returns 4000 instead.
            long statusCode = -1;
            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                var statusCodeStr = IxvonoCore.GetInfoAsString(writeEndpoint, readEndpoint, IxvonoConstants.IxvonoKeywordStatus, string.Empty);
                success = long.TryParse(statusCodeStr, out statusCode);
            });

            // Any non-numeric or empty reply, such as text with a prefix, is reported as status
            // 4000 rather than as an exception.
            if (!success)
            {
                return 4000L;
            }

            return statusCode;
        }

        /// <summary>
        /// Returns 1 when SendCommand reports success and 0 otherwise.
        /// </summary>
        public static int PrintStart(long lPortNum)
        {
            Logger.Info("PrintStart");

            bool startSuccess = false;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                startSuccess = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlStart);
            });

            return startSuccess ? 1 : 0;
        }

        /// <summary>
        /// Modifies the caller's image: its depth and color type are changed in place before the
        /// pixels are read.
        /// </summary>
        public static int SendImageData(long lPortNum, MagickImage bitmap, int dpi)
        {
            Logger.Info($"SendImageData - {bitmap.Width}x{bitmap.Height} {dpi} DPI");
            bool sendPlaneSuccess = false;
            // Forcing 8-bit TrueColor makes ToByteArray yield three bytes per pixel. A 1200x1800
            // image therefore produces 1200 * 1800 * 3 = 6,480,000 bytes.
            bitmap.Depth = 8;
            bitmap.ColorType = ColorType.TrueColor;
            // The pixel conversion finishes before the USB session opens, so the device is claimed
            // only for the transfer itself.
            var imageData = bitmap.GetPixels().ToByteArray(PixelMapping.RGB);

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                sendPlaneSuccess = IxvonoCore.SendPlane(
                    writeEndpoint, 
                    imageData, 
                    (int)bitmap.Width,
                    (int)bitmap.Height, 
                    dpi);
            });

            return sendPlaneSuccess ? 1 : 0;
        }

        public static bool SetColorDataClear(long lPortNum)
        {
            Logger.Info("SetColorDataClear");
            bool clearSuccess = false;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                // Sends the clear keyword with an empty sub-keyword, so the command carries no
                // payload.
                clearSuccess = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordTblCl, string.Empty);
            });

            return clearSuccess;
        }

        public static bool SetColorDataVersion(long lPortNum, string data, int dataLen)
        {
            Logger.Info("SetColorDataVersion");
            bool setColorDataVersionSuccess = false;
            // The string is turned into bytes with Encoding.Default before sending. The byte
            // count, not the string length, is what reaches the device.
            var dataArray = Encoding.Default.GetBytes(data);

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                setColorDataVersionSuccess = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordTblWt, IxvonoConstants.IxvonoKeywordTblWtUpdateDataVersion, dataArray);
            });

            return setColorDataVersionSuccess;
        }

        public static bool SetColorDataWrite(long lPortNum, byte[] data, int dataLen)
        {
            Logger.Info("SetColorDataWrite");
            bool setColorDataSuccess = false;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                // The byte array is passed unchanged. The dataLen parameter does not limit or trim
                // it.
                setColorDataSuccess = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordTblWt, IxvonoConstants.IxvonoKeywordTblWtUpdateData, data);
            });

            return setColorDataSuccess;
        }

        public static bool SetCounterP(long lPortNum, long lCounter)
        {
            Logger.Info("SetCounterP");
            // Formats the counter as at least seven digits followed by a carriage return, for
            // example 42 becomes "0000042\r". Values of more than seven digits are not truncated.
            string data = $"{lCounter:0000000}\r";
            bool setCounterPSuccess = false;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                setCounterPSuccess = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordMntWt, IxvonoConstants.IxvonoKeywordMntWtSetCounterP, data);
            });

            return setCounterPSuccess;
        }

        /// <summary>
        /// posOfCreaseLine must contain at least one element, or the index access throws before any
        /// connection is made. Elements after the second are ignored.
        /// </summary>
        public static bool SetCreaseLine(long lPortNum, ushort numOfCreaseLine, ushort numOfPerPos, ushort pitchOfPerPos, ushort[] posOfCreaseLine)
        {
            Logger.Info("SetCreaseLine");
            var success = false;
            string strNumOfCreaseLine = $"{numOfCreaseLine:00}";
            // The direction digit is "2" whenever at least one crease line is requested and "0"
            // when the count is zero.
            string strCreaseDirection = (numOfCreaseLine > 0) ? "2" : "0";
            string strNumOfPerPos = $"{numOfPerPos:00}";
            string strPitchOfPerPos = $"{pitchOfPerPos:000}";
            string strPosOfCreaseLine1 = $"{posOfCreaseLine[0]:0000}";
            string strPosOfCreaseLine2 = (posOfCreaseLine.Length > 1) ? $"{posOfCreaseLine[1]:0000}" : string.Empty;
            // Concatenates fixed-width fields: count (2), direction (1), numOfPerPos (2), pitch
            // (3), first position (4) and an optional second position (4). For example, count 1,
            // numOfPerPos 0, pitch 0 and positions {1000} give "012000001000". A value too wide
            // for its field, such as a pitch of 1000, lengthens the string and shifts every later
            // field.
            string commandString = $"{strNumOfCreaseLine}{strCreaseDirection}{strNumOfPerPos}{strPitchOfPerPos}{strPosOfCreaseLine1}{strPosOfCreaseLine2}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlCreaseLine, commandString);
            });

            Logger.Info($"SetCreaseLine: {commandString} - Success: {success}");
            return success;
        }

        public static bool SetCutterMode(long lPortNum, uint mode)
        {
            Logger.Info("SetCutterMode");
            var success = false;
            // Formats the mode as eight zero-padded digits, for example 3 becomes "00000003".
            string modeStr = $"{mode:00000000}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlCutter, modeStr);
            });

            return success;
        }

        public static int SetDecurlCtrl(long lPortNum, int mode)
        {
            Logger.Info("SetDecurlCtrl");
            var success = false;
            // Modes outside 0 to 2 send the same payload as mode 2. The first two digits carry the
            // mode and the other nine are always zero.
            var modeStr = mode switch
            {
                0 => "00000000000",
                1 => "01000000000",
                2 => "02000000000",
                _ => "02000000000",
            };

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlDecurl, modeStr);
            });

            return success ? 1 : 0;
        }

        public static int SetFirmwDataWrite(long lPortNum, string data, int dataLen)
        {
            Logger.Info("SetFirmwDataWrite");
            var success = false;
            // The firmware text is encoded with Encoding.Default and sent in one command, so
            // dataLen has no effect on what is sent.
            var dataArray = Encoding.Default.GetBytes(data);

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordFwUpd, IxvonoConstants.IxvonoKeywordFwUpdFlashProgram, dataArray);
            });

            return success ? 1 : 0;
        }

        /// <summary>
        /// Sends the flash-rewrite sub-command with no payload. Returns 1 on reported success and 0
        /// otherwise.
        /// </summary>
        public static int SetFirmwUpdateMode(long lPortNum)
        {
            Logger.Info("SetFirmwUpdateMode");
            var success = false;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordFwUpd, IxvonoConstants.IxvonoKeywordFwUpdFlashRewrite);
            });

            return success ? 1 : 0;
        }

        /// <summary>
        /// Returns 1 or 0 as a long, like SetMediaSize, although success is only a bool internally.
        /// </summary>
        public static long SetFullCutterSetUp(long lPortNum, long lCutSize1, long lCutSize2, long lCutSize3, long lCutSize4)
        {
            Logger.Info("SetFullCutterSetUp");
            bool success = false;
            string cutSize1Str = $"{lCutSize1:000}";
            string cutSize2Str = $"{lCutSize2:000}";
            string cutSize3Str = $"{lCutSize3:000}";
            string cutSize4Str = $"{lCutSize4:000}";
            // The last three-digit field is always sent as "000".
            string roatateStr = "000";
            // Four three-digit sizes plus the fixed field give a 15-character payload when each
            // size fits in three digits, for example 10, 20, 0, 0 give "010020000000000".
            string commandStr = $"{cutSize1Str}{cutSize2Str}{cutSize3Str}{cutSize4Str}{roatateStr}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlFullCutterSet, commandStr);
            });

            return success ? 1 : 0;
        }

        public static long SetMediaSize(long lPortNum, int media)
        {
            Logger.Info("SetMediaSize");

            bool success = false;
            // The media value is sent as eight digits under the image keyword with the multicut
            // sub-command, not under the control keyword used by most setters.
            string mediaStr = $"{media:00000000}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordImage, IxvonoConstants.IxvonoKeywordImageMulticut, mediaStr);
            });

            return success ? 1 : 0;
        }

        public static bool SetOvercoatFinish(long lPortNum, uint ovcoat)
        {
            Logger.Info("SetOvercoatFinish");
            bool success = false;
            // For example, ovcoat 1 becomes "00000001", which is also logged with the result after
            // the send.
            string overcoatStr = $"{ovcoat:00000000}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlOvercoat, overcoatStr);
            });

            Logger.Info($"SetOvercoatFinish: {overcoatStr} - Success: {success}");
            return success;
        }

        public static bool SetPrinterRestart(long lPortNum)
        {
            Logger.Info("SetPrinterRestart");
            bool success = false;

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlPrinterRestart);
            });

            return success;
        }

        public static bool SetPrintSpeed(long lPortNum, long lPrintSpeed)
        {
            Logger.Info("SetPrintSpeed");
            bool success = false;
            // Eight zero-padded digits, for example 10 becomes "00000010".
            string modeStr = $"{lPrintSpeed:00000000}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlPrintSpeed, modeStr);
            });

            Logger.Info($"SetPrintSpeed: {modeStr} - Success: {success}");
            return success;
        }

        public static long SetResolution(long lPortNum, int nResolution)
        {
            // Maps 600 to speed value 10. It maps 300 and any other input to 0, so an unsupported
            // resolution silently falls back to the 300 setting.
            int reso = nResolution switch
            {
                300 => 0,
                600 => 10,
                _ => 0,
            };

            // Delegates to SetPrintSpeed, so this call opens its own USB session and its log entry
            // is SetPrintSpeed's. The bool result is converted to 1 or 0.
            return SetPrintSpeed(lPortNum, reso) ? 1 : 0;
        }

        public static bool SetRetryControl(long lPortNum, uint retry)
        {
            Logger.Info("SetRetryControl");
            bool success = false;
            // Eight zero-padded digits, for example 2 becomes "00000002".
            string retryStr = $"{retry:00000000}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlPrintRetry, retryStr);
            });

            return success;
        }

        public static bool SetSlitterCtrl(long lPortNum, ushort pos)
        {
            Logger.Info("SetSlitterCtrl");
            bool success = false;
            // The slitter position is sent as four digits, for example 25 becomes "0025". Values
            // above 9999 produce five digits.
            string commandString = $"{pos:0000}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordCntrl, IxvonoConstants.IxvonoKeywordCntrlSlitterShiftVl, commandString);
            });

            return success;
        }

        /// <summary>
        /// Unlike the other setters, this one writes no log entry. The time is sent as four
        /// zero-padded digits under the maintenance-write keyword.
        /// </summary>
        public static int SetStandbyTime(long lPortNum, int time)
        {
            bool success = false;
            string timeStr = $"{time:0000}";

            SafeConnect(lPortNum, (writeEndpoint, readEndpoint) =>
            {
                success = IxvonoCore.SendCommand(writeEndpoint, IxvonoConstants.IxvonoKeywordMntWt, IxvonoConstants.IxvonoKeywordMntWtStandByTime, timeStr);
            });

            return success ? 1 : 0;
        }

        /// <summary>
        /// Only stores the timeout used by IxvonoCore for later transfers; no device is contacted, so
        /// this always returns 1. Values beyond the int range wrap on the cast.
        /// </summary>
        public static int SetUSBTimeout(long lPortNum, long time)
        {
            // IxvonoCore.UsbTimeout is static, so the new value applies to transfers on every port
            // in the process, not only to lPortNum.
            IxvonoCore.UsbTimeout = (int)time;
            return 1;
        }

        /// <summary>
        /// Scopes one complete device session around func. The endpoints it passes to func are
        /// valid only while func runs, because the interface is released and the device closed as
        /// soon as func returns or throws.
        /// </summary>
        private static void SafeConnect(long lPortNum, Action<UsbEndpointWriter, UsbEndpointReader> func)
        {
            // Disposing the context at the end of the method ends the session even when an
            // exception leaves the finally block.
            using var context = new UsbContext();
            // The port number is cast to byte, so values above 255 wrap, for example 257 looks up
            // port 1.
            var usbDevice = context.FindByPortNumber((byte)lPortNum);

            try
            {
                usbDevice.Open();
                // Claims the first interface of the first configuration. The finally block
                // releases the same interface number.
                usbDevice.ClaimInterface(usbDevice.Configs[0].Interfaces[0].Number);
                UsbEndpointWriter writeEndpoint = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
                UsbEndpointReader readEndpoint = usbDevice.OpenEndpointReader(ReadEndpointID.Ep02);

                // Runs while the interface is claimed. Results come back through variables
                // captured by the lambda, which is why the callers' locals are assigned inside it.
                func(writeEndpoint, readEndpoint);
            }
            finally
            {
                // Runs on success and on failure, so a failed lambda does not leave the interface
                // claimed for the next call.
                usbDevice.ReleaseInterface(usbDevice.Configs[0].Interfaces[0].Number);
                usbDevice.Close();
            }
        }
    }
}
