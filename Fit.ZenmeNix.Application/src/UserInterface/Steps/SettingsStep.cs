/*
 * Dialog step that opens the full-width "SettingsDialog", titled by the translated "Settings";
 * closing it clears the TestCode cache and then reloads the catalog, which is why
 * SelectProductStep looks products up again by id.
 */
namespace Fit.ZenmeNix.Application.UserInterface.Steps;

using System.Threading.Tasks;
using Fit.Base.Services;
using Fit.Base.Utils;
using OrderCreator;

public class SettingsStep : DialogStep
{
    public override DialogArgs GetDialogArgs()
    {
        var ts = ServiceLocator.GetService<TranslationService>();
        return new DialogArgs
        {
            Title = ts["Settings"],
            FullWidth = true,
            TypeName = "SettingsDialog",
        };
    }

    public override async Task OnClosing(AppFacade facade)
    {
        // The cache is cleared before the catalog is reloaded.
        TestCode.ClearCache();
        await facade.OrderCreator.ReloadCatalog();
    }
}
