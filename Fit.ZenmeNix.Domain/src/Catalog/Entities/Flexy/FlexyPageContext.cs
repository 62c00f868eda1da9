/*
 * Carries the page layouts that FlexyPage.AddUserImage and Shuffle choose from.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public class FlexyPageContext {
	/// <summary>
	/// Elérhető kiosztások.
	/// </summary>
	public IReadOnlyList<ProductPageLayout> AvailablePageLayouts { get; set; }
}
