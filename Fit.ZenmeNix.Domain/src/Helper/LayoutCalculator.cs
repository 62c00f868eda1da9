/*
 * Computes candidate arrangements of photos as rectangles inside an area, ranked best first, and
 * memoizes them by photo sizes, area and padding. Below MaxPhotosPerPart photos, GetBoxes
 * recursively cuts the ordered photo list into a prefix and a suffix and joins the sub-boxes side
 * by side or stacked, and Box.GetAllRects maps each box tree onto the area. Larger sets are split
 * into a grid of cells, and each cell lays out its own slice of photos. Results are deduplicated
 * and ranked by LayoutResult's aspect error and smallest rectangle, then padding is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fit.ZenmeNix.Domain.Helper.WBase;

namespace Fit.ZenmeNix.Domain.Helper
{
	public static class LayoutCalculator
	{
		/// <summary>
		/// Threshold between the direct box search and the grid split; GetBoxes returns every
		/// combination of sub-boxes, so its output grows fast with the photo count.
		/// </summary>
		public static int MaxPhotosPerPart = 8;
		/// <summary>
		/// Shared across calls and threads and guarded by locking the dictionary itself. Cached
		/// lists are returned as they are, so callers get the same instances.
		/// </summary>
		static readonly Dictionary<String, List<LayoutResult>> cache = new Dictionary<String, List<LayoutResult>>();

		public static List<LayoutResult> CalculateLayouts(List<LayoutPhoto> photos, Rect area, Double padding)
		{
			if (padding > 0)
			{
				// The area is inflated by -padding/2 before layout, and this inset area is what
				// goes into the cache key; every rect later gets the same inflate again in
				// ApplyPadding.
				area.Inflate(-1 * padding / 2, -1 * padding / 2);
			}

			var cacheKey = GetCacheKey(photos, area, padding);
			// Lookup and store happen under separate locks, so two threads can compute the same
			// key and the later store wins.
			lock (cache)
			{
				if (cache.ContainsKey(cacheKey))
				{
					return cache[cacheKey];
				}
			}
		
			var result = new List<LayoutResult>();
			if (photos.Count < MaxPhotosPerPart)
			{
				result = CalculateLayoutsByPhotos(photos, area);
			}
			else
			{
				result = CalculateLayoutsByAreaParts(photos, area);
			}
			// Ranked again because the area-parts path merges results from several grid shapes
			// that were never deduplicated or ranked together.
			result = FilterAndSortLayouts(result, photos);

			if (padding > 0)
			{
				ApplyPadding(result, padding);
			}
		
			lock (cache)
			{
				cache[cacheKey] = result;
			}
			return result;
		}

		private static void ApplyPadding(List<LayoutResult> layouts, Double padding)
		{
			foreach (var result in layouts)
			{
				for (Int32 i = 0; i < result.Rects.Count; i++)
				{
					var r = result.Rects[i];
					r.Inflate(-1 * padding / 2, -1 * padding / 2);
					// Each rect is read, inflated and stored back into the list.
					result.Rects[i] = r;
				}
			}
		}

		/// <summary>
		/// Tries every grid of xAreaParts by yAreaParts cells that gives 2 to MaxPhotosPerPart
		/// photos per cell; for example, 12 photos on a 2 by 3 grid give 6 cells of 2. Each cell
		/// takes the top-ranked layout of its slice, and a grid is kept only if every cell produced
		/// one.
		/// </summary>
		static List<LayoutResult> CalculateLayoutsByAreaParts(List<LayoutPhoto> photos, Rect area)
		{
			var result = new List<LayoutResult>();

			for (Int32 xAreaParts = 1; xAreaParts < photos.Count; xAreaParts++)
			{
				for (Int32 yAreaParts = 1; yAreaParts < photos.Count; yAreaParts++)
				{
					Int32 photosInGroup = photos.Count / (yAreaParts * xAreaParts);
					if (photosInGroup >= 2 && photosInGroup <= MaxPhotosPerPart)
					{
						var areas = SplitArea(area, xAreaParts, yAreaParts);
						var photoGroups = SplitPhotos(photos, areas.Count);

						var layout = new LayoutResult();
						Int32 index = 0;
						bool ok = true;
						foreach (var group in photoGroups)
						{
							if (!ok)
							{
								break;
							}

							var areaForGroup = areas[index];
							var oneLayout = CalculateLayoutsByPhotos(group, areaForGroup).FirstOrDefault();
							if (oneLayout != null)
							{
								layout.Rects.AddRange(oneLayout.Rects);
							}
							else
							{
								ok = false;
								break;
							}
							index++;
						}
						if (ok)
						{
							result.Add(layout);
						}
					}
				}
			}

			return result;
		}
	
		/// <summary>
		/// Each box tree becomes one layout whose rects follow the photo order, because GetAllRects
		/// visits the prefix box before the suffix box.
		/// </summary>
		static List<LayoutResult> CalculateLayoutsByPhotos(List<LayoutPhoto> photos, Rect area)
		{
			var result = new List<LayoutResult>();

			var boxes = GetBoxes(photos);
		
			foreach (var box in boxes)
			{
				var layout = new LayoutResult();
				var r = box.GetAllRects(area);
				layout.Rects.AddRange(r);
				result.Add(layout);
			}

			return FilterAndSortLayouts(result, photos);
		}

		static List<LayoutResult> FilterAndSortLayouts(List<LayoutResult> source, List<LayoutPhoto> photos)
		{
			//uniq is not working with class objects
			source = source.GroupBy(x => x.UniqueId()).Select(x => x.First()).ToList();

			return source.OrderBy(x => x.CountErrors(photos)).ThenByDescending(x => x.QualityIndex()).ToList();
		
		}

		/// <summary>
		/// Yields every binary arrangement over the ordered photos. Each split puts the first
		/// Count/2 + i*p photos on one side, so 5 photos give prefixes of 2 and 3. For 2 photos,
		/// offsets -1 and 1 both give a prefix of 1, so the results repeat and are later removed by
		/// UniqueId.
		/// </summary>
		static IEnumerable<Box> GetBoxes(List<LayoutPhoto> photos)
		{
			if (photos.Count == 1)
			{
				var photo = photos.Single();
				yield return new Box()
				{
					Photo = photo,
					Width = photo.Width,
					Height = photo.Height,
				};
				yield break;
			}

			for (Int32 i = 0; i < photos.Count / 2; i++)
			{
				var partition = photos.Count == 2 ? new[] { -1, 1 } : new[] {1};
				foreach (var p in partition)
				{
					var group1 = photos.Take(photos.Count / 2 + i * p).ToList();
					if (group1.Count() == 0)
					{
						continue;
					}

					var group2 = photos.Except(group1).ToList();
					if (group2.Count() == 0)
					{
						continue;
					}

					foreach (var box1 in GetBoxes(group1))
					{
						foreach (var box2 in GetBoxes(group2))
						{
							double p1 = 0;
							//HORIZONTAL
							var newBox = new Box();
							newBox.Height = box1.Height;
							// The horizontal join scales box2 to box1's height: 4x3 with 3x3 gives
							// width 4 + 3 = 7, with box1 taking 4/7 of it.
							newBox.Width = box1.Width + (box1.Height / box2.Height) * box2.Width;

							p1 = box1.Width / newBox.Width;
							newBox.Children.Add(new BoxAndPosition(box1, new Rect(0, 0, p1, 1)));
							newBox.Children.Add(new BoxAndPosition(box2, new Rect(p1, 0, 1 - p1, 1)));

							//VERTICAL
							var newBox2 = new Box();
							newBox2.Width = box1.Width;
							// The vertical join scales box2 to box1's width and stacks it below,
							// splitting the height by the same kind of fraction.
							newBox2.Height = box1.Height + (box1.Width / box2.Width) * box2.Height;

							p1 = box1.Height / newBox2.Height;
							newBox2.Children.Add(new BoxAndPosition(box1, new Rect(0, 0, 1, p1)));
							newBox2.Children.Add(new BoxAndPosition(box2, new Rect(0, p1, 1, 1 - p1)));
						
							yield return newBox;
							yield return newBox2;
						}
					}
				}
			}
		}

		class Box
		{
			public Box()
			{
				Children = new List<BoxAndPosition>();
			}

			public List<BoxAndPosition> Children { get; private set; }
			public Double Height { get; set; }
			public LayoutPhoto Photo { get; set; }
			public Double Ratio
			{
				get
				{
					if (Photo != null)
					{
						return Photo.Width / Photo.Height;
					}
					return Width / Height;
				}
			}
			public Double Width { get; set; }

			/// <summary>
			/// Child positions are fractions of the parent and are turned into absolute coordinates
			/// here; a leaf holding a Photo yields the area it was given.
			/// </summary>
			public IEnumerable<Rect> GetAllRects(Rect area)
			{
				foreach (var child in Children)
				{
					var childBox = child.Box;
					var p = child.RelativePosition;

					foreach (var item in childBox.GetAllRects(new Rect(
						area.X + p.X * area.Width,
						area.Y + p.Y * area.Height,
						p.Width * area.Width,
						p.Height * area.Height
						)))
					{
						yield return item;
					}
				}
				if (Photo != null)
				{
					yield return area;
				}
			}

			public override string ToString()
			{
				return Ratio.ToString();
			}
		}

		class BoxAndPosition
		{
			public BoxAndPosition(Box box, Rect relativePosition)
			{
				Box = box;
				RelativePosition = relativePosition;
			}

			public Box Box { get; private set; }
			public Rect RelativePosition { get; private set; }
		}
	
		/// <summary>
		/// Photo sizes are written in order, so the same sizes in another order give a different
		/// key.
		/// </summary>
		private static string GetCacheKey(List<LayoutPhoto> photos, Rect area, Double padding)
		{
			var sb = new StringBuilder();
			foreach (var p in photos)
			{
				sb.Append(p.Width);
				sb.Append('x');
				sb.Append(p.Height);
				sb.Append(';');
			}

			sb.Append(area.X);
			sb.Append(';');
			sb.Append(area.Y);
			sb.Append(';');
			sb.Append(area.Width);
			sb.Append(';');
			sb.Append(area.Height);
			sb.Append(';');
			sb.Append(padding);

			return sb.ToString();
		}

		/// <summary>
		/// rows divides the height and columns the width, and cells are emitted column by column.
		/// CalculateLayoutsByAreaParts passes xAreaParts as rows.
		/// </summary>
		static List<Rect> SplitArea(Rect area, Int32 rows, Int32 columns)
		{
			var result = new List<Rect>();
			var areaWidth = area.Width / columns;
			var areaHeight = area.Height / rows;
			for (int x = 0; x < columns; x++)
			{
				for (int y = 0; y < rows; y++)
				{
					var r = new Rect(area.X + x * areaWidth, area.Y + y * areaHeight, areaWidth, areaHeight);
					result.Add(r);
				}
			}
			return result;
		}

		/// <summary>
		/// Each group gets the floor of remaining photos over remaining groups, which pushes the
		/// remainder to the end: 10 photos into 3 groups give 3, 3, 4.
		/// </summary>
		static List<List<LayoutPhoto>> SplitPhotos(List<LayoutPhoto> photos, Int32 noOfGroups)
		{
			var result = new List<List<LayoutPhoto>>();
			var rest = photos.ToList();
			for (var i = 0; i < noOfGroups; i++)
			{
				var photosInGroup = rest.Count / (noOfGroups - result.Count);
				result.Add(rest.Take(photosInGroup).ToList());
				rest.RemoveRange(0, photosInGroup);
			}
			return result;
		}

	}
}
