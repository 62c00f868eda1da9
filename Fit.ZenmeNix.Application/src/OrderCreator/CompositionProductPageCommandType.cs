/*
 * Enumerates the commands that insert, remove or navigate between composition product pages.
 */
namespace Fit.ZenmeNix.Application.OrderCreator;

public enum CompositionProductPageCommandType {
    InsertPage,
    RemovePage,
    NavigateToPreviousPage,
    NavigateToNextPage
}
