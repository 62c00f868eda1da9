/*
 * Holds general helpers for three jobs: splitting a total across bounded slots, lazily enumerating
 * every combination of per-key choices, and passing a value into a function. The combination
 * enumerator keeps one working dictionary, and each recursion level overwrites its own key in it.
 */
namespace Fit.Base.Utils;

public static class CommonUtils
{
    public static List<int> DistributeWithinRanges(List<(int min, int max)> ranges, int total)
    {
        // Clamping to the sum of maximums caps the result at the slots' full capacity.
        total = Math.Min(total, ranges.Sum(x => x.max));

        var result = new List<int>(new int[ranges.Count]);
        var minSum = 0;
        var maxSum = 0;
        foreach (var range in ranges)
        {
            minSum += range.min;
            maxSum += range.max;
        }

        // Start at minimums
        for (var i = 0; i < ranges.Count; i++)
        {
            result[i] = ranges[i].min;
            total -= ranges[i].min;
        }

        // Distribute remaining round-robin
        var index = 0;
        // One unit is added at a time, skipping slots already at their maximum. For example,
        // ranges (1,3),(0,2) with total 4 start at [1,0] with 3 left and end at [3,1]. A total
        // below the sum of minimums leaves the remainder negative, so the minimums are returned
        // unchanged.
        while (total > 0)
        {
            if (result[index] < ranges[index].max)
            {
                result[index]++;
                total--;
            }

            index = (index + 1) % ranges.Count;
        }

        return result;
    }

    public static IEnumerable<Dictionary<TKey, TValue>> EnumerateCombinations<TKey, TValue>(
        this IDictionary<TKey, List<TValue>> input) where TKey : notnull
    {
        var inputKeys = input.Keys.ToList();
        return EnumerateCombinationsInternal(new Dictionary<TKey, TValue>(), 0, input, inputKeys);
    }

    internal static IEnumerable<Dictionary<TKey, TValue>> EnumerateCombinationsInternal<TKey, TValue>(
        Dictionary<TKey, TValue> currentCombination,
        int depth,
        IDictionary<TKey, List<TValue>> input,
        List<TKey> keys) where TKey : notnull
    {
        // At full depth every key has a value, and a copy is yielded because the working
        // dictionary keeps changing. An empty input yields one empty dictionary, and a key with an
        // empty list yields none. For example, {a:[1,2], b:[x]} yields {a:1,b:x} and then
        // {a:2,b:x}.
        if (depth == keys.Count)
        {
            yield return new Dictionary<TKey, TValue>(currentCombination);
        }
        else
        {
            var key = keys[depth];
            foreach (var value in input[key])
            {
                currentCombination[key] = value;
                foreach (var combination in EnumerateCombinationsInternal(currentCombination, depth + 1, input, keys))
                {
                    yield return combination;
                }
            }
        }
    }

    public static TResult Use<T, TResult>(this T source, Func<T, TResult> func)
    {
        return func(source);
    }
}
