/*
 * Shows a message box as an overlay through the "MessageBoxStep" component, passing it the box and
 * the TaskCompletionSource given at construction. Code that awaits that source gets a bool? answer
 * only once the source is completed, which this class does not do itself.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class MessageBoxStep : Step
    {
        private MessageBox fMessageBox;
        private TaskCompletionSource<bool?> fTcs;

        public MessageBoxStep(MessageBox messageBox, TaskCompletionSource<bool?> tcs)
        {
            fMessageBox = messageBox;
            fTcs = tcs;
        }

        public override StepComponent GetComponent(AppFacade facade)
        {
            return new StepComponent("MessageBoxStep", new { messageBox = fMessageBox, TaskCompletionSource = fTcs });
        }

        public override bool IsOverlay()
        {
            return true;
        }
    }
}
