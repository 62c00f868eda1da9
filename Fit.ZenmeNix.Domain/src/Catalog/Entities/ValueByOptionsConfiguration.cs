/*
 * Picks a value by checking ordered rules against the selected options, and returns Default when
 * no rule matches.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class ValueByOptionsConfiguration<TValue> where TValue : new()
{
    [DisallowNull]
    public TValue Default { get; set; } = new();

    [DisallowNull]
    public List<ValueByOptionsRule<TValue>> Rules { get; set; } = [];

    public TValue GetByOptions(Dictionary<string, string> options)
    {
        // Rules are tried in list order and the first match is returned, even if its Value is
        // null.
        foreach (var rule in Rules)
        {
            var ok = true;

            foreach (var (key, value) in options)
            {
                // A rule with null Options admits every option value.
                if (rule.Options != null && rule.Options.TryGetValue(key, out var values) && !values.Contains(value))
                {
                    ok = false;
                    break;
                }
            }

            if (ok)
            {
                return rule.Value;
            }
        }

        return Default;
    }
}

public class ValueByOptionsRule<TValue>
{
    public string? Name { get; set; }

    public Dictionary<string, List<string>>? Options { get; set; }

    public TValue? Value { get; set; }
}
