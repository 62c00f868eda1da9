namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Services;
using OrderCreator;

/// <summary>
/// A base class for steps where tiles are selected.
/// </summary>
public abstract class SelectTileStep : Step
{
    /// <summary>
    /// Passed to the SelectTileStep component; the SelectTile callback moves on to the next step
    /// only when the selection succeeds.
    /// </summary>
    public class Args
    {
        public TranslationRequest? Description
        {
            get;
            set;
        }

        public Func<AppFacade, object, Task> SelectTile
        {
            get;
            init;
        }
        public bool SupportsInteractiveAutoSelect
        {
            get;
            init;
        }
        
        public IReadOnlyList<Tile> Tiles
        {
            get;
            init;
        }
        
        public TranslationRequest? Title
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Singe tile, if only one tile is in the list. In this case the step is automatically selected.
    /// </summary>
    private Tile? singleTile;

    /// <summary>
    /// All available tiles.
    /// </summary>
    private List<Tile> tiles;

    /// <summary>
    /// Gets all available tiles.
    /// </summary>
    /// <param name="facade">An application facade.</param>
    protected abstract IEnumerable<Tile> GetTiles(AppFacade facade);

    /// <summary>
    /// Selects a tile.
    /// </summary>
    /// <param name="facade">An application facade.</param>
    /// <param name="argument">An argument of tile that shall be selected.</param>
    /// <returns>True, if the selection was successful. Otherwise false.</returns>
    protected abstract Task<bool> SelectTile(AppFacade facade, object argument);

    /// <inheritdoc />
    public override StepComponent GetComponent(AppFacade facade)
    {
        return new StepComponent(nameof(SelectTileStep), new
        {
            Args = new Args
            {
                Title = GetTitle(),
                SupportsInteractiveAutoSelect = SupportsInteractiveAutoSelect(),
                Description = GetDescription(),
                Tiles = tiles.AsReadOnly(),
                SelectTile = async (a, argument) =>
                {
                    if (await SelectTile(a, argument))
                    {
                        await a.UserInterface.NextStep();
                    }
                },
            },
        });
    }

    /// <summary>
    /// A description of the step.
    /// </summary>
    public virtual TranslationRequest GetDescription()
    {
        return new TranslationRequest($"View.{GetType().Name}.Description");
    }
    
    /// <summary>
    /// A title of the step.
    /// </summary>
    public virtual TranslationRequest GetTitle()
    {
        return new TranslationRequest($"View.{GetType().Name}.Title");
    }

    /// <inheritdoc />
    public override async Task<bool> OnActivatingNextStep(AppFacade facade)
    {
        // Throws when no tile is marked IsDefault, and also when tiles is empty; subclasses whose
        // tiles never set IsDefault must not reach this path.
        var d = tiles.First(x => x.IsDefault);
        return await SelectTile(facade, d.Argument!);
    }


    /// <inheritdoc />
    public override async Task OnPreparing(AppFacade facade)
    {
        await base.OnPreparing(facade);
        
        // Tiles are built once per preparation and reused by GetComponent and auto navigation, so
        // changes in state show only after the next OnPreparing.
        tiles = GetTiles(facade).ToList();
        singleTile = tiles.Count == 1 ? tiles.Single() : null;
    }

    /// <inheritdoc />
    public override bool SupportsNextStep()
    {
        // No generic Next button; the step advances only through a tile selection.
        return false;
    }

    /// <inheritdoc />
    public override async Task<bool> TryAutoBackward(AppFacade facade)
    {
        // With zero tiles the argument passed on is null, so DeselectTile overrides must accept
        // null.
        if (!tiles.Any() || singleTile != null)
        {
            // If there is no or only one item then the previous step can be executed too.
            var a = singleTile != null ? singleTile.Argument : null;
            await DeselectTile(facade, a!);
            return true;
        }

        return await base.TryAutoBackward(facade);
    }

    /// <inheritdoc />
    public override async Task<bool> TryAutoForward(AppFacade facade)
    {
        // With zero tiles CanAutoSelectTile and SelectTile receive null; when CanAutoSelectTile
        // returns false the base behaviour decides.
        if (!tiles.Any() || singleTile != null)
        {
            // If there is only one item and the argument of this item can be automatically selected then this step will also be automatically selected.
            var a = singleTile != null ? singleTile.Argument : null;
            if (await CanAutoSelectTile(facade, a!))
            {
                return await SelectTile(facade, a!);
            }
        }

        return await base.TryAutoForward(facade);
    }

    /// <summary>
    /// Determines whether a tile can be selected automatically.
    /// </summary>
    /// <param name="facade">An application facade.</param>
    /// <param name="argument">An argument of tile that shall be selected.</param>
    protected virtual Task<bool> CanAutoSelectTile(AppFacade facade, object argument)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// Deselects a tile.
    /// </summary>
    /// <param name="facade">An application facade.</param>
    /// <param name="argument">An argument of tile that shall be deselected.</param>
    protected virtual Task DeselectTile(AppFacade facade, object argument)
    {
        return Task.CompletedTask;
    }

    protected virtual bool SupportsInteractiveAutoSelect()
    {
        return false;
    }
}
