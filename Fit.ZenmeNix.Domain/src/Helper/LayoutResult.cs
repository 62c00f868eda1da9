/*
 * Holds one candidate layout as a list of rectangles and scores it against the photos it should
 * hold. CountErrors measures aspect mismatch, QualityIndex gives the smallest rectangle's area,
 * and UniqueId gives a key for dropping duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fit.ZenmeNix.Domain.Helper.WBase;

namespace Fit.ZenmeNix.Domain.Helper
{
	public class LayoutResult
	{
		public LayoutResult()
		{
			Rects = new List<Rect>();
		}

		public List<Rect> Rects { get; private set; }

		public bool ContainsValidRects(List<LayoutPhoto> photos)
		{
			// Aspect here is the longer side over the shorter. The limit is the larger of 1.7 and
			// the most elongated photo plus 0.1, so a 3x2 photo gives max(1.7, 1.6) = 1.7.
			var maxRatio = Math.Max(1.7, photos.Select(x => x.Width > x.Height ? x.Width / x.Height : x.Height / x.Width).Max() + 0.1);
			var result = Rects.All(x => maxRatio >= (x.Width > x.Height ? x.Width / x.Height : x.Height / x.Width));
			return result;
		}

		public Double CountErrors(List<LayoutPhoto> photos)
		{
			// With equal counts, both ratio lists are sorted and paired by rank, not by photo:
			// photos at 0.75 and 1.5 against rects at 0.8 and 1.4 give 0.05 + 0.1 = 0.15.
			var photosRates = photos.Select(x => x.Width / x.Height).OrderBy(x => x).ToList();
			var rectRates = Rects.Select(x => x.Width / x.Height).OrderBy(x => x).ToList();
			if (photosRates.Count == rectRates.Count)
			{
				Double error = 0;
				for (int i = 0; i < photosRates.Count; i++)
				{
					var p1 = photosRates[i];
					var p2 = rectRates[i];
					error += Math.Abs(p1 - p2);
				}
				return error;
			}


			// With unequal counts, it counts landscape, portrait and square shapes, compared at
			// two decimals, and sums the differences in each count.
			var no1 = photos.Count(x => Math.Round(x.Width, 2) > Math.Round(x.Height, 2));
			var no2 = photos.Count(x => Math.Round(x.Width, 2) < Math.Round(x.Height, 2));
			var noSquare1 = photos.Count(x => Math.Round(x.Width, 2) == Math.Round(x.Height, 2));

			var no1Rect = Rects.Count(x => Math.Round(x.Width, 2) > Math.Round(x.Height, 2));
			var no2Rect = Rects.Count(x => Math.Round(x.Width, 2) < Math.Round(x.Height, 2));
			var noSquare1Rect = Rects.Count(x => Math.Round(x.Width, 2) == Math.Round(x.Height, 2));
			

			return Math.Abs(no1Rect - no1) + Math.Abs(no2Rect - no2) + Math.Abs(noSquare1Rect - noSquare1);

		}

		public Double QualityIndex()
		{
			// Larger is better; FilterAndSortLayouts uses it to break ties in the error score.
			return Rects.Select(x => x.Width*x.Height).Min();
		}

		public override String ToString()
		{
			var no1Rect = Rects.Count(x => Math.Round(x.Width, 2) > Math.Round(x.Height, 2));
			var no2Rect = Rects.Count(x => Math.Round(x.Width, 2) < Math.Round(x.Height, 2));
			var noSquare1Rect = Rects.Count(x => Math.Round(x.Width, 2) == Math.Round(x.Height, 2));
			return this.QualityIndex() + " " + no1Rect + "-" + no2Rect + "-" + noSquare1Rect;
		}

		public String UniqueId()
		{
			// Sorting by X, then Width, then Rect's text makes the id independent of rect order.
			return String.Join("", Rects.ToList().OrderBy(x=>x.X).ThenBy(x=>x.Width).ThenBy(x => x.ToString(), StringComparer.Ordinal).Select(x => x.ToString()));
		}
	
	}
}
