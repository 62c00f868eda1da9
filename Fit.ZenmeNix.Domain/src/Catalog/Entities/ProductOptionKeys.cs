/*
 * Defines the string keys that name product options, one const per key whose value is the exact
 * text of its name. Keys fall into prefixed families such as Calendar, Content, PageNumber,
 * PassportPhoto and PhotoBook, with standalone keys between them. Being const, each value is
 * copied into calling code at compile time, so changing one requires rebuilding every assembly
 * that uses it.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities
{
    /// <summary>
    /// Static and made only of constants, so it has no instances and no state; all values here are
    /// distinct strings.
    /// </summary>
    public static class ProductOptionKeys
    {
        /// <summary>
        /// Default string equality is ordinal and case-sensitive, so a key spelled
        /// "backgroundgroup" would not equal this one.
        /// </summary>
        public const string BackgroundGroup = "BackgroundGroup";
        public const string CalendarMonthLayout = "CalendarMonthLayout";
        public const string CalendarMonthStyle = "CalendarMonthStyle";
        public const string CalendarType = "CalendarType";
        public const string CalendarLocale = "CalendarLocale";
        public const string CalendarInitialMonth = "CalendarInitialMonth";
        public const string CalendarInitialYear = "CalendarInitialYear";
        public const string CalendarPublicHolidays = "CalendarPublicHolidays";
        public const string CardOpeningMode = "CardOpeningMode";
        public const string CardType = "CardType";
        public const string Clipart = "Clipart";
        /// <summary>
        /// ContentBackground, SheetBackground below and Clipart above share their text with the
        /// same-named FlexyPageItemKnownType members, so calling ToString on those members yields
        /// these exact keys.
        /// </summary>
        public const string ContentBackground = "ContentBackground";
        public const string ContentFormat = "ContentFormat";
        public const string ContentHorizontalAlignment = "ContentHorizontalAlignment";
        public const string ContentOrientation = "ContentOrientation";
        public const string ContentVerticalAlignment = "ContentVerticalAlignment";
        /// <summary>
        /// Same text as the IXVONO OptionKeys.CreaseLines. DuplexFlipMode and PrintSides below also
        /// match their IXVONO keys.
        /// </summary>
        public const string CreaseLines = "CreaseLines";
        public const string DuplexFlipMode = "DuplexFlipMode";
        /// <summary>
        /// Format and Orientation have no prefix, unlike ContentFormat and ContentOrientation
        /// above, so each pair is two different keys.
        /// </summary>
        public const string Format = "Format";
        public const string Frame = "Frame";
        public const string GenericPageLayout = "GenericPageLayout";
        public const string ImageStretch = "ImageStretch";
        public const string NumberOfPages = "NumberOfPages";
        public const string Orientation = "Orientation";
        public const string PageLayout = "PageLayout";
        /// <summary>
        /// The PageNumber keys split page numbering into colors, font, bold, italic, height, margin
        /// and a yes/no switch, each under its own key.
        /// </summary>
        public const string PageNumberBackgroundColor = "PageNumberBackgroundColor";
        public const string PageNumberBold = "PageNumberBold";
        public const string PageNumberFont = "PageNumberFont";
        public const string PageNumberForegroundColor = "PageNumberForegroundColor";
        public const string PageNumberHeight = "PageNumberHeight";
        public const string PageNumberItalic = "PageNumberItalic";
        public const string PageNumberMargin = "PageNumberMargin";
        public const string PageNumberYesNo = "PageNumberYesNo";
        public const string PaperFinish = "PaperFinish";
        public const string PaperType = "PaperType";
        /// <summary>
        /// The PassportPhoto and PhotoBook keys carry their product name as a prefix, keeping them
        /// apart from general keys such as Format or Orientation.
        /// </summary>
        public const string PassportPhotoCountry = "PassportPhotoCountry";
        public const string PassportPhotoData = "PassportPhotoData";
        public const string PassportPhotoDocument = "PassportPhotoDocument";
        public const string PhotoBookBindingMaterial = "PhotoBookBindingMaterial";
        public const string PhotoBookBindingMethod = "PhotoBookBindingMethod";
        public const string PhotoBookBindingType = "PhotoBookBindingType";
        public const string PhotoBookCoverType = "PhotoBookCoverType";
        public const string PhotoBookDustJacket = "PhotoBookDustJacket";
        public const string PhotoBookEndsheets = "PhotoBookEndsheets";
        public const string PhotoBookEndsheetsColor = "PhotoBookEndsheetsColor";
        public const string PhotoBookPageRange = "PhotoBookPageRange";
        public const string PhotoBookTitle = "PhotoBookTitle";
        /// <summary>
        /// The IXVONO keys for installed media size, model and resolution have no Printer prefix, so
        /// these three strings differ from them.
        /// </summary>
        public const string PrinterInstalledMediaSize = "PrinterInstalledMediaSize";
        public const string PrinterModel = "PrinterModel";
        public const string PrintResolution = "PrintResolution";
        public const string PrintSides = "PrintSides";
        public const string SheetBackground = "SheetBackground";
        public const string SheetPadding = "SheetPadding";
        public const string Theme = "Theme";
    }
}
