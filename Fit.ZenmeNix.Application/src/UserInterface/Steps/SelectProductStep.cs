/*
 * Lists the catalog's products as tiles, grouping products that share a category under one
 * category tile whose children are that category's products. Selecting a product makes it current,
 * unless none of its option combos offers any value, in which case an error box is shown and the
 * step stays. Tile images are PNG files named after the product id or category in the "Products"
 * images directory.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Abstractions;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using OrderCreator;

/// <summary>
/// A step where a product of a catalog is selected.
/// </summary>
public class SelectProductStep : SelectTileStep
{
    protected override IEnumerable<Tile> GetTiles(AppFacade facade)
    {
        var ps = OrderCreatorState.Catalog.Products;
        // Categories already emitted, so each category yields one tile, placed where its first
        // product appears in the catalog.
        var pc = new HashSet<string>();

        foreach (var p in ps)
        {
            // Products without a category become top-level tiles.
            if (p.Category.IsNullOrEmpty())
            {
                yield return CreateProductTile(p, facade);
            }
            else
            {
                if (pc.Contains(p.Category))
                {
                    continue;
                }
                pc.Add(p.Category);

                var cts = new List<Tile>();
                // Collects every product of this category in catalog order, including p itself.
                foreach (var ps0 in ps.Where(x => x.Category == p.Category))
                {
                    cts.Add(CreateProductTile(ps0, facade));
                }
                // A category tile carries a null argument; its children hold the products. A
                // category "Prints" gives the key "Category.Prints.Name".
                yield return new Tile(new TranslationRequest($"Category.{p.Category}.Name"), null!)
                {
                    SvgProvider = GetSvgProvider(p.Category, facade),
                    Children = cts.ToImmutableList(),
                };
            }
        }
    }


    protected override async Task<bool> SelectTile(AppFacade facade, object argument)
    {
        var state = await facade.GetState<OrderCreator.State>();
        // The tiles may come from a catalog that has since been reloaded (closing the settings
        // reloads it): the product is taken from the catalog as it is now.
        var p = state.Catalog.Products.First(x => x.Id == ((Product)argument).Id);
        // Combos are computed from an empty selection over all of the product's options.
        var c = state.GetCombosFor(p, ImmutableDictionary<string, string>.Empty, p.Configuration.AllOptions);

        // All is true on an empty list, so a product with no combos at all also counts as
        // unavailable.
        if (c.All(x => x.OptionValues.Count == 0))
        {
            var mi = new MessageBox
            {
                Title = facade.TranslationService[new TranslationRequest("Error")],
                Message = facade.TranslationService["Error.ProductNotAvailable"],
                CancelText = facade.TranslationService["Ok"],
            };
            await facade.UserInterface.ShowMessageBox(mi);

            // Returning false keeps the user here, since the component's callback calls NextStep
            // only on true.
            return false;
        }

        await facade.OrderCreator.SetCurrentProduct(p);
        return true;
    }


    /// <summary>
    /// Returns null when no PNG named after id exists; otherwise the file is wrapped under key 0.
    /// </summary>
    private static ISvgProvider? GetSvgProvider(string id, AppFacade facade)
    {
        var f = facade.FileSystem.ImagesDirectory.GetChildDirectory("Products")
            .GetChildFile($"{id}.png");
        if (!f.Exists)
        {
            return null;
        }
        
        return new FileInfoSvgProvider(new Dictionary<int, FileInfo> { { 0, f } });
    }
    
    /// <summary>
    /// The tile's argument is the product itself, which SelectTile uses to find the product again
    /// by id.
    /// </summary>
    private static Tile CreateProductTile(Product product, AppFacade facade)
    {
        var sp = GetSvgProvider(product.Id, facade);
        return new Tile(new TranslationRequest($"Product.{product.Id}.Name"), product)
        {
            SvgProvider = sp,
        };
    }
}
