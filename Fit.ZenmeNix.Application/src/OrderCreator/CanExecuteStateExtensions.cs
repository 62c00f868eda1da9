/*
 * Decides whether the current order composition may gain or lose a page, using the photo book page
 * range found among the selected product options. Both checks resolve that range from the current
 * product and the composition's options, count the composition's pages, and compare the count
 * after the change with the range's bounds. The answer is a Result of type Ok, Error or Confirm
 * with an optional message key.
 */
using System;
using System.Linq;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PhotoBooks;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Force.DeepCloner;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

namespace Fit.ZenmeNix.Application.OrderCreator
{
    public static class CanExecuteStateExtensions
    {
        /// <summary>
        /// Outcome of a check: Ok always has a null message, Error may carry a message key or null,
        /// and Confirm carries the key of a question for the user.
        /// </summary>
        public class Result
        {
            public enum ResultType
            {
                Ok,
                Error,
                Confirm,
            }

            public string Message { get; }
            public ResultType Type { get; }

            public Result(ResultType type, string message)
            {
                Type = type;
                Message = message;
            }

            public static Result Ok() => new Result(ResultType.Ok, null);
            public static Result Error(string message) => new Result(ResultType.Error, message);
            public static Result Confirm(string message) => new Result(ResultType.Confirm, message);
        }

        public static Result CanInsertPage(this State state)
        {
            Domain.Catalog.Entities.Product currentProduct = state.CurrentProduct;
            OrderComposition composition = state.OrderCompositions[state.CurrentOrderCompositionId];
            ProductPhotoBookPageRange range = ProductOptionMap.From(state.GetSelectedOptionsContextFor(currentProduct, composition.ProductOptions)).PhotoBookPageRange;
            // With no page range among the selected options there is no page limit, so inserting
            // is allowed.
            if (range == null)
            {
                return Result.Ok();
            }

            // Only pages whose OrderCompositionId matches the current composition are counted.
            int orderedPages = state.OrderPages.Values.Where(x => x.OrderCompositionId == composition.Id).ToList().Count;
            // The count after inserting is checked against both bounds, e.g. Min 20 with 10 pages
            // gives 20 > 11, an Error with no message, while Max 40 with 40 pages gives 40 < 41,
            // "Error.HasMaxPages".
            if (range.Min > orderedPages + 1)
            {
                return Result.Error(null);
            }
            if (range.Max < orderedPages + 1)
            {
                return Result.Error("Error.HasMaxPages");
            }
            return Result.Ok();
        }

        public static Result CanRemovePage(this State state)
        {
            Domain.Catalog.Entities.Product currentProduct = state.CurrentProduct;
            OrderComposition composition = state.OrderCompositions[state.CurrentOrderCompositionId];
            ProductPhotoBookPageRange range = ProductOptionMap.From(state.GetSelectedOptionsContextFor(currentProduct, composition.ProductOptions)).PhotoBookPageRange;
            if (range != null)
            {
                int orderedPages = state.OrderPages.Values.Where(x => x.OrderCompositionId == composition.Id).ToList().Count;
                // The count after removal is checked, e.g. Min 20 with 20 pages gives 20 > 19 and
                // "Error.HasMinPages".
                if (range.Min > orderedPages - 1)
                {
                    return Result.Error("Error.HasMinPages");
                }
                if (range.Max < orderedPages - 1)
                {
                    return Result.Error("Error.HasMaxPages");
                }
            }
            // Reached both without a range and when the range allows removal, so removing a page
            // always ends in a Confirm and never in Ok.
            return Result.Confirm("Confirmation.RemovePage");
        }
    }
}
