/*
 * Exposes a context's database handle and data folder, plus a default Orders subfolder derived
 * from that data folder.
 */
using Fit.Base.Utils;
using LiteDB;
using System.IO;

namespace Fit.ZenmeNix.Data
{
    public interface IDatabaseContext
    {
        ILiteDatabase Database { get; }

        DirectoryInfo DataDirectory { get; }

        /// <summary>
        ///     ๅทฅๅ•ๆ•ฐๆฎๅบ
        /// </summary>
        public DirectoryInfo OrdersDirectory => DataDirectory.GetChildDirectory("Orders", true);
    }
}
