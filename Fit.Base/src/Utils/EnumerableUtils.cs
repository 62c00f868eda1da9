/*
 * Null-tolerant emptiness checks and a ForEach extension over sequences, where null counts as
 * empty and HasContent is the negation.
 */
namespace Fit.Base.Utils;

public static class EnumerableUtils
{
    public static bool HasContent<T>(this IEnumerable<T>? source)
    {
        return !source.IsNullOrEmpty();
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source) action(item);
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source)
    {
        return source == null || !source.Any();
    }
}
