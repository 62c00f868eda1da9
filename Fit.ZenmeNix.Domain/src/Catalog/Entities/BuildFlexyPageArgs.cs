/*
 * Holds the settings for building one page as a plain mutable property bag, with no behaviour of
 * its own. It groups content placement (format, alignment, orientation, padding, sizes), sheet
 * settings (background, layout, padding, margins), crease line positions and the page-number look.
 * Everything except the two crease-line lists starts at its type's default, so reference-typed
 * options are null until a caller sets them.
 */
using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Backgrounds;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class BuildFlexyPageArgs
{
    public bool ApplyLayout { get; set; }

    public ProductThickness BindingMargin { get; set; }

    public ProductBackground ContentBackground { get; set; }

    public ProductContentFormat ContentFormat { get; set; }

    public ProductHorizontalAlignmentValue ContentHorizontalAlignment { get; set; }

    public ProductOrientationValue ContentOrientation { get; set; }

    public ProductThickness ContentPadding { get; set; }

    public ProductVerticalAlignmentValue ContentVerticalAlignment { get; set; }

    public Size DesiredContentSize { get; set; }

    public Size FixedContentSize { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so callers can add crease positions straight away;
    /// empty means no horizontal creases.
    /// </summary>
    public List<ProductThickness> HorizontalCreaseLines { get; set; } = new();

    public ProductStretchValue ImageStretch { get; set; }

    public ProductOrientationValue Orientation { get; set; }

    public ProductPageLayout PageLayout { get; set; }

    public int PageNumber { get; set; }

    public ProductPageNumberBackgroundColor PageNumberBackgroundColor { get; set; }

    public ProductOption PageNumberBold { get; set; }

    public ProductPageNumberFont PageNumberFont { get; set; }

    public ProductPageNumberForegroundColor PageNumberForegroundColor { get; set; }

    public ProductPageNumberHeight PageNumberHeight { get; set; }

    public ProductOption PageNumberItalic { get; set; }

    public ProductPageNumberMargin PageNumberMargin { get; set; }

    /// <summary>
    /// Defaults to false, which leaves the page number on the left side unless a caller sets it.
    /// </summary>
    public bool PageNumberOnRightSide { get; set; }

    public ProductOption PageNumberYesNo { get; set; }

    public ProductThickness SafeMargin { get; set; }

    public ProductBackground SheetBackground { get; set; }

    public ProductOption SheetLayout { get; set; }

    public ProductThickness SheetPadding { get; set; }

    public ProductTheme Theme { get; set; }

    /// <summary>
    /// Starts empty like the horizontal list; each entry is one vertical crease position.
    /// </summary>
    public List<ProductThickness> VerticalCreaseLines { get; set; } = new();
}
