/*
 * Base for steps that run a task instead of waiting for input. Its component receives Execute as a
 * delegate, together with a message that is "Wait" unless overridden, and step control is turned
 * off.
 */
using Fit.Base;
using Fit.ZenmeNix.Application.UserInterface;
using System;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public abstract class ExecuteTaskStep : Step
    {
        protected abstract Task Execute(AppFacade facade);

        public override StepComponent GetComponent(AppFacade facade)
        {
            return new StepComponent("ExecuteTaskStep", new { ExecuteTask = (Func<AppFacade, Task>)Execute, message = GetMessage() });
        }

        public override bool SupportsStepControl()
        {
            return false;
        }

        protected virtual string GetMessage()
        {
            return "Wait";
        }
    }
}
