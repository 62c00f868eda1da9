/*
 * Base for text input steps: each subclass supplies SetTextArgs, which are wrapped as Args and
 * handed to the "SetTextStep" UI component. GetComponent and GetComponentArgs are sealed, so every
 * subclass renders through the same component.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System;
using System.Threading.Tasks;

/// <summary>
/// A base class for steps where a text is set.
/// </summary>
public abstract class SetTextStep : Step
{
    public class SetTextArgs
    {
        public int? Counter;
        
        /// <summary>
        /// Defaults to 1 unless a subclass sets it.
        /// </summary>
        public int Lines
        {
            get;
            set;
        } = 1;
        #nullable disable

        /// <summary>
        /// Called with the facade and the entered text.
        /// </summary>
        public Func<AppFacade, string, Task> OnSet
        {
            get;
            set;
        }
        #nullable restore

        public string Title
        {
            get;
            set;
        }
    }
    
    public sealed override StepComponent GetComponent(AppFacade facade)
    {
        return new StepComponent(nameof(SetTextStep), GetComponentArgs());
    }

    /// <summary>
    /// GetSetTextArgs is called anew on each call, so the args are built fresh every time.
    /// </summary>
    public sealed override object GetComponentArgs()
    {
        return new
        {
            Args = GetSetTextArgs(),
        };
    }

    protected abstract SetTextArgs GetSetTextArgs();
}
