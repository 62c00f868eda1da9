using Fit.Base;
using Fit.Base.Abstractions;
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class SelectMediaSourceStep : SelectTileStep
    {
        /// <summary>
        /// This is an iterator, so the settings and folders are read each time the tiles are
        /// enumerated, not when the method is called.
        /// </summary>
        protected override IEnumerable<Tile> GetTiles(AppFacade facade)
        {            
            // Each kind of source gets its tile only when its setting is on, and the tiles come in
            // the order written here.
            if (facade.Settings.DisplayRemovableDevice)
            {
                yield return new Tile(new TranslationRequest("MediaSource.USB.Name"), new RemovableDeviceMediaSource()) { SvgProvider = GetSvgProvider(facade, "Usb") };
            }
            if (facade.Settings.DisplaySelectDirectory)
            {
                yield return new Tile(new TranslationRequest("MediaSource.SelectDirectory.Name"), new SelectDirectoryMediaSource(facade)) { SvgProvider = GetSvgProvider(facade, "Folder") };
            }
            if (facade.Settings.DisplaySelectFiles)
            {
                yield return new Tile(new TranslationRequest("MediaSource.DragAndDrop.Name"), new DragAndDropMediaSource(facade)) { SvgProvider = GetSvgProvider(facade, "DragAndDrop") };
            }
            if (facade.Settings.DisplayCommonDirectories)
            {
                // A folder the machine lacks resolves to an empty path and gets no tile.
                var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                if (desktop.HasContent()) yield return new Tile("Desktop", new DirectoryMediaSource(new System.IO.DirectoryInfo(desktop))) { SvgProvider = GetSvgProvider(facade, "Folder") };
                if (myPictures.HasContent()) yield return new Tile("My Pictures", new DirectoryMediaSource(new System.IO.DirectoryInfo(myPictures))) { SvgProvider = GetSvgProvider(facade, "Folder") };
            }
            // Empty custom directory settings are dropped before a DirectoryInfo is built,
            // directories that do not exist get no tile, and each tile is labelled with the
            // folder's own name.
            foreach (string customDirectory in new string[] { facade.Settings.CustomDirectory1, facade.Settings.CustomDirectory2 }.Where(x => x.HasContent()))
            {
                var directory = new System.IO.DirectoryInfo(customDirectory);
                if (directory.Exists)
                {
                    yield return new Tile(directory.Name, new DirectoryMediaSource(directory)) { SvgProvider = GetSvgProvider(facade, "Folder") };
                }
            }
        }

        protected override async Task<bool> SelectTile(AppFacade facade, object argument)
        {
            // The argument is the MediaSource attached to the tile in GetTiles; returning true
            // accepts the selection.
            MediaSource mediaSource = (MediaSource)argument;
            await facade.UserInterface.SetMediaSource(mediaSource);
            return true;
        }

        protected override bool SupportsInteractiveAutoSelect()
        {
            return true;
        }

        private ISvgProvider GetSvgProvider(AppFacade facade, string name)
        {
            // Looks for MediaSources/<name> with a .png extension under the images directory; when
            // that file is missing, the method returns a null provider.
            var svgFile = facade.FileSystem.ImagesDirectory.GetChildDirectory("MediaSources", false).GetChildFile(name).WithChangedExtension(".png");
            if (svgFile.Exists)
            {
                // The single file is registered under key 0.
                return new FileInfoSvgProvider(new Dictionary<int, System.IO.FileInfo>() { { 0, svgFile } });
            }
            else
            {
                return null;
            }
        }
    }
}
