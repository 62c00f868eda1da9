/*
 * Runs the application's top-level flows one after another under the key "Application".
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class ExecuteApplicationStep : ExecuteFlowStep<string>
    {
        public ExecuteApplicationStep() : base("Application") { }

        protected override Flow GetNextFlowByResult(string result)
        {
            // The string result of the finished flow picks the next one. The first pass gets null,
            // and any unknown value also falls to order mode.
            return result switch
            {
                "OperatorMode" => new OperatorModeFlow(),
                "Shutdown" => new ShutdownFlow(),
                _ => new OrderModeFlow(),
            };
        }
    }
}
