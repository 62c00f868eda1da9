/*
 * Outcome handed to a flow's close callback: Cancel sets only Cancelled, and Complete sets
 * Completed and Result. The setters are internal and neither factory sets Error.
 */
namespace Fit.ZenmeNix.Application.UserInterface;

public sealed class FlowResponse
{
    public bool Cancelled { get; internal set; }
    public bool Completed { get; internal set; }
    public Exception Error { get; internal set; }
    public object Result { get; internal set; }

    public static FlowResponse Cancel()
    {
        return new FlowResponse { Cancelled = true };
    }

    public static FlowResponse Complete(object result)
    {
        return new FlowResponse { Completed = true, Result = result };
    }
}
