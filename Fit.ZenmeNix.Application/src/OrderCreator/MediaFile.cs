/*
 * Describes one media file and its renditions, where Files maps a box size to the file holding
 * that rendition. An empty map marks the entry as still loading. DoCorrelation reads a source
 * image with ImageMagick and writes back any rendition file that is missing.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using ImageMagick;

namespace Fit.ZenmeNix.Application.OrderCreator {
    public record class MediaFile : MediaEntry {

        public MediaFile(string ParentId, string Id, string Name, string SortableName) : base(ParentId, Id, Name) {
            this.SortableName = SortableName;
            // Starts with no renditions, so a new entry reports IsLoading until Files is replaced.
            Files = ImmutableDictionary<int, FileInfo>.Empty;
        }
        public string SortableName { get; init; }
        public string? OriginalFileName { get; init; }
        public override string DisplayName => OriginalFileName ?? Name;
        public FileInfo? OriginalFile { get; init; }
        public bool IsLoading => Files.Count == 0;
        public ImmutableDictionary<int, FileInfo> Files { get; init; }
        public uint Width { get; init; }
        public uint Height { get; init; }
        public DateTime CreationTime { get; init; }
        public Exception? LoadingException { get; init; }
        public string? LocalFileExtension { get; init; }
        public DateTime? TakenDate { get; init; }
        public int RotationAngle { get; init; }
        public int Version { get; init; }

        public bool HasInformation => Width != 0;
        public bool HasError => LoadingException != null;

        /// <summary>
        /// Writes again each rendition in Files whose file is gone, shrunk to its size from the
        /// original file, or without one from the largest rendition still there.
        /// </summary>
        public async Task DoCorrelation() {
            // Uses the original file if it exists, otherwise the existing rendition with the
            // largest key; with keys 200 and 1000 both present, 1000 is picked. With neither,
            // nothing can be rebuilt.
            var source = OriginalFile is { Exists: true } ? OriginalFile : Files.Where(x => x.Value.Exists).OrderByDescending(x => x.Key).Select(x => x.Value).FirstOrDefault();
            if (source == null) return;

            using var image = new MagickImage();
            await image.ReadAsync(source);
            // Converts to sRGB, turns the pixels to match the EXIF orientation and strips profiles
            // and metadata before any rendition is written.
            image.TransformColorSpace(ColorProfile.SRGB);
            image.AutoOrient();
            image.Strip();

            // Largest first, so each copy is shrunk from the one before it.
            foreach (var pair in Files.Where(x => !x.Value.Exists).OrderByDescending(x => x.Key)) {
                // Fits the image inside a Key-by-Key box and keeps the aspect ratio, so a
                // 4000x3000 source with key 1000 becomes 1000x750.
                image.Thumbnail((uint)pair.Key, (uint)pair.Key);
                await image.WriteAsync(pair.Value);
            }
        }

        public void Deconstruct(out string ParentId, out string Id, out string Name, out string SortableName) {
            ParentId = this.ParentId;
            Id = this.Id;
            Name = this.Name;
            SortableName = this.SortableName;
        }
    }
}
