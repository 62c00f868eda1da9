/*
 * Builds a composition product's pages from the selected options and a list of user images, and
 * can carry over layouts, image settings and graphics from an earlier set of pages. Page shells
 * come lazily from CreateFlexyPagesByOptions, which subclasses adjust through two hooks. Each page
 * then gets an image count, a layout from the theme, and its share of images taken in order from
 * one queue. Backgrounds and calendar months are set last.
 */
using Fit.Base.Utils;
using Force.DeepCloner;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.LogicalPages;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using System.Reflection;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Products;

public abstract partial class CompositionProduct : Product
{
	public IEnumerable<FlexyPage> CreateFlexyPagesFromUserImages(SelectedOptionsContext selectedOptionsContext, IEnumerable<UserImage> userImages, List<FlexyPage> existingPages = null)
	{
		PageCreationContext context = default;
		context.ExistingPages = existingPages;
		context.UserImages = userImages;

		context.Map = ProductOptionMap.From(selectedOptionsContext);
		context.NewPages = CreateFlexyPagesByOptions(selectedOptionsContext).ToList();

		if (context.NewPages.Count == 0)
			return Array.Empty<FlexyPage>();

		if (context.NewPages.Any(x => x == null))
			return Array.Empty<FlexyPage>();
		
		context.LPages = GetLogicalPageDefinitions(selectedOptionsContext);
		context.DefaultPageLayout = new AutoProductPageLayout(String.Empty, 1, 30);

		// A layout chosen in the options only acts as a preference when the product has exactly
		// one page; with several pages, each page falls back to its old page's layout or to none.
		ProductPageLayout? globalPreferredLayout = context.NewPages.Count == 1 ? context.Map.PageLayout : null;

		// Old pages are reused only when the page count is unchanged; otherwise a list of nulls is
		// substituted, so each Zip below still pairs every new page with something and all
		// carry-over steps are skipped.
		bool hasExistingPages = context.ExistingPages != null && context.NewPages.Count == context.ExistingPages.Count;
		if (!hasExistingPages)
			context.ExistingPages = Enumerable.Repeat((FlexyPage)null!, context.NewPages.Count).ToList();

		foreach (var (newPage, existingPage) in context.NewPages.Zip(context.ExistingPages!))
			CreateStructure(newPage, existingPage, selectedOptionsContext);

		var imagesByPage = GetImagesCountPerPage(ref context);
		Queue<UserImage> images = new(context.UserImages);
		foreach (var (newPage, existingPage) in context.NewPages.Zip(context.ExistingPages!))
		{
			var pageImagesCount = imagesByPage.Dequeue();
			var availableLayouts = GetValidLayouts(newPage, pageImagesCount, ref context).DefaultIfEmpty(context.DefaultPageLayout!);
			var preferredLayout = existingPage?.AppliedLayout ?? globalPreferredLayout;

			if (preferredLayout is not null)
			{
				// A preferred layout that still fits wins outright; a flexible one that no longer
				// fits narrows the choice to flexible layouts when any exist, and otherwise the
				// first valid layout is taken.
				if (availableLayouts.Any(x => x.Id == preferredLayout.Id))
				{
					availableLayouts = new[] { preferredLayout };
				}
				else if (preferredLayout.IsFlexible)
				{
					if (availableLayouts.Any(x => x.IsFlexible))
					{
						var list = new List<ProductPageLayout>();
						list.AddRange(availableLayouts.Where(x => x.IsFlexible));
						availableLayouts = list;
					}
				}
			}

			var selectedLayout = availableLayouts.First();

			List<UserImage> imagesForPage = new();
			// Images come in input order from a queue shared by all pages, so a page gets fewer
			// than its count once the queue runs dry.
			for (int i = 0; i < pageImagesCount; i++)
				if (images.Count > 0)
					imagesForPage.Add(images.Dequeue());

			newPage.Items.RemoveAll(x => x.IsLayoutSpecific);
			
			var arePagesSimilar = hasExistingPages && newPage.LayoutArea.Size.HasSimilarAspectRatio(existingPage.LayoutArea.Size, 0.3);
			// The old arrangement is kept only if the page shapes are within the 0.3 aspect
			// tolerance, the old layout was flexible or unknown, and the new one is flexible;
			// otherwise the layout is applied afresh with this page's images.
			if (hasExistingPages && arePagesSimilar && existingPage?.AppliedLayout?.IsFlexible is not false && selectedLayout.IsFlexible)
			{
                newPage.CopyLayoutFrom(existingPage);
			}
			else
			{
				ApplyPageLayoutContext applyPageLayoutContext = new(imagesForPage);
				selectedLayout.Apply(newPage, applyPageLayoutContext);
			}

			newPage.AppliedLayout = selectedLayout;

			if (hasExistingPages)
			{
				// Image settings are copied by position, first old onto first new and so on;
				// surplus new images keep what the layout gave them.
				Queue<FlexyImage> oldPageImages = new(existingPage!.UserImages);
				foreach (FlexyImage newPageImage in newPage.UserImages)
				{
					if (oldPageImages.TryDequeue(out FlexyImage? oldPageImage))
					{
						newPageImage.CopyFrom(oldPageImage);
					}
				}
			}
			else if (context.Map.CreationMode == ProductCreationModeValue.Auto)
			{
				Queue<UserImage> pageUserImages = new(imagesForPage);
				foreach (FlexyImage flexyImage in newPage.UserImages)
				{
					if (flexyImage.SourceId is null && pageUserImages.Count > 0)
					{
						UserImage image = pageUserImages.Dequeue();
						flexyImage.SourceId = image.Id.ToString();
						flexyImage.SourceWidth = image.Width;
						flexyImage.SourceHeight = image.Height;
						if (context.Map.ImageStretch == ProductStretchValue.Uniform)
							flexyImage.Fit();
						else
							flexyImage.Fill();
					}
				}
			}

			if (hasExistingPages)
			{
				newPage.CopyGraphicsFrom(existingPage!);
			}
		}

		ApplyBackgrounds(context.Map, context.NewPages, context.ExistingPages);

		if (context.Map.CalendarInitialMonth is not null)
		{
			// One running month advances for each calendar item across all pages, so a product
			// starting in November gives its third month item January of the next year.
			DateTime month = new(context.Map.CalendarInitialYear.Year, context.Map.CalendarInitialMonth.Month, 1);
			foreach (var page in context.NewPages)
			{
				var months = page.Items.OfType<FlexyMonth>();
				foreach (var flexyMonth in months)
				{
					flexyMonth.Style = context.Map.CalendarMonthStyle.Style;
					flexyMonth.Locale = context.Map.CalendarLocale.Id;
					flexyMonth.Year = month.Year;
					flexyMonth.Month = month.Month;
					flexyMonth.PublicHolidays = context.Map.CalendarPublicHolidays.Dates
						.Where(x => x.Month == month.Month && x.Year == month.Year)
						.Select(x => x.Day).ToList();
					month = month.AddMonths(1);
				}
			}
		}

		return context.NewPages;
	}

