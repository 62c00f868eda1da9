/*
 * Common base for loaders of media tree nodes: each gets a generated Id at construction, which
 * callers may overwrite, plus ParentId, Position and its own AsyncLock.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain;
using Fit.Flazor;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public abstract class MediaEntryLoader
    {
        public abstract string Name { get; }

        public string? ParentId { get; set; }

        public int Position { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public AsyncLock Locker { get; } = new AsyncLock();
    }
}
