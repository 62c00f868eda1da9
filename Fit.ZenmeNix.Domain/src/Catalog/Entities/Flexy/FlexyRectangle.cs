/*
 * Draws a page item as an SVG rectangle filled with its Color. X, Y, Width and Height are written
 * unchanged as pixel units.
 */
using System.Drawing;
using Fit.Base.Utils;
using Newtonsoft.Json;
using Svg;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public class FlexyRectangle : FlexyPageItem {
	public Color Color { get; set; }

	public override SvgElement GetSvgElement(GetSvgDocumentOptions options, double scale) {
		var svgRectangle = new SvgRectangle();

		svgRectangle.Fill = new SvgColourServer(this.Color);
		svgRectangle.X = new SvgUnit(SvgUnitType.Pixel, (float) this.X);
		svgRectangle.Y = new SvgUnit(SvgUnitType.Pixel, (float) this.Y);
		svgRectangle.Width = new SvgUnit(SvgUnitType.Pixel, (float) this.Width);
		svgRectangle.Height = new SvgUnit(SvgUnitType.Pixel, (float) this.Height);
		return svgRectangle;
	}
}
