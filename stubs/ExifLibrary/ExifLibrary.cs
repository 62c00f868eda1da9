// Stand-in for the ExifLibNet package (namespace ExifLibrary), which no registry here serves: the
// members that Fit.ZenmeNix.Application's MediaFileLoader calls (ImageFile.FromFile, Properties.Get, Thumbnail) and the
// two tags it reads. The file's metadata is read (without decoding pixels) by Magick.NET, and the
// values come from its EXIF profile.
using System.Globalization;
using ImageMagick;
using MagickExifTag = ImageMagick.ExifTag;

namespace ExifLibrary
{
    /// <summary>The EXIF tags the callers read.</summary>
    public enum ExifTag
    {
        Orientation,
        DateTimeDigitized
    }

    /// <summary>One EXIF value: Value is the raw value as stored (Orientation: a ushort).</summary>
    public class ExifProperty
    {
        public ExifProperty(ExifTag tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public ExifTag Tag { get; }

        public object Value { get; }
    }

    /// <summary>An EXIF date and time ("yyyy:MM:dd HH:mm:ss").</summary>
    public class ExifDateTime : ExifProperty
    {
        public ExifDateTime(ExifTag tag, DateTime value) : base(tag, value)
        {
        }

        public new DateTime Value => (DateTime)base.Value;

        public static explicit operator DateTime(ExifDateTime property) => property.Value;
    }

    /// <summary>The EXIF values of one file; Get returns null for a tag the file lacks.</summary>
    public class ExifPropertyCollection
    {
        private readonly IExifProfile profile;

        internal ExifPropertyCollection(IExifProfile profile)
        {
            this.profile = profile;
        }

        public ExifProperty Get(ExifTag tag)
        {
            if (profile == null) { return null; }

            switch (tag)
            {
                case ExifTag.Orientation:
                    var orientation = profile.GetValue(MagickExifTag.Orientation);
                    return orientation == null ? null : new ExifProperty(tag, orientation.Value);

                case ExifTag.DateTimeDigitized:
                    var text = profile.GetValue(MagickExifTag.DateTimeDigitized)?.Value?.Trim('\0', ' ');
                    return DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        ? new ExifDateTime(tag, date)
                        : null;

                default:
                    return null;
            }
        }

        public T Get<T>(ExifTag tag) where T : ExifProperty => Get(tag) as T;
    }

    /// <summary>An image file's EXIF data.</summary>
    public class ImageFile
    {
        private readonly IExifProfile profile;

        private ImageFile(IExifProfile profile)
        {
            this.profile = profile;
            Properties = new ExifPropertyCollection(profile);
        }

        public ExifPropertyCollection Properties { get; }

        /// <summary>The embedded preview as an encoded image, or null when the file has none.</summary>
        public byte[] Thumbnail
        {
            get
            {
                using var thumbnail = profile?.CreateThumbnail();
                return thumbnail?.ToByteArray();
            }
        }

        public static ImageFile FromFile(string fileName)
        {
            using var image = new MagickImage();
            image.Ping(fileName);
            return new ImageFile(image.GetExifProfile());
        }
    }
}
