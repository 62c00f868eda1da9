/*
 * Groups child items in one coordinate frame: the group translates by X and Y and, when Angle is
 * non-zero, rotates around the viewbox center. Children render inside it in ascending ZIndex
 * order, and GetFlexyPageItems flattens the tree depth-first.
 */
using Svg;
using Svg.Transforms;
using System.Collections.Generic;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public class FlexyViewbox : FlexyPageItem {

    public List<FlexyPageItem> Items { get; init; } = [];

    public FlexyViewboxScaleMode ScaleMode { get; set; }

    // Hilfsmethode: hole alle children flach (rekursiv)
    public override IEnumerable<FlexyPageItem> GetFlexyPageItems() {
        // Each item is yielded before its own descendants, and siblings come in ZIndex order.
        foreach (var item in this.GetOrderedItems()) {
            yield return item;

            foreach (var child in item.GetFlexyPageItems())
                yield return child;
        }
    }

    public List<FlexyPageItem> GetOrderedItems() {

        // OrderBy is stable, so items with equal ZIndex keep their Items order; later ones draw on
        // top.
        return this.Items.OrderBy(i => i.ZIndex).ToList();
    }

    public override SvgElement GetSvgElement(GetSvgDocumentOptions options, double scale) {

        var group = new SvgGroup {
            Transforms = [
                new SvgTranslate((float)X, (float)Y),
            ]
        };

        // The rotation is added after the translate, so its center W/2 is taken in the shifted
        // frame where children sit.
        if (double.Abs(this.Angle) > double.Epsilon) {
            var centerX = this.Width / 2;
            var centerY = this.Height / 2;

            group.Transforms.Add(new SvgRotate((float)this.Angle, (float)centerX, (float)centerY));
        }

        foreach (var child in this.GetOrderedItems()) {
            // Each child is drawn with scale 1 inside the translated frame.
            var childElement = child.GetSvgElement(options, 1);
            group.Children.Add(childElement);
        }

        return group;
    }
}
