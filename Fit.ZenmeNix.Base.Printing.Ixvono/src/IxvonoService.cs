/*
 * Creates printer wrappers from the SDK's printer list, each given the same options instance, and
 * passes print allocation straight to the SDK.
 */
using Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk;

namespace Fit.ZenmeNix.Base.Printing.Ixvono;

public sealed class IxvonoService
{
    IIxvonoSdkInterface sdkInterface;
    IxvonoSystemOptions ixvonoOptions;

    public IxvonoService(IIxvonoSdkInterface sdkInterface, IxvonoSystemOptions options)
    {
        this.sdkInterface = sdkInterface;
        this.ixvonoOptions = options;
    }

    public void AllocatePrinting(bool printing)
    {
        sdkInterface.AllocatePrinting(printing);
    }

    public IEnumerable<IxvonoPrinter> GetPrinters()
    {
        // Lazy: the SDK is queried only when the result is enumerated, and each pass builds new
        // wrappers.
        foreach (var sdkPrinter in sdkInterface.GetPrinters())
        {
            yield return new IxvonoPrinter(sdkPrinter, ixvonoOptions);
        }
    }
}
