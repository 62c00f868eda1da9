/*
 * Lets a caller edit a .tmp copy beside a file, then either move it over the original with Commit
 * or delete it with Rollback. For "photo.xml" the copy is "photo.tmp". Any stale copy is deleted
 * first, and a missing source leaves no copy until the caller writes one. Disposing after Commit
 * has nothing to delete because the move consumed the copy.
 */
namespace Fit.Base.Utils
{
    public class StagedFile : IDisposable
    {
        private readonly FileInfo sourceFile;
        private readonly FileInfo stagedFile;

        public StagedFile(FileInfo sourceFile)
        {
            ArgumentNullException.ThrowIfNull(sourceFile, nameof(sourceFile));

            this.sourceFile = sourceFile;

            stagedFile = new FileInfo(Path.ChangeExtension(sourceFile.FullName, ".tmp"));
            stagedFile.SafeDelete();

            if (sourceFile.Exists)
            {
                File.Copy(this.sourceFile.FullName, stagedFile.FullName, true);
            }
        }

        public FileInfo Staged => stagedFile;

        public void Commit()
        {
            if (stagedFile.Exists)
            {
                File.Move(stagedFile.FullName, sourceFile.FullName, true);
            }
        }

        public void Dispose() => Rollback();

        public void Rollback()
        {
            stagedFile.SafeDelete();
        }
    }
}
