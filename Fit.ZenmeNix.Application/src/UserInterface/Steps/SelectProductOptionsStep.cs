/*
 * A Step subclass that adds no members and keeps all base behavior.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class SelectProductOptionsStep : Step
{
}
