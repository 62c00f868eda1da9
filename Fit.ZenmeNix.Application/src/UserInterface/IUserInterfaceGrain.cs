/*
 * Declares the integer-keyed grain behind the user interface: it opens, closes and cancels flows,
 * moves between steps, and sets language, units, media source and directory loader.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;
using Orleans;

namespace Fit.ZenmeNix.Application.UserInterface;

public interface IUserInterfaceGrain : IGrainWithIntegerKey
{
    Task CancelFlow(string flowKey = null);
    Task ChangeLanguage(string languageId);
    Task ChangeUnitOfMeasure(bool inches);
    Task CloseFlow(string flowKey = null, object result = null);
    Task NextStep();
    /// <summary>
    /// The flow key and closing callback are optional and default to null.
    /// </summary>
    Task OpenFlow(Flow flow, string flowKey = null, Action<FlowResponse> onClosed = null);
    Task PreviousStep();
    Task ResetOrder();
    Task SetMediaDirectoryLoader(MediaDirectoryLoader Loader);
    Task SetMediaSource(MediaSource MediaSource);
    Task SetNextStepError(string message);
}
