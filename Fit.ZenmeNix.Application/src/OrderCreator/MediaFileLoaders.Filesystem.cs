/*
 * Pipeline source backed directly by a file on disk: the same FileInfo is read by every step and
 * copied by Store.
 */
using System.IO;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public class FileSystemMediaFileLoader : MediaFileLoader
    {
        private readonly FileInfo fileInfo;

        public FileSystemMediaFileLoader(DirectoryInfo orderDirectory, FileInfo fileInfo) : base(orderDirectory, fileInfo.Name)
        {
            this.fileInfo = fileInfo;
        }

        public override string Name => fileInfo.Name;

        /// <summary>
        /// The full path, so sorting groups files by their folders.
        /// </summary>
        public override string SortableName => fileInfo.FullName;

        protected override Task DoStore(FileInfo file)
        {
            fileInfo.CopyTo(file.FullName);
            return Task.CompletedTask;
        }

        protected override FileInfo GetOriginalSourceFile() { return fileInfo; }
    }
}
