/*
 * Manages a stack of open flows and moves through their steps, mirroring each shown step as a
 * layer in the interface State. OpenFlow pushes a flow and shows its first displayable step as a
 * new layer. NextStep and PreviousStep replace the top layer with the next or previous displayable
 * step. Walking off either end closes the top flow, as a completion or a cancellation. Closing
 * pops flows, runs their OnClosing hooks, removes their layers from the end of Layers, and then
 * calls the close callback.
 */
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.Base.Services;
using Fit.Flazor;
using Orleans;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;

namespace Fit.ZenmeNix.Application.UserInterface;

public class UserInterfaceGrain : FlazorGrain, IUserInterfaceGrain
{
    /// <summary>
    /// The top of the stack is the flow that navigation acts on, and the layers of flows above a
    /// given flow sit after its layers in State.Layers.
    /// </summary>
    private readonly Stack<FlowInfo> _flows;
    
    private AppFacade _appFacade;
    private TranslationService _translationService;

    public UserInterfaceGrain(AppFacade facade, TranslationService translationService)
    { 
        _appFacade = facade;
        _translationService = translationService;
        _flows = new Stack<FlowInfo>();
    }

    Task IUserInterfaceGrain.CancelFlow(string flowKey)
    {
        return DoCancelFlow(flowKey);
    }

    async Task IUserInterfaceGrain.ChangeLanguage(string languageId)
    {
        await _translationService.SetLanguage(languageId);
        // A new Refresh Guid makes LanguageState differ from its previous value even when nothing
        // else in it changed.
        await _appFacade.ChangeState<LanguageState>(fState => fState with
        {
            Refresh = Guid.NewGuid()
        });
    }

    async Task IUserInterfaceGrain.ChangeUnitOfMeasure(bool inches)
    {
        _translationService.Inches = inches;
        await _appFacade.ChangeState<LanguageState>(fState => fState with
        {
            Refresh = Guid.NewGuid()
        });
    }

    Task IUserInterfaceGrain.CloseFlow(string flowKey, object result)
    {
        return DoCloseFlow(flowKey, result);
    }

    Task IUserInterfaceGrain.NextStep()
    {
        return DoUpdateComponent(1);
    }

    async Task IUserInterfaceGrain.OpenFlow(Flow flow, string flowKey, Action<FlowResponse> onClosed)
    {
        await flow.OnOpening(_appFacade);
        FlowInfo flowInfo = new() { Flow = flow, FlowKey = flowKey, CurrentStepIndex = 0, CloseAction = onClosed };
        // Steps are enumerated once here, so an iterator-based GetSteps runs its code at open time
        // and never again for this flow.
        flowInfo.Steps.AddRange(flow.GetSteps(_appFacade));
        _flows.Push(flowInfo);
        // A change of 0 with index 0 asks DoUpdateComponent to show the first displayable step,
        // and addLayer stacks it above the layers of any outer flow.
        await DoUpdateComponent(0, true);
    }

    Task IUserInterfaceGrain.PreviousStep()
    {
        return DoUpdateComponent(-1);
    }

    Task IUserInterfaceGrain.ResetOrder()
    {
        return _appFacade.ChangeState<State>(fState => fState with
        {
            SelectedMediaDirectoryLoader = null,
            PreviousSelectedMediaSource = null,
            SelectedMediaSource = null
        });
    }

    Task IUserInterfaceGrain.SetMediaDirectoryLoader(MediaDirectoryLoader loader)
    {
        return _appFacade.ChangeState<State>(fState => fState with
        {
            SelectedMediaDirectoryLoader = loader
        });
    }

    Task IUserInterfaceGrain.SetMediaSource(MediaSource mediaSource)
    {
        return _appFacade.ChangeState<State>(fState => fState with
        {
            SelectedMediaSource = mediaSource
        });
    }

    async Task IUserInterfaceGrain.SetNextStepError(string message)
    {
        await _appFacade.ChangeState<State>(fState => fState with
        {
            NextStepError = message
        });
    }

    private Task DoCancelFlow(string flowKey)
    {
        return DoCloseOrCancelFlow(flowKey, FlowResponse.Cancel());
    }

    private Task DoCloseFlow(string flowKey, object result)
    {
        return DoCloseOrCancelFlow(flowKey, FlowResponse.Complete(result));
    }

    private async Task DoCloseOrCancelFlow(string flowKey, FlowResponse flowResponse)
    {
        FlowInfo info = null;
        // When a key is given but no open flow has it, the call does nothing and no callback runs.
        if (flowKey.HasContent() && _flows.All(x => x.FlowKey != flowKey)) return;

        // With a key, flows are popped down to and including the matching one; without a key, only
        // the top flow is popped.
        do
        {
            info = _flows.Pop();
            // The index can be -1 or Count when navigation walked off an end, and
            // DoUpdateComponent has already closed that step, so it is not closed twice.
            if (info.CurrentStepIndex >= 0 && info.CurrentStepIndex < info.Steps.Count)
            {
                await info.Steps[info.CurrentStepIndex].OnClosing(_appFacade);
            }

            await info.Flow.OnClosing(_appFacade);
        } while (flowKey.HasContent() && info.FlowKey != flowKey);

        await _appFacade.ChangeState<State>(fState =>
        {
            // Layers are removed from the end until the layer of the last popped flow is gone,
            // which also removes the layers of flows that were stacked above it.
            if (fState.Layers.All(x => x.FlowInfoId != info.Id)) return fState;
            Layer layer;
            do
            {
                layer = fState.Layers.Last();
                fState = fState with { Layers = fState.Layers.RemoveAt(fState.Layers.Count - 1) };
            } while (layer.FlowInfoId != info.Id);

            return fState;
        });

        // Only the last popped flow gets the response; flows popped above it close without their
        // CloseAction being called.
        if (info.CloseAction != null)
        {
            info.CloseAction(flowResponse);
        }
    }

