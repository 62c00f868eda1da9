/*
 * Directory node of the order media tree whose children come from a prepared list of files rather
 * than from scanning the directory, which supplies only the Name.
 */
using System.Collections.Generic;
using System.IO;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public class OrderMediaDirectoryLoader : MediaDirectoryLoader
    {
        private readonly DirectoryInfo directory;
        private readonly List<(string uniqueName, FileInfo fileInfo, string relativeName)> files;

        public OrderMediaDirectoryLoader(DirectoryInfo directory, List<(string uniqueName, FileInfo fileInfo, string relativeName)> files)
        {
            this.directory = directory;
            this.files = files;
        }

        public override string Name => directory.Name;

        /// <summary>
        /// Creates fresh loaders on every call, each with an empty step history, parented to this
        /// Id and taking uniqueName as its Id; because output files are named by Id, two entries
        /// with the same uniqueName would share files.
        /// </summary>
        public override List<MediaEntryLoader> GetChildren(GetChildrenContext context)
        {
            var mediaChilds = new List<MediaEntryLoader>();

            foreach (var file in files)
            {
                mediaChilds.Add(new OrderMediaFileLoader(context.OrderDirectory, file.fileInfo, file.relativeName) { ParentId = Id, Id = file.uniqueName });
            }

            return mediaChilds;
        }
    }
}
