/*
 * Carries one drop onto a page: the dragged object and its kind, the normalized drop point, and a
 * removal callback.
 */
using Fit.Base.Geometry;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public sealed class FlexyAcceptDropArgs {
	public bool FromApplicableObject;

	public object? DragSource { get; init; }
	public FlexyDragSourceType DragSourceType { get; init; }

	public double NormX { get; init; } = -1;

	public double NormY { get; init; } = -1;
	public Action RemoveAfterDrop { get; init; } = () => { };
}