    private async Task DoUpdateComponent(int change, bool addLayer = false)
    {
        // A change of 0 counts as Forward, so opening a flow runs the forward hooks.
        Step.Direction navigateDirection = change >= 0 ? Step.Direction.Forward : Step.Direction.Backward;
        FlowInfo currentFlowInfo = _flows.Peek();
        Step step = null;
        // On open (change 0) no step is showing yet, so there is nothing to close.
        if (change != 0)
        {
            await currentFlowInfo.Steps[currentFlowInfo.CurrentStepIndex].OnClosing(_appFacade);
        }

        while (true)
        {
            currentFlowInfo.CurrentStepIndex += change;

            // Stepping back past the first step cancels the top flow. A flow with no steps closes
            // at once with a null result, because index 0 is greater than Count - 1.
            if (currentFlowInfo.CurrentStepIndex < 0)
            {
                await DoCancelFlow(null);
                return;
            }

            if (currentFlowInfo.CurrentStepIndex > currentFlowInfo.Steps.Count - 1)
            {
                await DoCloseFlow(null, null);
                return;
            }

            step = currentFlowInfo.Steps[currentFlowInfo.CurrentStepIndex];
            await step.OnPreparing(_appFacade);

            if (navigateDirection == Step.Direction.Forward)
            {
                await step.OnPassingThroughGoingForward(_appFacade);
            }

            if (navigateDirection == Step.Direction.Backward)
            {
                await step.OnPassingThroughGoingBackward(_appFacade);
            }

            if (!await step.Display(_appFacade))
            {
                // Turns a change of 0 into 1 so that a skipped step on open advances instead of
                // reprocessing the same index forever.
                if (change == 0)
                {
                    change = 1;
                }

                continue;
            }

            if (navigateDirection == Step.Direction.Forward)
            {
                if (!await step.DisplayGoingForward(_appFacade))
                {
                    if (change == 0)
                    {
                        change = 1;
                    }

                    continue;
                }

                // Example: with steps A, B and C and A showing, NextStep closes A and prepares B.
                // If B's TryAutoForward returns true, the loop moves on to C; if it returns false,
                // B is shown.
                if (!await step.TryAutoForward(_appFacade))
                {
                    break;
                }

                if (change == 0)
                {
                    change = 1;
                }

                continue;
            }

            if (navigateDirection == Step.Direction.Backward)
            {
                if (!await step.DisplayGoingBackward(_appFacade))
                {
                    continue;
                }

                if (!await step.TryAutoBackward(_appFacade))
                {
                    break;
                }

                continue;
            }

            break;
        }

        await step.OnOpening(_appFacade);
        // The with expression makes a shallow copy of the record, which keeps the same Id.
        StepComponent stepComponent = step.GetComponent(_appFacade) with { };

        await _appFacade.ChangeState<State>(fState =>
        {
            // Plain navigation replaces the flow's current top layer, while opening a flow adds a
            // layer on top.
            if (!addLayer)
            {
                fState = fState with { Layers = fState.Layers.RemoveAt(fState.Layers.Count - 1) };
            }

            return fState with
            {
                RunningActions = false,
                Layers = fState.Layers.Add(new Layer(currentFlowInfo.Id, stepComponent, step))
            };
        });
    }
}

/// <summary>
/// Runtime record of one open flow: its steps, the current position and the close callback.
/// </summary>
public class FlowInfo
{
    public Action<FlowResponse> CloseAction { get; init; }
    /// <summary>
    /// Can move to -1 or Steps.Count just before the flow is closed.
    /// </summary>
    public int CurrentStepIndex { get; set; }

    public Flow Flow { get; init; }

    public string FlowKey { get; init; }

    /// <summary>
    /// Generated once per instance and stored in each Layer, so closing can find this flow's
    /// layers.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();

    public List<Step> Steps { get; } = new();
}

public static class UserInterfaceGrainExtensions
{
    public static Task<bool?> ShowMessageBox(this IUserInterfaceGrain userInterface, MessageBox messageBox)
    {
        TaskCompletionSource<bool?> tcs = new();

        // The OpenFlow task is not awaited; the caller awaits only the completion source handed to
        // the MessageBoxStep, and no close callback is registered.
        userInterface.OpenFlow(new RelayFlow(new Step[] { new MessageBoxStep(messageBox, tcs) }), null, null);

        return tcs.Task;
    }
}
