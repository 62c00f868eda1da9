using Fit.Base.Geometry;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Orleans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts
{
    /// <summary>
    /// Represents a page layout in which pages are divided in different formats and the layout can be loaded from an XML element.
    /// </summary>
    /// <param name="Id">The unique ID.</param>
    /// <param name="ContentString">The XML string that holds the grid layout.</param>
    public record XElementProductPageLayout(string Id, string ContentString) : ProductPageLayout(Id), IEquatable<XElementProductPageLayout>
    {
        /// <summary>
        /// Gets/initializes the XML string that holds the grid layout.
        /// </summary>
        public string ContentString { get; init; } = ContentString;

        /// <summary>
        /// The XML is parsed once when the record is built, so malformed content throws at
        /// construction rather than on apply.
        /// </summary>
        private XElement Content { get; } = XElement.Parse(ContentString);

        /// <summary>
        /// Determines whether the specified layout equals this layout, comparing the XML string rather than the parsed element.
        /// </summary>
        /// <param name="other">The layout to compare with.</param>
        /// <returns>Returns a value indicating whether both layouts are equal.</returns>
        public virtual bool Equals(XElementProductPageLayout other)
        {
            return base.Equals(other) && ContentString == other.ContentString;
        }

        /// <summary>
        /// Gets a hash code that is based on the XML string rather than the parsed element.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), ContentString);
        }

        /// <summary>
        /// Indicates whether the layout can be adapted to pages of different sizes.
        /// </summary>
        public override bool IsFlexible => true;

        /// <summary>
        /// Gets the original aspect ratio of the page layout.
        /// </summary>
        public double GetOriginalRatio()
        {
            // Width and Height on the root element define the template's proportions; a missing
            // attribute makes the int cast throw.
            int bandWidth = (int)Content.Attribute("Width");
            int bandHeight = (int)Content.Attribute("Height");
            return (double)bandWidth / (double)bandHeight;
        }

        /// <summary>
        /// Applies this layout to the specified page.
        /// </summary>
        /// <param name="flexyPage">The page that should be arranged.</param>
        public override void Apply(FlexyPage flexyPage, ApplyPageLayoutContext context)
        {
            // Only items marked as layout-specific are removed before the template's frames are
            // added again.
            flexyPage.Items.RemoveAll(x => x.IsLayoutSpecific);

            Rect rect = flexyPage.LayoutArea;

            foreach (XElement item in Content.Descendants("Image"))
            {
                // Each Image element must carry Angle, X, Y, Width and Height, because every cast
                // to int throws when its attribute is missing.
                int angle = (int)item.Attribute("Angle");

                int x = (int)item.Attribute("X");
                int y = (int)item.Attribute("Y");
                int width = (int)item.Attribute("Width");
                int height = (int)item.Attribute("Height");
                // Template coordinates are read on a 0 to 1000 scale in each direction, not in the
                // root's Width and Height units; for example, X=500 on an 800 wide area lands at
                // 400 past the area's left edge.
                float zoomFactor_X = (float)rect.Width / 1000f;
                float zoomFactor_Y = (float)rect.Height / 1000f;

                var image = new FlexyImage
                {
                    Source = FlexyImageSource.User,
                    X = rect.X + x * zoomFactor_X,
                    Y = rect.Y + y * zoomFactor_Y,
                    Width = width * zoomFactor_X,
                    Height = height * zoomFactor_Y,
                    Angle = angle,
                    IsLayoutSpecific = true
                };
                // Images are added in document order, including Image elements at any depth.
                flexyPage.Items.Add(image);
            }
        }

        /// <summary>
        /// Determines whether this layout matches the aspect ratio of the specified area.
        /// </summary>
        /// <param name="layoutSize">The area to check against.</param>
        /// <returns>Returns a value indicating whether this layout matches the aspect ratio of the specified area.</returns>
        public override bool CanApply(Size layoutSize)
        {
            // Uses float here, while GetOriginalRatio uses double, for the same root Width/Height
            // ratio.
            int bandWidth = (int)Content.Attribute("Width");
            int bandHeight = (int)Content.Attribute("Height");
            float ratio1 = (float)bandWidth / (float)bandHeight;
            float ratio2 = (float)layoutSize.Width / (float)layoutSize.Height;
            // Ratios count as matching when they differ by less than 0.03; for example, 1.50
            // matches 1.52 but not 1.55.
            if (Math.Abs(ratio1 - ratio2) < 0.03)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a <see cref="Size" /> for every photo (film) that can be fullfilled with uploaded user files.
        /// </summary>
        /// <returns>Returns a <see cref="Size" /> for every photo (film) that can be fullfilled with uploaded user files.</returns>
        public override List<Size> GetItemSizes()
        {
            // Sizes come in raw template units, one per Image element, in document order.
            return Content.Descendants("Image").Select(x => new Size((int)x.Attribute("Width"), (int)x.Attribute("Height"))).ToList();
        }

        /// <summary>
        /// Gets the minimum and maximum number of user images that can/must be inserted into this layout.
        /// </summary>
        /// <returns>Returns the minimum and maximum number of user images that can/must be inserted into this layout.</returns>
        public override (int min, int max) GetMinMaxUserImages()
        {
            // Every Image element is one required user photo, so the minimum and the maximum are
            // the same.
            int count = Content.Descendants("Image").Count();
            return (count, count);
        }

        /// <summary>
        /// Gets the size of the layout.
        /// </summary>
        public override Size GetSize()
        {
            return null;
        }

        internal static double ScaleToPage(double pageSize, double maxValue, double thisValue)
        {
            // Maps a value proportionally; for example, 250 out of a maximum of 1000 on a 600 page
            // gives 150.
            return thisValue * pageSize / maxValue;
        }
    }
}
