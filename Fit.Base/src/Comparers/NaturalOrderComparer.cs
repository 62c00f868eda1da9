using System;
using System.Collections.Generic;
namespace Fit.Base.Comparers;

/// <summary>
/// Comparer for natural order sorting of strings containing numbers.
/// </summary>
public class NaturalOrderComparer : IComparer<string>
{
    /// <summary>
    /// Compares two strings using natural order.
    /// </summary>
    /// <param name="x">The first string to compare.</param>
    /// <param name="y">The second string to compare.</param>
    /// <returns>
    /// A signed integer that indicates the relative values of x and y, as shown in the following table:
    /// Value - Meaning
    /// Less than zero - x is less than y
    /// Zero - x equals y
    /// Greater than zero - x is greater than y
    /// </returns>
    public int Compare(string? x, string? y)
    {
        // A null sorts before any string, and two nulls are equal.
        if (x == null)
        {
            if (y != null) return -1;
            return 0;
        }

        if (y == null)
            return 1;

        var lenStr1 = x.Length;
        var lenStr2 = y.Length;
        var index1 = 0;
        var index2 = 0;
        // The strings are walked chunk by chunk in lockstep, each chunk being a run of only digits
        // or only non-digits.
        while (index1 < lenStr1 && index2 < lenStr2)
        {
            var chunk1 = ExtractChunk(x, ref index1);
            var chunk2 = ExtractChunk(y, ref index2);
            int result;
            if (IsNumeric(chunk1) && IsNumeric(chunk2))
            {
                result = CompareNumericChunks(chunk1, chunk2);
            }
            else
            {
                result = string.Compare(chunk1, chunk2, StringComparison.OrdinalIgnoreCase);
            }
            if (result != 0)
                return result;
        }

        // When every compared chunk is equal, the shorter string sorts first. Strings that differ
        // only in leading zeros also end up ordered by length here.
        return lenStr1 - lenStr2;
    }

    private static int CompareNumericChunks(string chunk1, string chunk2)
    {
        // After trimming leading zeros, the longer digit run is the larger number, and equal
        // lengths compare character by character; this avoids parsing, so runs of any length
        // cannot overflow. For example, "007" versus "12" becomes "7" versus "12", and the length
        // decides.
        chunk1 = chunk1.TrimStart('0'); // Remove leading zeros for comparison
        chunk2 = chunk2.TrimStart('0');
        if (chunk1.Length != chunk2.Length)
            return chunk1.Length.CompareTo(chunk2.Length);
        return string.Compare(chunk1, chunk2, StringComparison.Ordinal);
    }

    private static string ExtractChunk(string str, ref int marker)
    {
        var len = str.Length;
        var start = marker;
        // The caller guarantees the marker is within the string, so the chunk is never empty.
        var isDigitChunk = char.IsDigit(str[marker]);

        while (marker < len && char.IsDigit(str[marker]) == isDigitChunk)
            marker++;

        return str.Substring(start, marker - start);
    }

    private static bool IsNumeric(string str)
    {
        // Safe to read index 0 because ExtractChunk always returns at least one character.
        return char.IsDigit(str[0]);
    }
}
