/*
 * Lists five selectable hash algorithms, from MD5 through SHA512.
 */
namespace Fit.Base.Utils;

public enum HashMethod
{
    MD5,
    SHA1,
    SHA256,
    SHA384,
    SHA512
}
