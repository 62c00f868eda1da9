/*
 * Describes one selectable value of a combo by id, title and description.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class ComboOptionValue
{
    public string Description { get; set; }
    public string Id { get; set; }
    public string Title { get; set; }
}
