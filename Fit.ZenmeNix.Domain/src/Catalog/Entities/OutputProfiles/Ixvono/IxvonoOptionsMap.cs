/*
 * Holds the typed option values that OutputProfile.MapOptions yields for a page. The envelope
 * processor reads the Id of Model, MediaClass, MediaSize and OvercoatFinish to pick a printer.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono
{
    public class IxvonoOptionsMap
    {
        public IxvonoCreaseLines CreaseLines { get; set; }
        public IxvonoDuplexFlipMode DuplexFlipMode { get; set; }
        public IxvonoMediaSize InstalledMediaSize { get; set; }
        public IxvonoMediaClass MediaClass { get; set; }
        public IxvonoMediaSize MediaSize { get; set; }
        public IxvonoModel Model { get; set; }
        public IxvonoOvercoatFinish OvercoatFinish { get; set; }
        public IxvonoPrintSides PrintSides { get; set; }
        public IxvonoResolution Resolution { get; set; }
    }
}
