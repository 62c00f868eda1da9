/*
 * A dialog step that lets the user choose options for a product, starting from the given initial
 * values. The title is looked up by translation key, and the chosen values are handed back through
 * onConfirm.
 */
using Fit.ZenmeNix.Domain.Catalog.Entities;

namespace Fit.ZenmeNix.Application.UserInterface.Steps;

public class ApplyProductOptionsStep(
    AppFacade facade,
    Product product,
    IEnumerable<string> options,
    IDictionary<string, string> initialOptions,
    Func<AppFacade, IDictionary<string, string>, Task> onConfirm) : DialogStep
{
    /// <summary>
    /// Uses the facade passed to the constructor, not one passed at call time, both for translation
    /// and for the onConfirm call.
    /// </summary>
    public override DialogArgs GetDialogArgs()
    {
        return new DialogArgs
        {
            Title = facade.TranslationService.Get("Dialog.ApplyProductOptionsDialog.Title"),
            TypeName = "ApplyProductOptionsDialog",
            FullWidth = false,
            Parameters = new DialogParameters { Product = product, Options = options, InitialProductOptions = initialOptions },
            OnConfirm = async result =>
            {
                // The dialog result is cast to a string dictionary. A result of any other non-null
                // type throws InvalidCastException, while a null result reaches onConfirm as null.
                await onConfirm(facade, (IDictionary<string, string>)result);
            }
        };
    }

    public class DialogParameters
    {
        public IDictionary<string, string> InitialProductOptions { get; set; }
        public Product Product { get; set; }
        /// <summary>
        /// Defaults to an empty array, so the dialog gets a non-null list unless a caller sets
        /// null.
        /// </summary>
        public IEnumerable<string> Options { get; set; } = Array.Empty<string>();
    }
}
