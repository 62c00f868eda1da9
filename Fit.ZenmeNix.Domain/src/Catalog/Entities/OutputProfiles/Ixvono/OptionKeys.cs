/*
 * Holds the string keys that name IXVONO printer properties; each value equals its constant's
 * name, and being const the text is copied into callers at compile time.
 */
using Fit.ZenmeNix.Domain.Helper;
using Fit.ZenmeNix.Domain.Helper.WBase;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono
{
    /// <summary>
    /// Describes IXVONO printer properties
    /// </summary>
    public static class OptionKeys
    {
        public const string CreaseLines = "CreaseLines";
        public const string Model = "Model";
        public const string DuplexFlipMode = "DuplexFlipMode";
        public const string OvercoatFinish = "OvercoatFinish";
        public const string PrintSides = "PrintSides";
        public const string Resolution = "Resolution";
        public const string MediaClass = "MediaClass";
        public const string InstalledMediaSize = "InstalledMediaSize";
        /// <summary>
        /// Distinct from InstalledMediaSize above; the two are separate strings and never match
        /// each other.
        /// </summary>
        public const string MediaSize = "MediaSize";
    }
}
