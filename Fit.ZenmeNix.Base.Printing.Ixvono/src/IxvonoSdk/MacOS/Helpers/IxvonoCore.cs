/*
 * Speaks the printer's protocol directly over LibUsbDotNet endpoints. Every exchange starts with a
 * 32-byte query from BuildQuery. SendCommand writes that query and an optional payload and reads
 * nothing back. ExecuteQuery also reads an 8-digit length and then a reply of that length, which
 * GetInfoAsInt and GetInfoAsString decode. BuildImagePlane turns interleaved three-byte pixel data
 * into one 8-bit bitmap per colour plane, and SendPlane sends the Y, M and C planes as IMAGE
 * commands. All transfers share the static UsbTimeout.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Fit.Base.Utils;

using LibUsbDotNet.LibUsb;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.MacOS.Helpers
{
    public class IxvonoCore
    {
        /// <summary>
        /// Query layout is 2 prefix bytes, arg1 in bytes 2–7 (6), arg2 in bytes 8–23 (16) and the
        /// size in bytes 24–31 (8). That gives 2 + 6 + 16 + 8 = 32, which is IxvonoQuerySize.
        /// </summary>
        public const int Arg1Length = 6;

        public const int Arg2Length = 16;

        public const int Arg3Length = 8;

        public const int IxvonoBitmapBitsPerPixel = 8;

        public const int IxvonoBitmapChannelsCount = 1;

        public const int IxvonoBitmapColorEntriesCount = 256;

        /// <summary>
        /// BuildImagePlane pads the header with zeros to exactly this length, so pixel data always
        /// starts at offset 1088, the offset value it also writes into the header.
        /// </summary>
        public const int IxvonoBitmapHeaderSize = 1088;

        public const int IxvonoBitmapHPixelPerMeter = 11808;

        public const int IxvonoBitmapInfoHeaderSize = 40;

        public const int IxvonoBitmapVPixelPerMeter300 = 11808;

        public const int IxvonoBitmapVPixelPerMeter600 = 23615;

        public const int IxvonoQuerySize = 32;

        /// <summary>
        /// Each reply begins with this many ASCII digits giving the length of the reply body.
        /// </summary>
        public const int FirstResultLength = 8;

        /// <summary>
        /// ASCII space. Unused query bytes are filled with 32, which is numerically the same as
        /// IxvonoQuerySize.
        /// </summary>
        public const byte SpaceData = 32;

        /// <summary>
        /// Milliseconds passed to every Write and Read here; since it is static, a change applies
        /// to all ports and calls at once.
        /// </summary>
        public static int UsbTimeout { get; set; } = 3000;

        /// <summary>
        /// Returns a 1088-byte bitmap header followed by every third byte of imageData, starting at
        /// the plane's offset. Example: a 2×1 image with six data bytes and MPLANE takes bytes 1
        /// and 4 and writes the size 1088 + 2 = 1090. Width and height only go into the header; the
        /// pixel count comes from imageData.Length.
        /// </summary>
        public static byte[] BuildImagePlane(byte[] imageData, int imageWidth, int imageHeight, int dpi, string planeKey)
        {
            var index = 0;
            switch (planeKey)
            {
                case "CPLANE":
                    index = 0;
                    break;
                case "MPLANE":
                    index = 1;
                    break;
                case "YPLANE":
                    index = 2;
                    break;
            }

            List<byte> bmp = new List<byte>();

            int bmpHeaderSize = IxvonoBitmapHeaderSize;
            int bmpBufferSize = imageWidth * imageHeight;
            int bmpVolumeSize = bmpHeaderSize + bmpBufferSize;

            bmp.Add((byte)0x42);
            bmp.Add((byte)0x4D);
            bmp.AddRange(ByteArrayUtils.ToByteArray(bmpVolumeSize));
            bmp.Add((byte)0);
            bmp.Add((byte)0);
            bmp.Add((byte)0);
            bmp.Add((byte)0);
            bmp.AddRange(ByteArrayUtils.ToByteArray(bmpHeaderSize));

            bmp.AddRange(ByteArrayUtils.ToByteArray(IxvonoBitmapInfoHeaderSize));
            bmp.AddRange(ByteArrayUtils.ToByteArray(imageWidth));
            bmp.AddRange(ByteArrayUtils.ToByteArray(imageHeight));
            bmp.AddRange(ByteArrayUtils.ToByteArray(IxvonoBitmapChannelsCount));
            bmp.AddRange(ByteArrayUtils.ToByteArray(IxvonoBitmapBitsPerPixel));
            bmp.Add(0);
            bmp.Add(0);
            bmp.Add(0);
            bmp.Add(0);
            bmp.Add(0);
            bmp.Add(0);
            bmp.Add(0);
            bmp.Add(0);
            bmp.AddRange(ByteArrayUtils.ToByteArray(IxvonoBitmapHPixelPerMeter));

            // No vertical resolution value is written for a dpi other than 300 or 600.
            if (dpi == IxvonoConstants.IxvonoDpi300)
            {
                bmp.AddRange(ByteArrayUtils.ToByteArray(IxvonoBitmapVPixelPerMeter300));
            }
            else if (dpi == IxvonoConstants.IxvonoDpi600)
            {
                bmp.AddRange(ByteArrayUtils.ToByteArray(IxvonoBitmapVPixelPerMeter600));
            }


            bmp.AddRange(ByteArrayUtils.ToByteArray(IxvonoBitmapColorEntriesCount));

            // Starting i at Count − 1 and stopping after 1086 adds 1088 − Count zero bytes, so the
            // header ends at exactly 1088 bytes with the colour table area left zero.
            for (int i = bmp.Count - 1; i < 1087; i++)
            {
                bmp.Add(0x00);
            }

            List<byte> bitmapData = new List<byte>();
            // imageData holds three bytes per pixel, so stepping by 3 from index extracts one
            // plane; a 6-byte buffer yields 2 bytes for any plane.
            for (int i = index; i < imageData.Length; i = i + 3)
            {
                bitmapData.Add(imageData[i]);
            }

            bmp.AddRange(bitmapData);

            return bmp.ToArray();
        }

        public static byte[] BuildQuery(string arg1, string arg2)
        {
            return BuildQuery(arg1, arg2, 0);
        }

        /// <summary>
        /// A call with two arguments binds to the overload above, which passes 0 here, leaving
        /// bytes 24–31 as spaces.
        /// </summary>
        public static byte[] BuildQuery(string arg1, string arg2, int size = 0)
        {
            var query = new byte[IxvonoQuerySize];

            // Every byte starts as 32 (space), so unused argument and size positions are
            // space-padded.
            for (int i = 0; i < query.Length; i++)
            {
                query[i] = IxvonoQuerySize;
            }

            query[0] = 0x1B;
            query[1] = 0x50;

            // An arg1 longer than six characters is cut. Each char is cast to byte, so only
            // characters below 256 keep their value.
            var maxArg1 = Math.Min(Arg1Length, arg1.Length);

            for (int i = 0; i < maxArg1; i++)
            {
                char c = arg1[i];
                query[i + 2] = (byte)c;
            }

            var maxArg2 = Math.Min(Arg2Length, arg2.Length);

            for (int i = 0; i < maxArg2; i++)
            {
                char c = arg2[i];
                query[i + 8] = (byte)c;
            }

            // The size is written as eight zero-padded digits, e.g. 1090 becomes 00001090. A zero
            // or negative size leaves the field as spaces, and a size above 99,999,999 keeps only
            // its first eight digits.
            if (size > 0)
            {
                var strSize = $"{size:00000000}";

                for (int i = 0; i < 8; i++)
                {
                    char c = strSize[i];
                    query[i + 24] = (byte)c;
                }
            }

            return query;
        }

        public static byte[] ExecuteQuery(UsbEndpointWriter writer, UsbEndpointReader reader, byte[] query)
        {
            return ExecuteQuery(writer, reader, query, Array.Empty<byte>());
        }

        /// <summary>
        /// Writes the query, then any payload, then reads the 8-digit length and a body of that
        /// length. If the digits do not parse, TryParse yields 0 and an empty array comes back. The
        /// array always has the announced length; bytes the read does not fill stay zero.
        /// </summary>
        public static byte[] ExecuteQuery(UsbEndpointWriter writer, UsbEndpointReader reader, byte[] query, byte[] additionalData)
        {
            writer.Write(query, UsbTimeout, out int writedQuery);

            if (additionalData.Length > 0)
            {
                writer.Write(additionalData, UsbTimeout, out int writedAdditionalData);
            }

            byte[] firstResultBuffer = new byte[FirstResultLength];

            reader.Read(firstResultBuffer, UsbTimeout, out int firstActual);

            int.TryParse(Encoding.Default.GetString(firstResultBuffer), out int secondResultLength);

            var secondResultBuffer = new byte[secondResultLength];

            reader.Read(secondResultBuffer, UsbTimeout, out int secondActual);

            return secondResultBuffer;
        }

        /// <summary>
        /// Parses the reply text from offset onward and returns -1 when offset exceeds the text
        /// length or that tail is not a number. An offset equal to the length gives an empty tail,
        /// which is also -1. A genuine -1 is therefore indistinguishable from failure. Example:
        /// reply AB123 with offset 2 gives 123.
        /// </summary>
        public static int GetInfoAsInt(UsbEndpointWriter writer, UsbEndpointReader reader, string arg1, string arg2, int offset)
        {
            var query = BuildQuery(arg1, arg2);

            var raw = ExecuteQuery(writer, reader, query);
            var raw2 = Encoding.Default.GetString(raw);

            var result = -1;

            if (offset > raw2.Length || !int.TryParse(raw2[offset..], out result))
            {
                return -1;
            }

            return result;
        }

        public static string GetInfoAsString(UsbEndpointWriter writer, UsbEndpointReader reader, string arg1, string arg2)
        {
            var query = BuildQuery(arg1, arg2);

            var raw = ExecuteQuery(writer, reader, query);
            var str = Encoding.Default.GetString(raw);

            return str.SanitizeLineEndings();
        }

        public static string GetInfoAsString(UsbEndpointWriter writer, UsbEndpointReader reader, string arg1, string arg2, string additionalDataString)
        {
            var query = BuildQuery(arg1, arg2, additionalDataString.Length);
            var data = Encoding.Default.GetBytes(additionalDataString);

            var raw = ExecuteQuery(writer, reader, query, data);
            var str = Encoding.Default.GetString(raw);

            return str.SanitizeLineEndings();
        }

        public static bool SendCommand(UsbEndpointWriter writer, string arg1, string arg2)
        {
            return SendCommand(writer, arg1, arg2, Array.Empty<byte>());
        }

        /// <summary>
        /// The number becomes seven zero-padded digits, e.g. 42 gives 0000042, so the query's size
        /// field reads 00000007.
        /// </summary>
        public static bool SendCommand(UsbEndpointWriter writer, string arg1, string arg2, int commandInt)
        {
            return SendCommand(writer, arg1, arg2, $"{commandInt:0000000}");
        }

        public static bool SendCommand(UsbEndpointWriter writer, string arg1, string arg2, string commandString)
        {
            var commandData = Encoding.Default.GetBytes(commandString);

            return SendCommand(writer, arg1, arg2, commandData);
        }

        /// <summary>
        /// Success means the last write, the payload if there is one and otherwise the query,
        /// reported more than zero bytes; no reply is read.
        /// </summary>
        public static bool SendCommand(UsbEndpointWriter writer, string arg1, string arg2, byte[] commandData)
        {
            var query = BuildQuery(arg1, arg2, commandData.Length);

            writer.Write(query, UsbTimeout, out int writed);

            if (commandData.Length > 0)
            {
                writer.Write(commandData, UsbTimeout, out int writed2);

                return writed2 > 0;
            }

            return writed > 0;
        }

        /// <summary>
        /// Sends Y, then M, then C. All three are sent even if an earlier send fails, and the
        /// result is true only when every send reports bytes written.
        /// </summary>
        public static bool SendPlane(UsbEndpointWriter writer, byte[] imageData, int imageWidth, int imageHeight, int dpi)
        {
            var bmpYPlane = BuildImagePlane(imageData, imageWidth, imageHeight, dpi, IxvonoConstants.IxvonoKeywordImageYPlane);
            var r1 = SendCommand(writer, IxvonoConstants.IxvonoKeywordImage, IxvonoConstants.IxvonoKeywordImageYPlane, bmpYPlane);

            var bmpMplane = BuildImagePlane(imageData, imageWidth, imageHeight, dpi, IxvonoConstants.IxvonoKeywordImageMPlane);
            var r2 = SendCommand(writer, IxvonoConstants.IxvonoKeywordImage, IxvonoConstants.IxvonoKeywordImageMPlane, bmpMplane);

            var bmpCplane = BuildImagePlane(imageData, imageWidth, imageHeight, dpi, IxvonoConstants.IxvonoKeywordImageCPlane);
            var r3 = SendCommand(writer, IxvonoConstants.IxvonoKeywordImage, IxvonoConstants.IxvonoKeywordImageCPlane, bmpCplane);

            return r1 && r2 && r3;
        }
    }
}
