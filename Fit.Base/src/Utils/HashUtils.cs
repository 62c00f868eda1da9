/*
 * Hashes bytes, streams or encoded strings with a chosen algorithm and wraps the digest in
 * HashResult, which exposes it as a copied array or as lower-case hex.
 */
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System;

namespace Fit.Base.Utils;

public class HashResult
{
    private readonly byte[] hash;

    public HashResult(byte[] hash)
    {
        // The array is stored as given, not copied.
        this.hash = hash;
    }

    public byte[] ToBytes()
    {
        return (byte[])hash.Clone();
    }

    public override string ToString()
    {
        // Writes two lower-case hex digits per byte, so bytes 0x0A and 0xFF give "0aff".
        return string.Concat(hash.Select(x => x.ToString("x2")));
    }
}

public static class HashUtils
{
    public static HashResult HashBytes(byte[] data, HashMethod method)
    {
        using var hash = GetHashAlgorithm(method);
        return new HashResult(hash.ComputeHash(data));
    }

    public static HashResult HashStream(Stream stream, HashMethod method)
    {
        using var hash = GetHashAlgorithm(method);
        return new HashResult(hash.ComputeHash(stream));
    }

    public static HashResult HashString(
        string str,
        HashMethod method,
        Encoding encoding)
    {
        return HashBytes(str.ToBytes(encoding), method);
    }

    private static HashAlgorithm GetHashAlgorithm(HashMethod method)
    {
        // Each call creates a new algorithm instance, which the calling method disposes through
        // its using. An unlisted enum value throws NotSupportedException naming that value.
        return method switch
        {
            HashMethod.MD5 => MD5.Create(),
            HashMethod.SHA1 => SHA1.Create(),
            HashMethod.SHA256 => SHA256.Create(),
            HashMethod.SHA384 => SHA384.Create(),
            HashMethod.SHA512 => SHA512.Create(),
            _ => throw new NotSupportedException(method.ToString())
        };
    }
}
