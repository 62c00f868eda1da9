using System.Text;

namespace Fit.Base.Utils;

/// <summary>
/// Provides utility methods for converting integers and byte arrays.
/// </summary>
public static class ByteArrayUtils
{
    /// <summary>
    /// Gets a specific byte from an integer.
    /// </summary>
    /// <param name="n">The integer value.</param>
    /// <param name="index">The byte index (0-3).</param>
    /// <returns>The byte at the specified index.</returns>
    public static byte GetByte(this int n, int index)
    {
        // Shifting an int is arithmetic, but the 0xFF mask drops any sign bits, so index 3 of -1
        // gives 255; an index of 4 wraps to a shift of 0 and returns byte 0.
        return (byte)(n >> (8 * index) & 0xFF);
    }

    /// <summary>
    /// Converts an integer to a byte array.
    /// </summary>
    /// <param name="n">The integer value.</param>
    /// <returns>A byte array representation of the integer.</returns>
    public static byte[] ToByteArray(this int n)
    {
        // Bytes come out least significant first, so 0x01020304 becomes { 4, 3, 2, 1 } whatever
        // the machine's byte order.
        return new[]
            { n.GetByte(0), n.GetByte(1), n.GetByte(2), n.GetByte(3) };
    }

    /// <summary>
    /// Converts an integer to a list of bytes.
    /// </summary>
    /// <param name="n">The integer value.</param>
    /// <returns>An enumerable collection of bytes.</returns>
    public static IEnumerable<byte> ToByteList(this int n)
    {
        return n.ToByteArray().ToList();
    }

    /// <summary>
    /// Converts a byte array to a string representation.
    /// </summary>
    /// <param name="data">The byte array.</param>
    /// <returns>A string containing the byte values separated by spaces.</returns>
    public static string ToCharString(this byte[] data)
    {
        var sb = new StringBuilder();
        foreach (var b in data)
        {
            // Each value is wrapped in spaces on both sides, so { 1, 2 } becomes " 1  2 " with a
            // double space between values; an empty array gives an empty string.
            sb.Append($" {b} ");
        }

        return sb.ToString();
    }
}
