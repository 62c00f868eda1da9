/*
 * Exposes a directory on disk as a tree of media loaders. GetChildren returns an empty list when
 * the directory can't be listed. Otherwise it wraps each file accepted by the context's
 * AcceptFileName predicate in a FileSystemMediaFileLoader, and each subdirectory in a new
 * FileSystemMediaDirectoryLoader. Every child gets this loader's Id as its ParentId, so callers
 * can rebuild the hierarchy.
 */
using Fit.Base;

namespace Fit.ZenmeNix.Application.OrderCreator;

using Fit.Base.Comparers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

public class FileSystemMediaDirectoryLoader : MediaDirectoryLoader
{
    private DirectoryInfo _directory;

    public FileSystemMediaDirectoryLoader(DirectoryInfo directory)
    {
        _directory = directory;
    }

    public override string Name
    {
        get { return _directory.Name; }
    }

    public override List<MediaEntryLoader> GetChildren(GetChildrenContext context)
    {
        List<MediaEntryLoader> children = [];

        // This listing is only a probe: if access is denied, the caller gets an empty list instead
        // of an exception.
        try
        {
            _directory.GetFileSystemInfos();
        }
        catch (UnauthorizedAccessException)
        {
            return children;
        }

        // Entries are ordered by name with NaturalOrderComparer. Files pass through the name
        // filter, but subdirectories are added without one.
        foreach (FileSystemInfo f in _directory.GetFileSystemInfos().OrderBy(x => x.Name, new NaturalOrderComparer()))
        {
            if (f is FileInfo file)
            {
                if (context.AcceptFileName(file.Name))
                    children.Add(new FileSystemMediaFileLoader(context.OrderDirectory, file) { ParentId = this.Id });
            }
            else if (f is DirectoryInfo dir)
                children.Add(new FileSystemMediaDirectoryLoader(dir) { ParentId = this.Id });
        }

        return children;
    }
}

public class GetChildrenContext
{
    /// <summary>
    /// Both default predicates accept every name, so a context that sets neither lets everything
    /// through.
    /// </summary>
    public Predicate<string> AcceptFileName { get; init; } = fileName => true;

    public Predicate<string> AcceptMediaDeviceDirectoryName { get; init; } = directoryName => true;

    public CancellationToken CancellationToken { get; init; }

    public DirectoryInfo OrderDirectory { get; init; }

    public IProgress<float> Progress { get; init; }
}

public abstract class MediaDirectoryLoader : MediaEntryLoader
{
    public abstract List<MediaEntryLoader> GetChildren(GetChildrenContext context);
}
