/*
 * Returns ULID strings drawn from one shared monotonic random source that lasts for the whole
 * process.
 */
using NUlid;
using NUlid.Rng;

namespace Fit.Base.Utils;

public static class IdGenerator
{
    private static readonly MonotonicUlidRng rng = new();

    public static string GenerateId()
    {
        var ulid = Ulid.NewUlid(rng);
        
        return ulid.ToString();
    }
}
