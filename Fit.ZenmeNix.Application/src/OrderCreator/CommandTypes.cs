/*
 * Enumerates the commands for an image and for a page item, such as layering and transparency.
 */
namespace Fit.ZenmeNix.Application.OrderCreator {
    public enum FlexyImageCommandType {
        ApplyAsBackground,
    }

    public enum FlexyPageItemCommandType {
        Remove,
        BringToFront,
        SendToBack,
        IncrementTransparency,
        DecrementTransparency
    }
}
