/*
 * Step that is displayed only when the current product is a photo book and the settings support
 * photo sorting.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Threading.Tasks;
using Domain.Catalog.Entities.Products;

public class SortFilesStep : Step
{
    /// <inheritdoc />
    public override Task<bool> Display(AppFacade facade)
    {
        return Task.FromResult(OrderCreatorState.CurrentProduct is PhotoBookProduct && facade.Settings.SupportsPhotoSorting);
    }
}
