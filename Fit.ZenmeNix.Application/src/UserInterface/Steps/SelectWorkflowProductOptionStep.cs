/*
 * Each instance handles one position in the current product's list of workflow option keys and is
 * shown only when the product has a key at that position. Its tiles are the values of the first
 * current combo for that key, with the already selected value marked as default so
 * OnActivatingNextStep picks it. Choosing a tile writes the value's id into the current product
 * options; passing back through the step resets that option to an empty string. Auto-selection is
 * allowed, so a key with a single value is filled without user input.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using OrderCreator;

/// <summary>
/// A step where a product option of a product workflow is selected.
/// </summary>
public class SelectWorkflowProductOptionStep : SelectTileStep
{
    /// <summary>
    /// Zero-based index into WorkflowOptions, fixed for the life of the instance.
    /// </summary>
    private int stepIndex;

    public SelectWorkflowProductOptionStep(int stepIndex)
    {
        this.stepIndex = stepIndex;
    }
    
    /// <inheritdoc />
    public override Task<bool> Display(AppFacade facade)
    {
        // A product with fewer than stepIndex + 1 workflow options skips this step.
        return Task.FromResult(GetOptionKey() != null);
    }
    
    /// <inheritdoc />
    public override TranslationRequest GetDescription()
    {
        // For product id "A" and key "Cover" this gives "A.Cover.Description".
        return new TranslationRequest($"{OrderCreatorState.CurrentProduct.Id}.{GetOptionKey()}.Description");
    }
    
    /// <inheritdoc />
    public override TranslationRequest GetTitle()
    {
        return TranslationKeys.OptionLabel(GetOptionKey()!);
    }

    /// <inheritdoc />
    public override async Task OnPassingThroughGoingBackward(AppFacade facade)
    {
        await base.OnPassingThroughGoingBackward(facade);
        
        var k = GetOptionKey();
        if (k != null)
        {
            // An empty value clears the option so it is chosen afresh when going forward again.
            var cpo = new Dictionary<string, string>
            {
                { k, string.Empty },
            };
            await facade.OrderCreator.ChangeCurrentProductOptions(cpo);
        }
    }
    

    protected override Task<bool> CanAutoSelectTile(AppFacade facade, object argument)
    {
        return Task.FromResult(true);
    }

    protected override IEnumerable<Tile> GetTiles(AppFacade facade)
    {
        var s = OrderCreatorState;
        
        var k = GetOptionKey();
        if (k == null)
        {
            yield break;
        }
        
        // Without a combo the step yields no tiles.
        var c = GetCombo();
        if (c != null)
        {
            var vs = c.OptionValues;
            foreach (var v in vs)
            {
                // The tile argument is the catalog's option value matched by id; First throws if
                // the catalog lacks that id.
                var o0 = OrderCreatorState.Catalog.ProductOptions[k].Values.First(x => x.Id == v.Id);
                var n = TranslationKeys.OptionValueName(c.OptionKey, v.Id, v.Title);
                var d = TranslationKeys.OptionValueDescription(c.OptionKey, v.Id);
                yield return new Tile(n, o0)
                {
                    IsDefault = o0.Id == c.SelectedValue,
                    Description = d,
                    SvgProvider = o0.GetSvgProvider(new ProductOption.GetSvgProviderArgs(s.CurrentProduct,
                        s.GetSelectedOptionsContextFor(s.CurrentProduct, s.CurrentProductOptions[s.CurrentProduct]),
                        (FlexyPage?)null)),
                };
            }
        }
    }

    protected override async Task<bool> SelectTile(AppFacade facade, object argument)
    {
        var k = GetOptionKey();
        
        // A null argument arrives when TryAutoForward runs with no tiles; nothing is changed and
        // true still lets the step advance.
        var v = (ProductOption?)argument;
        if (v != null)
        {
            var cpo = new Dictionary<string, string>
            {
                { k!, v.Id },
            };
            await facade.OrderCreator.ChangeCurrentProductOptions(cpo);
        }
        return true;
    }


    private Combo? GetCombo()
    {
        // Asks for the current combos of this single key and takes the first, or null when there
        // is no key.
        return GetOptionKey().Use(x => x == null ? null : OrderCreatorState.GetCurrentCombos([x]).FirstOrDefault());
    }
    
    private string? GetOptionKey()
    {
        // An index at or past the end of the list yields null, which hides the step.
        return OrderCreatorState.CurrentProduct.Configuration.WorkflowOptions.Use(x =>
        {
            if (stepIndex >= x.Count)
            {
                return null;
            }

            return x[stepIndex];
        });
    }
}
