/*
 * File loader that reads its data from fileInfo, while its Name, the stored copy's extension and
 * the default SortableName come from the separately supplied fileName.
 */
using System.IO;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public class OrderMediaFileLoader : MediaFileLoader
    {
        private readonly FileInfo fileInfo;
        private readonly string   fileName;

        public OrderMediaFileLoader(DirectoryInfo orderDirectory, FileInfo fileInfo, string fileName) : base(orderDirectory, fileName)
        {
            this.fileInfo = fileInfo;
            this.fileName = fileName;
        }

        /// <summary>
        /// Returns the name passed by the caller, not fileInfo.Name.
        /// </summary>
        public override string Name => fileName;

        protected override Task DoStore(FileInfo file)
        {
            fileInfo.CopyTo(file.FullName);
            return Task.CompletedTask;
        }

        protected override FileInfo GetOriginalSourceFile() { return fileInfo; }
    }
}
