/*
 * Workflow selection choice with an option key, a title and a value list; the title and the list
 * both accept null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class ProductWorkflowSelectionOption
{
    public string? Option { get; set; }

    [AllowNull]
    public LocalizableString Title { get; set; }

    [AllowNull]
    public List<string> Values { get; set; } = [];
}
