/*
 * Offers a tile for each ready drive that is removable, or fixed and mounted under "/Volumes/",
 * and on selection sets a file-system media loader rooted at that drive as the user interface's
 * media source. The base step never auto-selects here, but the component is told that interactive
 * auto-select is supported.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fit.Base.Services;
using OrderCreator;

/// <summary>
/// A step where a removable drive is selected as a directory from which photos shall be imported.
/// </summary>
public class SelectRemovableDriveStep : SelectTileStep
{
    /// <summary>
    /// Returning false keeps even a single drive from being chosen without the user.
    /// </summary>
    protected override Task<bool> CanAutoSelectTile(AppFacade facade, object argument)
    {
        return Task.FromResult(false);
    }

    protected override IEnumerable<Tile> GetTiles(AppFacade facade)
    {
        // && binds tighter than ||, so the "/Volumes/" test applies only to fixed drives, while
        // the parentheses make IsReady apply to both kinds.
        foreach (var d in DriveInfo.GetDrives().Where(x => (x.DriveType == DriveType.Removable 
                                                            || x.DriveType == DriveType.Fixed && x.Name.StartsWith("/Volumes/")) && x.IsReady))
        {
            yield return new Tile(new TranslationRequest(d.Name), d);
        }
    }


    protected override async Task<bool> SelectTile(AppFacade facade, object argument)
    {
        var d = (DriveInfo)argument;
        var p = new FileSystemMediaDirectoryLoader(d.RootDirectory);
        await facade.UserInterface.SetMediaDirectoryLoader(p);

        return true;
    }


    /// <summary>
    /// This value is passed to the UI component as Args.SupportsInteractiveAutoSelect.
    /// </summary>
    protected override bool SupportsInteractiveAutoSelect()
    {
        return true;
    }
}
