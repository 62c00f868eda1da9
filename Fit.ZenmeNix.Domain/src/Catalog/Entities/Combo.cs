/*
 * Holds one option key, its selectable values in a list that is never null by default, and the
 * chosen value.
 */
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class Combo
{
    public string OptionKey { get; set; }
    public List<ComboOptionValue> OptionValues { get; } = new List<ComboOptionValue>();
    public string SelectedValue { get; set; }
}
