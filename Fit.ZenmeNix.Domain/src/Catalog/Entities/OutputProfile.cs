/*
 * Describes an output profile: its selectable options, grouped by key and indexed by id, and
 * ordered rules that pick values such as a colour profile file from a selection of options.
 * Subclasses fill the options by overriding AddOptions and decide which sheet a selection maps to.
 */
using Fit.Base.Utils;
using System.Reflection;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

/// <summary>
/// One rule: its value applies when PossibleOptions is empty or any of its entries accepts the
/// selected options.
/// </summary>
public class OutputProfilePropertyRule
{
    public FileInfo? ColorProfileFile { get; set; }

    public List<PossibleOptions> PossibleOptions { get; } = new();
}

public abstract class OutputProfile
{
    public string Id { get; set; } = IdGenerator.GenerateId();

    /// <summary>
    /// Outer key is the option key, inner key is the option id.
    /// </summary>
    public Dictionary<string, Dictionary<string, OutputProfileOption>> Options { get; } = new();

    /// <summary>
    /// Order matters, because property lookups return the first matching rule that has a value.
    /// </summary>
    public List<OutputProfilePropertyRule> PropertyRules { get; init; } = [];

    /// <summary>
    /// The virtual AddOptions runs from the base constructor, before the subclass constructor body,
    /// so overrides may only use subclass fields set by initializers.
    /// </summary>
    public OutputProfile()
    {
        AddOptions();
    }

    /// <summary>
    /// Merges into any existing group for the key; an option whose id is already present replaces
    /// the earlier one.
    /// </summary>
    public void AddOptions(string key, IEnumerable<OutputProfileOption> values)
    {
        if (!Options.TryGetValue(key, out var dict))
        {
            dict = new();
            Options[key] = dict;
        }

        foreach (var value in values)
        {
            dict[value.Id] = value;
        }
    }

    public abstract OutputProfileSheet? GetSheetByOptions(SelectedOptions outputProfileOptions);

    public virtual bool CanExistInTheSameOrderEnvelope() => false;

    public FileInfo? GetColorProfileFile(IDictionary<string, string> options)
    {
        // Returns null when no rule matches the options or no matching rule has a file.
        return GetPropertyByOptions(options, x => x.ColorProfileFile);
    }

    public virtual List<PossibleOptions> GetOfflinePrintRules()
    {
        return [];
    }

    public virtual List<OutputProfilePrinter> GetOnlinePrinters()
    {
        return [];
    }

    /// <summary>
    /// Returns defaultValue when the key or id is unknown; a stored option that is not a T makes
    /// the cast throw.
    /// </summary>
    public T GetOption<T>(string key, string optionId, T defaultValue = default) where T : OutputProfileOption
    {
        if (!Options.TryGetValue(key, out var dict))
        {
            return defaultValue;
        }
        if (dict.TryGetValue(optionId, out var option))
        {
            return (T)option;
        }

        return defaultValue;
    }

    public virtual OrderEnvelopeProcessor GetOrderEnvelopeProcessor(IServiceProvider sp)
    {
        // The base profile has no processor, so a subclass must override this before it is called.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Uses reflection: each entry whose key names a public property of T and whose value is an
    /// option id registered under that key sets the property, so {"Paper":"glossy"} assigns
    /// Options["Paper"]["glossy"]. Unknown keys and ids are skipped, leaving the property at its
    /// default.
    /// </summary>
    public T MapOptions<T>(IDictionary<string, string> options) where T : new()
    {
        var result = new T();

        foreach (var kv in options)
        {
            var property = result.GetType().GetProperty(kv.Key);
            if (property != null)
            {
                if (Options.TryGetValue(property.Name, out var options2))
                {
                    if (options2.TryGetValue(kv.Value, out var option))
                    {
                        property.SetValue(result, option);
                    }
                }
            }
        }

        return result;
    }

    public virtual void ProcessOrderEnvelope()
    { }

    protected virtual void AddOptions()
    { }

    /// <summary>
    /// A rule with no conditions matches any selection; otherwise a non-strong Accept is used, so
    /// keys the condition does not list are ignored. Rules that match but yield null are skipped.
    /// </summary>
    protected T? GetPropertyByOptions<T>(IDictionary<string, string> options, Func<OutputProfilePropertyRule, T?> func)
    {
        foreach (var rule in PropertyRules)
        {
            if (rule.PossibleOptions.Count > 0)
            {
                if (!rule.PossibleOptions.Any(x => x.Accept(options, false)))
                {
                    continue;
                }
            }

            var result = func(rule);
            if (result != null)
            {
                return result;
            }
        }

        return default;
    }
}

public class OutputProfileAvailability
{
    /// <summary>
    /// Printers reported as reachable; starts empty.
    /// </summary>
    public List<OutputProfilePrinter> OnlinePrinters { get; init; } = [];
}
