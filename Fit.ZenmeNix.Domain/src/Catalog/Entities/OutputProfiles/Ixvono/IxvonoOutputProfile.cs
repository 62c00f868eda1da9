/*
 * Describes an Ixvono printer output profile to the catalog: it lists the option values products
 * may use, turns a chosen set of options into sheet geometry, and reports connected printers with
 * their status. Both rule methods build a PossibleOptions map from option name to allowed values.
 * The offline one fixes a single model and installed media, while the online one reads each
 * printer from IxvonoService. AddOptions fills the option catalog from IxvonoSystemOptions, and
 * GetSheetByOptions maps a selection back through MapOptions and asks the same options object for
 * sheet details.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing.Ixvono;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono
{
    /// <summary>
    /// The fields are set by initializers, which run before the base constructor calls AddOptions.
    /// </summary>
    public class IxvonoOutputProfile(IxvonoService ixvonoService, IxvonoSystemOptions options) : OutputProfile
    {
        private IxvonoService _ixvonoService = ixvonoService;
        private IxvonoSystemOptions _options = options;

        /// <summary>
        /// Returns one rule set for use when no printer is queried, pinned to model DS820DX with
        /// CSP_8x12 installed. Only the media sizes and overcoat finishes come from configuration,
        /// so other models never appear here.
        /// </summary>
        public override List<PossibleOptions> GetOfflinePrintRules()
        {
            List<PossibleOptions> btyRulesArray = new();
            PossibleOptions json = [];
            json["Model"] = ["DS820DX"];
            json["InstalledMediaSize"] = ["CSP_8x12"];
            json["MediaClass"] = ["Normal"];
            // Keeps only the first tuple element of each supported size that
            // GetSupportedMediaSizes returns for that model and installed media pair.
            json["MediaSize"] = _options.GetSupportedMediaSizes("DS820DX", "CSP_8x12").Select(x => x.Item1).ToList();
            json["PrintSides"] = ["Simplex", "Duplex"];
            json["OvercoatFinish"] = _options.OvercoatFinishes.Select(x => x.Id).ToList();
            json["Resolution"] = ["300", "600"];
            json["DuplexFlipMode"] = ["Auto", "VA", "HA"];
            btyRulesArray.Add(json);
            return btyRulesArray;
        }

        /// <summary>
        /// Builds one OutputProfilePrinter per printer that the service reports. Each printer
        /// carries its own single-entry rule list, drawn from what that device says it supports.
        /// </summary>
        public override List<OutputProfilePrinter> GetOnlinePrinters()
        {
            List<OutputProfilePrinter> printers = [];
            foreach (IxvonoPrinter printer in this._ixvonoService.GetPrinters())
            {
                // Every reported printer model must match an entry in _options.Models, compared
                // case-insensitively, or First throws and the whole listing fails, since nothing
                // here catches it.
                bool isDuplexPrinter = _options.Models.First(x => x.Id.SafeEquals(printer.Model, StringComparison.OrdinalIgnoreCase)).Duplex;
                List<PossibleOptions> btyRulesArray = [];
                PossibleOptions json = [];
                json["Model"] = [printer.Model];
                json["InstalledMediaSize"] = [printer.MediaSize];
                json["MediaClass"] = [printer.MediaClass];
                json["MediaSize"] = printer.GetSupportedMediaSizes();
                // Duplex is offered only when the configured model has its Duplex flag set, the
                // same rule the Model options apply in AddOptions.
                json["PrintSides"] = isDuplexPrinter ? ["Simplex", "Duplex"] : ["Simplex"];
                json["OvercoatFinish"] = printer.GetSupportedOvercoatFinishes();
                json["Resolution"] = ["300", "600"];
                json["DuplexFlipMode"] = ["Auto", "VA", "HA"];
                btyRulesArray.Add(json);

                IxvonoSystemOptions.Status status = printer.GetStatus();
                IxvonoSystemOptions.ExtensionStatus extensionStatus = printer.GetExtensionStatus();

                // Id joins the profile id and serial, so profile "P1" with serial "S9" gives
                // "P1/S9". Media and MediaInInches fall back to the raw printer.MediaSize when no
                // configured size matches or its format is null. Any activity other than Printing
                // or Error is reported as Idle.
                printers.Add(new OutputProfilePrinter()
                {
                    Id = this.Id + "/" + printer.SerialNo,
                    Media = _options.MediaSizes.FirstOrDefault(x => x.Id.SafeEquals(printer.MediaSize, StringComparison.OrdinalIgnoreCase))?.ProductFormat ?? printer.MediaSize,
                    MediaInInches = _options.MediaSizes.FirstOrDefault(x => x.Id.SafeEquals(printer.MediaSize, StringComparison.OrdinalIgnoreCase))?.ProductFormatInInches ?? printer.MediaSize,
                    Model = printer.Model,
                    Manufacturer = "IXVONO",
                    Rules = btyRulesArray,
                    OutputProfileId = this.Id,
                    RemainingPaper = printer.MediaCounter.ToString(),
                    SerialNumber = printer.SerialNo,
                    Status = status.Activity switch
                    {
                        IxvonoSystemOptions.StatusActivity.Printing => OutputProfilePrinterStatus.Printing,
                        IxvonoSystemOptions.StatusActivity.Error => OutputProfilePrinterStatus.Error,
                        _ => OutputProfilePrinterStatus.Idle,
                    },
                    StatusCode = status.Code,
                    StatusDescription = status.Description,
                    ExtensionStatusValue = extensionStatus.Value,
                    ExtensionStatusDescription = extensionStatus.Description,
                    FirmwareVersion = printer.FirmwVersion,
                    MediaLotNo = printer.MediaLotNo
                });
            }
            return printers;
        }

        /// <summary>
        /// The processor is taken from the container, so IxvonoOrderEnvelopeProcessor has to be
        /// registered there or this call throws.
        /// </summary>
        public override OrderEnvelopeProcessor GetOrderEnvelopeProcessor(IServiceProvider sp)
        {
            return sp.GetRequiredService<IxvonoOrderEnvelopeProcessor>();
        }

        /// <summary>
        /// Returns null for an empty selection, a missing model or media size, no matching sheet
        /// details, or any exception. Callers therefore cannot tell a failure from a non-match.
        /// </summary>
        public override OutputProfileSheet GetSheetByOptions(SelectedOptions outputProfileOptions)
        {
            try
            {
                if (outputProfileOptions.IsNullOrEmpty()) return null;

                // MapOptions turns the chosen string values into the typed option objects that
                // AddOptions registered.
                var options = MapOptions<IxvonoOptionsMap>(outputProfileOptions);

                if (options.Model == null || options.MediaSize == null)
                {
                    return null;
                }

                // Resolution is dereferenced without a check, so a missing resolution throws and
                // ends in the catch below. A missing crease-line choice is passed on as null.
                var sheetDetails = this._options.GetSheetDetails(options.Model.Id, options.MediaSize.Id, options.Resolution.Dpi, options.CreaseLines?.Value);

                if (sheetDetails.HasValue)
                {
                    var (fixedSide, minLength, maxLength, dpiX, dpiY, creaseLines) = sheetDetails.Value;
                    // InstalledMediaSize is read without a null check; if it is absent, the
                    // exception is logged and null is returned.
                    var suggestedQuantityMultiply = this._options.GetSuggestedQuantityMultiply(options.Model.Id, options.MediaSize.Id, options.InstalledMediaSize.Id);

                    // Crease lines from the sheet details apply only to the variable side; the
                    // fixed side always gets an empty list.
                    var variableSideLines = creaseLines.ToList();

                    return new OutputProfileSheet
                    {
                        FixedSide = fixedSide,
                        MinLength = minLength,
                        MaxLength = maxLength,
                        DpiX = dpiX,
                        DpiY = dpiY,
                        FixedSideCreaseLines = new List<double>(),
                        VariableSideCreaseLines = variableSideLines,
                        SuggestedQuantityMultiply = suggestedQuantityMultiply
                    };
                }
            }
            catch (Exception ex)
            {
                // Logs the error and lets execution fall through to the final null return.
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
            }
            return null;
        }

        protected override void AddOptions()
        {
            // Replaces the crease-line collection, then adds a "DEFAULT" entry whose definition is
            // null.
            Options["CreaseLines"] = [];
            Options["CreaseLines"].Add("DEFAULT", new IxvonoCreaseLines("DEFAULT", null) { DefaultProductOptions = new PossibleOptions() { ["CreaseLines"] = ["DEFAULT"] } });
            // Range(10, 30) yields 30 entries, 10 through 39. For example, x = 12 gives id "12",
            // definition "12,0:0;2;2,0", and default CreaseLines "12".
            this.AddOptions("CreaseLines", Enumerable.Range(10, 30).Select(x => new IxvonoCreaseLines(x.ToString(), $"{x},0:0;2;2,0") { DefaultProductOptions = new PossibleOptions() { ["CreaseLines"] = [x.ToString()] } }));

            // Media sizes with a ProductFormat get default Format and PrintSides. Duplex is added
            // when any DuplexRules entry names that size with an exact, case-sensitive match.
            // Sizes without a format are added with no defaults.
            this.AddOptions("MediaSize", _options.MediaSizes.Select(x =>
            {
                if (x.ProductFormat.HasContent())
                {
                    if (_options.DuplexRules.Any(r => r.MediaSize == x.Id))
                    {
                        return new IxvonoMediaSize(x.Id)
                        {
                            DefaultProductOptions = new PossibleOptions
                            {
                                ["Format"] = [x.ProductFormat],
                                ["PrintSides"] = ["Simplex", "Duplex"],
                            }
                        };
                    }

                    return new IxvonoMediaSize(x.Id)
                    {
                        DefaultProductOptions = new PossibleOptions
                        {
                            ["Format"] = [x.ProductFormat],
                            ["PrintSides"] = ["Simplex"]
                        }
                    };
                }


                return new IxvonoMediaSize(x.Id);
            }));

            // Adds the media sizes that have a ProductFormat again, with the same defaults as
            // above.
            this.AddOptions("MediaSize", _options.MediaSizes.Where(x => x.ProductFormat.HasContent())
                .Select(x =>
                {
                    if (_options.DuplexRules.Any(r => r.MediaSize == x.Id))
                    {
                        return new IxvonoMediaSize(x.Id)
                        {
                            DefaultProductOptions = new PossibleOptions
                            {
                                ["Format"] = [x.ProductFormat],
                                ["PrintSides"] = ["Simplex", "Duplex"],
                            }
                        };
                    }

                    return new IxvonoMediaSize(x.Id)
                    {
                        DefaultProductOptions = new PossibleOptions
                        {
                            ["Format"] = [x.ProductFormat],
                            ["PrintSides"] = ["Simplex"]
                        }
                    };
                }));


            // The same configured sizes also serve as installed-media options, each carrying its
            // own id as PrinterInstalledMediaSize.
            this.AddOptions("InstalledMediaSize", _options.MediaSizes.Select(x => new IxvonoMediaSize(x.Id) { DefaultProductOptions = new PossibleOptions() { ["PrinterInstalledMediaSize"] = [x.Id] } }));

            // Each finish passes its ProductPaper value on as the product's PaperFinish.
            this.AddOptions("OvercoatFinish", _options.OvercoatFinishes.Select(x => new IxvonoOvercoatFinish(x.Id) { DefaultProductOptions = new PossibleOptions() { ["PaperFinish"] = [x.ProductPaper] } }));

            // A model sets PrinterModel, and its Duplex flag decides whether Duplex appears in
            // PrintSides.
            this.AddOptions("Model", _options.Models.Select(x => new IxvonoModel(x.Id) { DefaultProductOptions = new PossibleOptions() { ["PrinterModel"] = [x.Id], ["PrintSides"] = x.Duplex ? ["Simplex", "Duplex"] : ["Simplex"] } }));
            this.AddOptions("PrintSides", new IxvonoPrintSides[] {
                new IxvonoPrintSides("Simplex") { DefaultProductOptions = new PossibleOptions() { ["PrintSides"] = ["Simplex"] } },
                new IxvonoPrintSides("Duplex") { DefaultProductOptions = new PossibleOptions() { ["PrintSides"] = ["Duplex"] } }
            });

            // The numeric second argument is the Dpi that GetSheetByOptions passes to
            // GetSheetDetails.
            this.AddOptions("Resolution", new IxvonoResolution[] {
                new IxvonoResolution("300",300) { DefaultProductOptions = new PossibleOptions() { ["PrintResolution"] = ["300"] } },
                new IxvonoResolution("600", 600) { DefaultProductOptions = new PossibleOptions() { ["PrintResolution"] = ["600"] } }
            });


            // Offers the same three flip modes, Auto, VA and HA, that both rule methods list.
            this.AddOptions("DuplexFlipMode", new IxvonoDuplexFlipMode[] {
                new IxvonoDuplexFlipMode("Auto") { DefaultProductOptions = new PossibleOptions() { ["DuplexFlipMode"] = ["Auto"] } },
                new IxvonoDuplexFlipMode("VA") { DefaultProductOptions = new PossibleOptions() { ["DuplexFlipMode"] = ["VA"] } },
                new IxvonoDuplexFlipMode("HA")   { DefaultProductOptions = new PossibleOptions() { ["DuplexFlipMode"] = ["HA"] } }
            });

            // Each media class id is passed on unchanged as the product's PaperType.
            this.AddOptions("MediaClass", _options.MediaClasses.Select(x => new IxvonoMediaClass(x.Id) { DefaultProductOptions = new PossibleOptions() { ["PaperType"] = [x.Id] } }));
        }
    }
}
