/*
 * Edits a given product: the first step stores its identification as the current one, and only
 * then is the product editing step shown.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Steps;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

public class EditProductFlow : Flow {
    private ProductIdentification _productIdentification;

    public EditProductFlow(ProductIdentification productIdentification) {
        _productIdentification = productIdentification;
    }

    public override IEnumerable<Step> GetSteps(AppFacade facade) {
        yield return new SetCurrentProductIdentificationStep(_productIdentification);
        yield return new EditProductStep();
    }
}
