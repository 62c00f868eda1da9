/*
 * Stored record of one queued print page, linking it to its order, envelope, order pages, output
 * profile, printer and print session, with its status and archive flag.
 */
using Fit.Base.Geometry;
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class PrinterQueueDocumentPage
{
    /// <summary>
    /// Set on every page of an order once each of its pages is printed or deleted.
    /// </summary>
    public bool Archived { get; set; }

    public string? FlexyPageFileName { get; set; }

    /// <summary>
    /// The database key used to find the page when its status is set.
    /// </summary>
    public string Id { get; set; } = IdGenerator.GenerateId();

    public string OrderEnvelopeId { get; set; } = string.Empty;

    public List<string> OrderPageIds { get; set; } = new();

    public string? OrderId { get; set; }

    public Dictionary<string, string> OutputProfileOptions { get; set; } = new();

    public string? OutputProfileId { get; set; }

    public int Position { get; set; }

    public string? PrinterId { get; set; }

    public string? PrintQueuePagePrinterType { get; set; }

    public string PrintSessionId { get; set; } = string.Empty;

    public PrinterQueueDocumentPageStatus Status { get; set; }

    /// <summary>
    /// Free-form value replaced together with the status on each status update.
    /// </summary>
    public object? Tag { get; set; }
}
