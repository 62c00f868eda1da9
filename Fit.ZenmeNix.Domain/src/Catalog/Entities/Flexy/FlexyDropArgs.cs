namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public sealed class FlexyDropArgs {
	/// <summary>
	/// Az oldal, amelyről az áthúzott objektum származik.
	/// </summary>
	public FlexyPage? DragSourcePage { get; init; }

	public FlexyDragSourceType DragSourceType { get; init; }

	/// <summary>
	/// Az elem, amelyre az objektumot ráejtették.
	/// </summary>
	public FlexyPageItem? DropTargetItem { get; init; }

	/// <summary>
	/// Az oldal, amelyre az objektumot ráejtették.
	/// </summary>
	public FlexyPage? DropTargetPage { get; init; }

	/// <summary>
	/// X and Y stay -1 unless the object initializer sets them. Treat -1 as not given before using
	/// it as a position.
	/// </summary>
	public double X { get; init; } = -1;

	public double Y { get; init; } = -1;
}
