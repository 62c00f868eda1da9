/*
 * Base for file-selection controllers. Subclasses supply the selectable photos and the select-all
 * and unselect-all actions. Shared helpers count selections, skip directories and build directory
 * entries whose toggle changes into that directory.
 */
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Application.OrderCreator;

public abstract class SelectFilesController
{
    public abstract bool CanSelectAll();

    public bool AreAllSelected(State state)
    {
        // Directories are ignored, and a list with no files counts as not all selected.
        return GetSelectableFiles(state).Where(x => !x.IsDirectory).Use(x => x.Any() && x.All(a => a.IsSelected));
    }

    public abstract IEnumerable<Photo> GetSelectableFiles(State state);

    public int CountSelectedFiles(State state)
    {
        // Unlike AreAllSelected, this also counts selected directory entries.
        return GetSelectableFiles(state).Count(x => x.IsSelected);
    }

    public IEnumerable<Photo> GetSlideshowFiles(State state)
    {
        foreach (var i in GetSelectableFiles(state))
            if (!i.IsDirectory)
                yield return i;
    }

    public abstract Task OnSelectAll(AppFacade facade);

    public abstract Task OnUnselectAll(AppFacade facade);

    protected static Photo GetMediaDirectoryPhoto(MediaDirectory mediaDirectory)
    {
        return new Photo
        {
            IsDirectory = true,
            Id = mediaDirectory.Id,
            Name = mediaDirectory.Name,
            OnToggle = facade => facade.OrderCreator.ChangeDirectory(mediaDirectory.Id)
        };
    }
}
