/*
 * Base for a sequence of steps that the grain opens and walks through. Its hooks do nothing by
 * default, and UniqueFlowKey returns a fresh Guid string on every call.
 */
namespace Fit.ZenmeNix.Application.UserInterface;

public abstract class Flow
{
    public abstract IEnumerable<Step> GetSteps(AppFacade facade);

    public virtual Task OnClosing(AppFacade facade)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnOpening(AppFacade facade)
    {
        return Task.CompletedTask;
    }

    public virtual string UniqueFlowKey()
    {
        return Guid.NewGuid().ToString();
    }
}
