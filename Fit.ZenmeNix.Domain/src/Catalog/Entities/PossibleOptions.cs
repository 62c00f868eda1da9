/*
 * Represents option constraints as a map from option key to allowed values and tests selections
 * against them. Keys a constraint does not list are unconstrained. Merge and Shrink build combined
 * or cleaned copies of a constraint.
 */
using System.Diagnostics;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// Three constraint sets, each initialised empty rather than null.
/// </summary>
public class ConditionalRule
{
    public PossibleOptions Exclude { get; set; } = new();

    public PossibleOptions If { get; set; } = new();

    public PossibleOptions Then { get; set; } = new();
}

[DebuggerDisplay("{DebuggerDisplay}")]
public class PossibleOptions : Dictionary<string, List<string>>
{
    public string DebuggerDisplay
    {
        get
        {
            // Values are sorted only for display; the stored order is left as it is.
            return string.Join(", ", this.Select(x => x.Key + "=[" + string.Join(", ", x.Value.OrderBy(value => value)) + "]"));
        }
    }

    /// <summary>
    /// For this {"Size":["A4","A5"]}, selection {"Size":"A5","Color":"Red"} is accepted, because
    /// Color is not constrained, while {"Size":"A3"} is rejected. Strong mode also rejects when
    /// this set is empty; non-strong mode accepts it.
    /// </summary>
    public bool Accept(IDictionary<string, string> selectedOptions, bool strong = false)
    {
        foreach (var kv in selectedOptions)
        {
            if (TryGetValue(kv.Key, out var listOfValues))
            {
                if (!listOfValues.Contains(kv.Value))
                {
                    return false;
                }
            }
        }

        if (strong)
        {
            return Count > 0;
        }

        return true;
    }

    /// <summary>
    /// Two sets are compatible when every shared key has at least one value in common, so
    /// ["A4","A5"] and ["A5"] pass.
    /// </summary>
    public bool Accept(PossibleOptions? options)
    {
        foreach (var kv in options)
        {
            if (TryGetValue(kv.Key, out var listOfValues))
            {
                if (!kv.Value.Any(x => listOfValues.Contains(x)))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Unions the value lists key by key and then removes duplicates from every list.
    /// </summary>
    public void Merge(PossibleOptions? options)
    {
        foreach (var kv in options)
        {
            if (!this.ContainsKey(kv.Key))
            {
                this[kv.Key] = new();
            }

            this[kv.Key].AddRange(kv.Value);
        }

        foreach (var kv in this)
        {
            this[kv.Key] = this[kv.Key].Distinct().ToList();
        }
    }

    /// <summary>
    /// Returns a new set without null or empty values, dropping keys left with none; this set is
    /// unchanged.
    /// </summary>
    public PossibleOptions Shrink()
    {
        var result = new PossibleOptions();

        foreach (var kv in this)
        {
            var values = kv.Value.Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (values.Count > 0)
            {
                result[kv.Key] = values;
            }
        }

        return result;
    }
}

public class PossibleOptionsWithDetails : PossibleOptions
{
    public string? OptionKey { get; set; }

    public List<string> OptionKeysByPosition { get; } = new();

    public List<string> OptionValues { get; } = new();

    public string? SelectedValue { get; set; }

    public SelectedOptions SelectedValues { get; } = new();
}

/// <summary>
/// Bundles availability, configuration and option types for callers that build detailed option
/// sets.
/// </summary>
public class PossibleOptionsWithDetailsContext
{
    public OutputProfileAvailability OutputProfileAvailability { get; init; }

    public ProductConfiguration ProductConfiguration { get; init; }

    public Dictionary<string, ProductOptionType> ProductOptions { get; init; }
}
