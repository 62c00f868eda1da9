/*
 * Message step for when no printers are connected. Display returns false when the printer service
 * lists any printer and true when it lists none.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing.Ixvono;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class VerifyConnectedPrintersStep : MessageStep {

    // Constructors

    public VerifyConnectedPrintersStep() : base(new Message() { Text = "View.VerifyConnectedPrintersStep.Text", ImageName="DS820-DX.png" }) { }


    // Overrides

    public override Task<bool> Display(AppFacade facade) {
        var pp = ServiceLocator.GetService<IxvonoService>();
        if (pp.GetPrinters().Any())
            return Task.FromResult(false);
        return Task.FromResult(true);
    }
}
