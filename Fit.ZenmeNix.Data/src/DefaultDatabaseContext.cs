/*
 * Opens a LiteDB database file named Database.db inside the given directory, checkpoints and
 * rebuilds it, then deletes any Database-backup.db beside it. It also switches the global BSON
 * mapper to store enums as integers, which affects every later mapping that uses that mapper.
 */
using Fit.Base.Utils;
using LiteDB;
using System.IO;

namespace Fit.ZenmeNix.Data
{
    public class DefaultDatabaseContext : IDatabaseContext
    {
        private readonly DirectoryInfo _dataDirectory;

        public DefaultDatabaseContext(DirectoryInfo dataDirectory)
        {
            _dataDirectory = dataDirectory;
            this.DataDirectory = _dataDirectory;
        }

        /// <summary>
        /// Null until Connect has run, so callers must connect before using it.
        /// </summary>
        public ILiteDatabase Database { get; private set; }

        public DirectoryInfo DataDirectory { get; }

        public void Connect()
        {
            FileInfo databaseFile = _dataDirectory.GetChildFile("Database.db");
            FileInfo backUpFile = _dataDirectory.GetChildFile("Database-backup.db");

            Database = new LiteDatabase(databaseFile.FullName);
            // WAL ๆ—ฅๅฟ—
            Database.Checkpoint();
            // ๆ•ฐๆฎๅบ้‡ๅปบ
            Database.Rebuild();
            // ๆธ…้™คๅค‡ไปฝๆ•ฐๆฎๅบ
            backUpFile.SafeDelete();

            // ไฟๅญ˜ๆžšไธพไธบๆ•ฐๅญ—
            BsonMapper.Global.EnumAsInteger = true;
        }
    }
}
