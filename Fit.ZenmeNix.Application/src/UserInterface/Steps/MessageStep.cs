/*
 * Displays the message given at construction through the "MessageStep" component, passing it
 * unchanged under the name message, with step control turned off.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class MessageStep : Step
    {
        private Message fMessage;

        public MessageStep(Message message)
        {
            fMessage = message;
        }

        public override StepComponent GetComponent(AppFacade facade)
        {
            return new StepComponent("MessageStep", new { message = fMessage });
        }

        public override bool SupportsStepControl()
        {
            return false;
        }
    }
}
