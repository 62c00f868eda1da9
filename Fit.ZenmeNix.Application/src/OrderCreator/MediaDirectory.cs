/*
 * Describes a directory entry: the shared parent id, id and name, plus a consolidation flag and a
 * child count set by initializer.
 */
namespace Fit.ZenmeNix.Application.OrderCreator {
    public record class MediaDirectory : MediaEntry {
        public MediaDirectory(string ParentId, string Id, string Name) : base(ParentId, Id, Name) { }
        public bool IsConsolidated { get; init; }
        public int Children { get; init; }

        public void Deconstruct(out string ParentId, out string Id, out string Name) {
            ParentId = this.ParentId;
            Id = this.Id;
            Name = this.Name;
        }
    }
}
