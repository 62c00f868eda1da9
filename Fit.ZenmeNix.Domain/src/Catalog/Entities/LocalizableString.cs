/*
 * Maps culture keys to text and stores the constructor's value under "Default"; Get tries the
 * requested culture, then that "Default" entry, and only then returns the caller's fallback.
 */
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class LocalizableString : Dictionary<string,string>
{
    public LocalizableString(string defaultValue)
    {
        this["Default"] = defaultValue;
    }
    public string Current { get; set; }

    public string Get(string culture, string defaultValue = "")
    {
        foreach (var item in new string[] { culture, "Default" })
        {
            if(this.TryGetValue(item, out var value))
            {
                return value;
            }
        }

        return defaultValue;
    }
}
