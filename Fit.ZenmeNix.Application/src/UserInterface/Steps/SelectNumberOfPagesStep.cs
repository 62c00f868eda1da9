/*
 * Offers one tile per page count that the current product allows for the number of images in the
 * current order composition, and stores the chosen count as the "NumberOfPages" product option.
 * Auto-selection is always allowed, so a single tile is picked without the user choosing, as the
 * base step's TryAutoForward shows.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Services;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using OrderCreator;

/// <summary>
/// A step where a number of pages of a photo book is selected.
/// </summary>
public class SelectNumberOfPagesStep : SelectTileStep
{
    /// <summary>
    /// Returning true lets TryAutoForward select the tile by itself when GetTiles yields exactly
    /// one page count.
    /// </summary>
    protected override Task<bool> CanAutoSelectTile(AppFacade facade, object argument)
    {
        return Task.FromResult(true);
    }

    protected override IEnumerable<Tile> GetTiles(AppFacade facade)
    {
        var os = OrderCreatorState;
        var p = os.CurrentProduct;
        // The options context is built from the options currently selected for the current
        // product.
        var osc = os.GetSelectedOptionsContextFor(p, os.CurrentProductOptions[os.CurrentProduct]);
        var po = ProductOptionMap.From(osc);

        if (po.PhotoBookPageRange != null)
        {
            var orderImages = os.GetOrderImages(os.CurrentOrderCompositionId);
            // The allowed page counts depend on how many images the current composition holds.
            var nop = p.GetNumberOfPagesBySelectedFiles(osc, orderImages.Count);
            
            foreach (var pc in nop)
            {
                yield return new Tile($"{pc}", pc);
            }
        }
        else
        {
            // Without a page range this is the only tile, so it is selected automatically.
            yield return new Tile("0", 0);
        }
    }


    protected override async Task<bool> SelectTile(AppFacade facade, object argument)
    {
        // The argument is the int page count that GetTiles stored in the tile.
        var pc = (int)argument;
        var co = new Dictionary<string, string>
        {
            { "NumberOfPages", pc.ToString() },
        };
        await facade.OrderCreator.ChangeCurrentProductOptions(co);
        return true;
    }
}