	public IEnumerable<FlexyPage> RecreateFlexyPagesByOptions(SelectedOptionsContext selectedOptionsContext, List<FlexyPage> pages)
	{
		// Every placed image with a source id becomes a user image again, in page order, and the
		// old pages are passed as existing pages so their layouts and settings carry over.
		var images = pages
			.SelectMany(x => x.UserImages)
			.Where(x => x.SourceId.HasContent())
			.Select(x => new UserImage(x.SourceId, x.SourceWidth, x.SourceHeight, DateTime.Today))
			.ToList();
		return CreateFlexyPagesFromUserImages(selectedOptionsContext, images, pages);
	}

	protected virtual void ConfigureBuildFlexyPageArgs(BuildFlexyPageArgs args, LogicalPage lPage, int pageIndex, SelectedOptionsContext selectedOptionsContext)
	{
	}

	protected virtual IEnumerable<FlexyPage> CreateFlexyPagesByOptions(SelectedOptionsContext selectedOptionsContext)
	{
		ProductOptionMap options = ProductOptionMap.From(selectedOptionsContext);
		var lPages = GetLogicalPages(selectedOptionsContext);
		var pageIndex = 0;
		foreach (LogicalPage lPage in lPages)
		{
			BuildFlexyPageArgs args = new();
			// Each public property of the arguments whose name matches a property of the option
			// map receives that option's value; others keep their defaults.
			foreach (PropertyInfo pInfo in args.GetType().GetProperties())
			{
				var oPInfo = options.GetType().GetProperty(pInfo.Name);
				if (oPInfo is not null)
					pInfo.SetValue(args, oPInfo.GetValue(options));
			}

			// Runs after the copy, so values set by an override win over option values.
			ConfigureBuildFlexyPageArgs(args, lPage, pageIndex, selectedOptionsContext);
			FlexyPage bPage = BuildFlexyPage(lPage, args);
			yield return bPage;
			pageIndex++;
		}
	}

	/// <summary>
	/// Hook run once per new page, paired with its old page or null, before image counts and
	/// layouts are worked out; the default does nothing.
	/// </summary>
	protected virtual void CreateStructure(FlexyPage newPage, FlexyPage? existingPage, SelectedOptionsContext selectedOptionsContext)
	{
	}
}
