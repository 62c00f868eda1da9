/*
 * Groups default option values by key with the options offered through popups; both collections
 * start empty.
 */
using System.Collections.Generic;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class ProductSelection
{
    public Dictionary<string, string> DefaultOptions { get; set; } = new();
    public List<ProductPopupSelectionOption> PopupOptions { get; set; } = new();
}
