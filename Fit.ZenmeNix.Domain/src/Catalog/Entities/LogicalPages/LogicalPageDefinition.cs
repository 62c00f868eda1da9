/*
 * Names a logical page type with its photo and quantity limits. Unless they are set at creation,
 * the minimum photo count is 0, the maximum is int.MaxValue, and the quantity is fixed at exactly
 * 1.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
public class LogicalPageDefinition
{
    private string logicalPageType;

    public LogicalPageDefinition(string logicalPageType)
    {
        this.logicalPageType = logicalPageType;
        this.MaxPhotos = int.MaxValue;
        this.MaxQuantity = 1;
        this.MinQuantity = 1;
    }

    public string LogicalPageType => this.logicalPageType;
    public int MaxPhotos { get; init; }
    public int MaxQuantity { get; init; }
    public int MinPhotos { get; init; }
    public int MinQuantity { get; init; }
    public string? ThemePageType { get; init; }
}
