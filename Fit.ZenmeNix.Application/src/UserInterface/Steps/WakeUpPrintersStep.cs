/*
 * Queries each printer the service lists for its status and counter on a background task; the
 * returned values are discarded, so only the calls themselves matter.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing.Ixvono;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class WakeUpPrintersStep : GoingForwardExecuteTaskStep {
    protected override async Task DoExecute(AppFacade facade) {
        await Task.Run(() => {
            var pp = ServiceLocator.GetService<IxvonoService>();
            foreach (var p in pp.GetPrinters()) {
                p.GetStatus();
                p.GetCounterP();
            }
        });
    }
}
