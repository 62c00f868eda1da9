/*
 * Describes one option offered in a popup: its name, allowed values and default value.
 */
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class ProductPopupSelectionOption
{
    public string DefaultValue { get; set; }
    public string Option { get; set; }
    public List<string> Values { get; set; }
}
