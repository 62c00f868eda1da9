/*
 * Private helpers that pick the theme layouts suited to a page and decide how many user images
 * each page receives, all reading one creation context that is passed by ref, so the struct is not
 * copied.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products;

public abstract partial class CompositionProduct
{
	private struct PageCreationContext
	{
		public ProductOptionMap Map;
		public List<FlexyPage> NewPages;
		public List<FlexyPage>? ExistingPages;
		public IEnumerable<LogicalPageDefinition> LPages;
		public AutoProductPageLayout? DefaultPageLayout;
		public IEnumerable<UserImage> UserImages;
	}

	/// <summary>
	/// A null count skips the image filter; otherwise a layout is kept only if its min–max image
	/// range includes the count.
	/// </summary>
	private static List<ProductPageLayout> GetValidLayouts(FlexyPage page, int? desiredImagesCount, ref PageCreationContext context)
	{
		List<ProductPageLayout> layouts = context.Map.Theme.GetPageDetails(page.LogicalPageType).PageLayouts
			.Where(x => x.CanApply(page)).ToList();

		if (desiredImagesCount is not null)
		{
			layouts = layouts.Where(x =>
			{
				var (min, max) = x.GetMinMaxUserImages();
				return min <= desiredImagesCount && max >= desiredImagesCount;
			}).ToList();
		}

		return layouts;
	}

	private static Queue<int> GetImagesCountPerPage(ref PageCreationContext context)
	{
		List<(int min, int max)> list = [];
		foreach (var (newPage, existingPage) in context.NewPages.Zip(context.ExistingPages!))
		{
			LogicalPageDefinition pageDef = context.LPages.First(x => x.LogicalPageType == newPage.LogicalPageType);
			var userImagesCount = existingPage?.UserImages?.Count ?? 0;

			var layoutMin = int.MaxValue;
			var layoutMax = int.MinValue;

			IEnumerable<ProductPageLayout> validLayouts = GetValidLayouts(newPage, null, ref context).DefaultIfEmpty(context.DefaultPageLayout!);
			if (userImagesCount > 0)
				validLayouts = GetValidLayouts(newPage, userImagesCount, ref context).Use(x => x.Count > 0 ? x : validLayouts);

			foreach (ProductPageLayout layout in validLayouts)
			{
				var (min, max) = layout.GetMinMaxUserImages();
				layoutMin = Math.Min(min, layoutMin);
				layoutMax = Math.Max(max, layoutMax);
			}

			// A page that already held images is pinned to that exact count when the layouts allow
			// it, e.g. layouts covering 1..6 with 3 old images give (3,3); a fresh page is clamped
			// to its page definition's photo limits.
			if (userImagesCount > 0)
			{
				if (layoutMin <= userImagesCount && layoutMax >= userImagesCount)
				{
					layoutMin = userImagesCount;
					layoutMax = userImagesCount;
				}
			}
			else
			{
				layoutMin = Math.Max(layoutMin, pageDef.MinPhotos);
				layoutMax = Math.Min(layoutMax, pageDef.MaxPhotos);
			}

			list.Add((layoutMin, layoutMax));
		}

		// Only as many images as the page maxima add up to are distributed: with ranges (1,4) and
		// (2,3) and ten images, seven are spread.
		var minSum = list.Sum(x => x.max);
		return new Queue<int>(CommonUtils.DistributeWithinRanges(list, context.UserImages.Take(minSum).Count()));
	}
}
