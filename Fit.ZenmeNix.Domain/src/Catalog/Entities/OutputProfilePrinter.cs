/*
 * Mutable record of one printer's identity, firmware, loaded media, remaining paper and status,
 * plus the output profile it belongs to.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class OutputProfilePrinter
{
    public string? ExtensionStatusDescription { get; set; }

    public uint ExtensionStatusValue { get; set; }

    public string? FirmwareVersion { get; set; }

    public string? Id { get; set; }

    public string? Manufacturer { get; set; }

    public string? Media { get; set; }

    public string? MediaInInches { get; set; }

    public string? MediaLotNo { get; set; }

    public string? Model { get; set; }

    public string? OutputProfileId { get; set; }

    public string? RemainingPaper { get; set; }

    /// <summary>
    /// Nullable, so callers must tell "no rules" apart from an empty list.
    /// </summary>
    public List<PossibleOptions>? Rules { get; set; }

    public string? SerialNumber { get; set; }

    public OutputProfilePrinterStatus Status { get; set; }

    public string? StatusCode { get; set; }

    public string? StatusDescription { get; set; }
}
