/*
 * Gives each instance its own randomly named folder under a shared root and deletes that folder on
 * Dispose. The root is the static TemporaryDirectory. If it is unset, the first instance fills it
 * with a random folder under the system temp path, and later instances reuse that root.
 */
namespace Fit.Base.Utils;

public class TemporaryContext : IDisposable
{
    public static DirectoryInfo TemporaryDirectory { get; set; }


    private readonly DirectoryInfo currentDirectory;

    private Lazy<DirectoryInfo> defaultTemporaryDirectory = new(() => 
        new DirectoryInfo(Path.GetTempPath()).GetChildDirectory(Path.GetRandomFileName(), true));


    public TemporaryContext()
    {
        if(TemporaryDirectory is null)
        {
            TemporaryDirectory = defaultTemporaryDirectory.Value;
        }

        currentDirectory = TemporaryDirectory.GetChildDirectory(Path.GetRandomFileName(), true);
    }

    public void Dispose()
    {
        currentDirectory.SafeDelete();
    }

    public DirectoryInfo GetDirectory(string name = null)
    {
        // The name is only a prefix: "img" yields "img" followed by a random file name.
        name = (name ?? string.Empty) + Path.GetRandomFileName();
        return currentDirectory.GetChildDirectory(name, true);
    }

    public FileInfo GetFile(string name = null)
    {
        name ??= Path.GetRandomFileName();
        return currentDirectory.GetUniqueChildFile(name);
    }
}
