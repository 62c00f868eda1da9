namespace Fit.Base.Utils;

public static class DirectoryUtils
{
    private static readonly object locker = new();

    /// <summary>
    /// The lock keeps callers in this process from creating the same folder together; an
    /// IOException is swallowed, so callers should not assume the folder exists afterwards.
    /// </summary>
    public static void EnsureExists(this DirectoryInfo directory)
    {
        try
        {
            lock (locker)
            {
                if (!Directory.Exists(directory.FullName))
                {
                    directory.Create();
                }
            }
        }
        catch (IOException)
        {
        }
    }

    public static bool Exists(this DirectoryInfo? directory)
    {
        // A null directory counts as missing rather than throwing.
        return directory != null && Directory.Exists(directory.FullName);
    }

    public static DirectoryInfo GetChildDirectory(this DirectoryInfo directory, string directoryName,
        bool createIfMissing = true)
    {
        // Path.Combine returns directoryName alone when it is rooted, so the child may lie outside
        // this directory.
        var info = new DirectoryInfo(Path.Combine(directory.FullName, directoryName));
        if (createIfMissing)
        {
            info.EnsureExists();
        }

        return info;
    }

    public static FileInfo GetChildFile(this DirectoryInfo directory, string fileName)
    {
        return new FileInfo(Path.Combine(directory.FullName, fileName));
    }

    /// <summary>
    /// Returns a reference to a file in this directory with the same
    /// relative path (file name) as provided, save that an underscore
    /// and a number is appended to the file's name if the same name
    /// already exists in this directory. The underscore and number
    /// will be repeatedly incremented until a unique instance name is
    /// available.
    /// </summary>
    /// <param name="directory">The parent directory.</param>
    /// <param name="fileName">The file name (including extension, but not directories).</param>
    /// <returns>A reference to a unique file within the specified directory.</returns>
    public static FileInfo GetUniqueChildFile(this DirectoryInfo directory, string fileName)
    {
        var file = new FileInfo(Path.Combine(directory.FullName, fileName));
        if (!file.Exists) return file;

        var count = 1;
        var extension = Path.GetExtension(fileName);
        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);

        do
        {
            // For "report.xlsx" this tries "report_1.xlsx", then "report_2.xlsx", and so on; the
            // name is only checked, not reserved, so another writer may take it first.
            var uniqueFileName = $"{fileNameWithoutExtension}_{count}{extension}";
            file = new FileInfo(Path.Combine(directory.FullName, uniqueFileName));
            count++;
        } while (file.Exists);

        return file;
    }

    public static void SafeDelete(this DirectoryInfo directory)
    {
        try
        {
            // A first plain recursive delete; any failure falls through to the retry.
            if (directory.Exists()) directory.Delete(true);
        }
        catch
        {
            try
            {
                foreach (var item in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    // Clears read-only and similar attributes that can block deletion, then tries
                    // again; a second failure is silently ignored.
                    item.Attributes = FileAttributes.Normal;
                }

                directory.Delete(true);
            }
            catch
            {
            }
        }
    }
}
