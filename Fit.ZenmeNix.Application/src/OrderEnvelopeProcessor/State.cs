/*
 * Immutable snapshot of printing state whose progress counts cover only non-archived pages.
 * ProgressMax leaves out deleted pages, and ProgressValue counts only printed ones.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities;
using System.Collections.Immutable;
using System.Linq;

namespace Fit.ZenmeNix.Application.OrderEnvelopeProcessor;

public record State()
{
	public ImmutableList<string> ConfirmedOrderPageIds { get; init; } = [];
	public ImmutableList<PrinterQueueDocumentPage> Pages { get; init; } = [];
	public int ProgressMax => Pages.Count(x => x.Archived == false && x.Status != PrinterQueueDocumentPageStatus.Deleted);
	public int ProgressValue => Pages.Count(x => x.Archived == false && x.Status == PrinterQueueDocumentPageStatus.Printed);
}
