/*
 * Extension helpers on FileInfo for JSON round trips, hashing file contents, probing for locks,
 * deleting while ignoring errors, and deriving sibling paths. Reads and writes handle the whole
 * file at once, while hashing streams the file into HashUtils.
 */
using System.Text.Json;

namespace Fit.Base.Utils;

public static class FileUtils
{
    public static T DeserializeFromJson<T>(this FileInfo file) where T : new()
    {
        var content = File.ReadAllText(file.FullName);
        var objectToReturn = JsonSerializer.Deserialize<T>(content);

        // A JSON literal null deserializes to null and is turned into InvalidOperationException,
        // so callers never receive null.
        return objectToReturn == null ? throw new InvalidOperationException() : objectToReturn;
    }

    public static HashResult Hash(this FileInfo file, HashMethod method)
    {
        using var stream = File.OpenRead(file.FullName);
        return HashUtils.HashStream(stream, method);
    }

    public static bool IsLocked(this FileInfo file)
    {
        FileStream? stream = null;
        try
        {
            // The file counts as locked when an exclusive read-write open fails with an access or
            // IO error. A successful open is closed right away in finally.
            stream = File.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
        catch (IOException)
        {
            return true;
        }
        finally
        {
            stream?.Close();
        }

        return false;
    }

    public static string NameWithoutExtension(this FileInfo file)
    {
        return Path.GetFileNameWithoutExtension(file.Name);
    }

    public static void SafeDelete(this FileInfo file)
    {
        try
        {
            if (file.SafeExists())
            {
                // Clearing the attributes first lets read-only files be deleted, and any failure
                // is swallowed.
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }
        }
        catch
        {
        }
    }

    public static bool SafeExists(this FileInfo file)
    {
        return File.Exists(file.FullName);
    }

    public static StagedFile Stage(this FileInfo file)
    {
        return new StagedFile(file);
    }

    public static FileInfo WithChangedExtension(this FileInfo file, string extension)
    {
        return new FileInfo(Path.ChangeExtension(file.FullName, extension));
    }

    public static FileInfo WithChangedName(this FileInfo file, string name)
    {
        // Keeps the directory and the extension, so dir/b.txt with "c" gives dir/c.txt. The name
        // passed in should exclude the extension.
        return new FileInfo(Path.Combine(file.DirectoryName ?? string.Empty, name + file.Extension));
    }

    public static void WriteObjectAsJson(this FileInfo file, object value, JsonSerializerOptions? options = null)
    {
        string jsonString = JsonSerializer.Serialize(value, options);
        File.WriteAllText(file.FullName, jsonString);
    }
}
