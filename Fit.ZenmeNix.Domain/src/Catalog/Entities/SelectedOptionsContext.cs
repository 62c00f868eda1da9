/*
 * Bundles a product's option types with the user's selections. It resolves a key to the chosen
 * option, can cast that option to a given type, and can unwrap its typed value with a fallback.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class SelectedOptionsContext
{
    public int NumberOfPages { get; set; }
    public OutputProfileAvailability OutputProfileAvailability { get; init; }
    public string PhotoBookTitle { get; set; }
    public ProductConfiguration ProductConfiguration { get; init; }
    public Dictionary<string, ProductOptionType> ProductOptions { get; init; }
    public SelectedOptions SelectedOptions { get; init; }
    public T GetOption<T>(string key)
        where T : ProductOption
    {
        return (T)GetOption(key);
    }

    public object GetOption(string key)
    {
        if (this.ProductOptions.TryGetValue(key, out var options))
        {
            string selectedOption = null;

            if (selectedOption == null && this.SelectedOptions.ContainsKey(key))
            {
                selectedOption = this.SelectedOptions[key];
            }
            // First throws InvalidOperationException when the selected id is not among this type's
            // values, rather than returning null.
            if (selectedOption != null)
                return options.Values.First(x => x.Id == selectedOption);
        }

        return null;
    }

    public TValue GetOptionValue<TValue>(string key, TValue defaultValue)
    {
        // A key missing from either dictionary yields defaultValue; a found option of another type
        // makes the cast throw InvalidCastException.
        var option = GetOption<ProductOptionWithValue<TValue>>(key);

        if (option is not null)
            return option.Value;

        return defaultValue;
    }
}
