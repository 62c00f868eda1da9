/*
 * Base for one screen in a flow, with virtual hooks that the grain's DoUpdateComponent calls in
 * order. The order is OnPreparing, then the pass-through hook for the direction, then Display,
 * then DisplayGoingForward or DisplayGoingBackward, then TryAutoForward or TryAutoBackward, then
 * OnOpening and GetComponent. OnClosing runs when the step is left. The default hooks let a step
 * show and stop navigation on it.
 */
namespace Fit.ZenmeNix.Application.UserInterface;

public abstract class Step
{
    /// <summary>
    /// Filled only by OnPreparing, so overrides of OnPreparing must call the base method or these
    /// properties stay unset.
    /// </summary>
    protected OrderCreator.State OrderCreatorState { get; private set; }
    protected State UserInterfaceState { get; private set; }

    /// <summary>
    /// Returning false makes the grain skip this step and keep moving in the current direction.
    /// </summary>
    public virtual Task<bool> Display(AppFacade facade)
    {
        return Task.FromResult(true);
    }

    public virtual Task<bool> DisplayGoingBackward(AppFacade facade)
    {
        return Task.FromResult(true);
    }

    public virtual Task<bool> DisplayGoingForward(AppFacade facade)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Uses the concrete class name as the view name, so a subclass named CartStep maps to a view
    /// called "CartStep" unless this is overridden.
    /// </summary>
    public virtual StepComponent GetComponent(AppFacade facade)
    {
        return new StepComponent(GetType().Name, GetComponentArgs());
    }

    public virtual object GetComponentArgs()
    {
        return new { };
    }

    public virtual bool IsOverlay()
    {
        return false;
    }

    public virtual Task<bool> OnActivatingNextStep(AppFacade facade)
    {
        return Task.FromResult(true);
    }

    public virtual Task<bool> OnActivatingPreviousStep(AppFacade facade)
    {
        return Task.FromResult(true);
    }

    public virtual Task OnClosing(AppFacade facade)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnOpening(AppFacade facade)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnPassingThroughGoingBackward(AppFacade facade)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnPassingThroughGoingForward(AppFacade facade)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reads both states fresh each time the grain lands on the step, so the properties reflect
    /// state at the moment of navigation, not at construction.
    /// </summary>
    public virtual async Task OnPreparing(AppFacade facade)
    {
        OrderCreatorState = await facade.GetState<OrderCreator.State>();
        UserInterfaceState = await facade.GetState<State>();
    }

    public virtual bool SupportsNextStep()
    {
        return true;
    }

    public virtual bool SupportsPreviousStep()
    {
        return true;
    }

    public virtual bool SupportsStepControl()
    {
        return true;
    }

    public virtual Task<bool> TryAutoBackward(AppFacade facade)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// Returning true makes the grain move straight past this step to the next one after it has
    /// been prepared and approved for display.
    /// </summary>
    public virtual Task<bool> TryAutoForward(AppFacade facade)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    ///     Indicates the navigator that the step is going forward or backward.
    /// </summary>
    public enum Direction
    {
        Forward,
        Backward
    }
}
