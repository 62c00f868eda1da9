/*
 * String helpers for null-safe checks, hashing, character filtering, splitting and byte encoding.
 */
using System.Text;

namespace Fit.Base.Utils;

public static class StringUtils
{
    /// <summary>
    /// Only null and "" count as empty; whitespace such as " " counts as content.
    /// </summary>
    public static bool HasContent(this string str)
    {
        return !string.IsNullOrEmpty(str);
    }

    public static bool HasNoContent(this string str) => !str.HasContent();

    /// <summary>
    /// MD5 of the UTF-8 bytes unless told otherwise.
    /// </summary>
    public static HashResult Hash(this string str, HashMethod method = HashMethod.MD5, Encoding? encoding = null)
    {
        return HashUtils.HashString(str, method, encoding ?? Encoding.UTF8);
    }

    public static bool IsNullOrEmpty(this string str)
    {
        return string.IsNullOrEmpty(str);
    }

    public static string OrDefault(this string str, string defaultValue = "")
    {
        if (!string.IsNullOrEmpty(str))
        {
            return str;
        }

        return defaultValue;
    }

    /// <summary>
    /// Keeps ASCII letters in either case, digits, '_' and '-', and replaces every other character
    /// with safeChar so the length is unchanged: "a b.c" becomes "a_b_c".
    /// </summary>
    public static string Purge(this string str, char safeChar = '_')
    {
        StringBuilder sb = new StringBuilder(str.Length);

        const string validChars = "qwertyuiopasdfghjklzxcvbnm1234567890_-";
        foreach (var ch in str)
        {
            if (validChars.IndexOf(ch, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sb.Append(ch);
            }
            else
            {
                sb.Append(safeChar);
            }
        }

        return sb.ToString();
    }

    public static bool SafeEquals(this string str, string otherString,
        StringComparison comparision = StringComparison.OrdinalIgnoreCase)
    {
        // string.Equals handles nulls, so two nulls are equal and null never equals text. The
        // default comparison is ordinal and ignores case.
        return string.Equals(str, otherString, comparision);
    }

    public static string SanitizeLineEndings(this string str)
    {
        // Trims the ends, then removes every CR and NUL, so CRLF endings become LF.
        return str
            .Trim()
            .Replace("\r", string.Empty)
            .Replace("\0", string.Empty)
            ;
    }

    public static IReadOnlyList<string> SplitAndPurge(this string str, char separator)
    {
        // Trims each piece and drops blank ones: "a, ,b" split on ',' gives ["a", "b"].
        string[] items = str.Split(separator, StringSplitOptions.RemoveEmptyEntries);

        return items
            .Select(x => x.Trim())
            .Where(x => x.HasContent())
            .ToList();
    }

    public static byte[] ToBytes(this string str, Encoding? encoding = null)
    {
        // Defaults to UTF-16 (Encoding.Unicode), unlike Hash, which defaults to UTF-8.
        encoding = (encoding == null) ? Encoding.Unicode : encoding;
        return encoding.GetBytes(str);
    }
}
