/*
 * Base for steps shown as overlay dialogs. Every subclass renders through the shared "DialogStep"
 * component and supplies only the DialogArgs that the component receives under the name Args.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.UserInterface;
using System;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public abstract class DialogStep : Step
    {
        /// <summary>
        /// Sealed together with GetComponentArgs, so subclasses can vary only through
        /// GetDialogArgs.
        /// </summary>
        public sealed override StepComponent GetComponent(AppFacade facade)
        {
            return new StepComponent("DialogStep", GetComponentArgs());
        }

        public sealed override object GetComponentArgs()
        {
            return new { Args = GetDialogArgs() };
        }

        public override bool IsOverlay()
        {
            return true;
        }

        public abstract DialogArgs GetDialogArgs();

        public class DialogArgs
        {
            public Func<object, Task> OnConfirm { get; set; }

            /// <summary>
            /// Dialogs stretch to full width unless a subclass sets this to false.
            /// </summary>
            public bool FullWidth { get; set; } = true;

            public object Parameters { get; set; }

            public string Title { get; set; }

            public string TypeName { get; set; }
        }
    }
}
