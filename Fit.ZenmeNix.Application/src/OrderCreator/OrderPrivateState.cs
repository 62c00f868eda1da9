/*
 * Holds the grain's mutable working data: media files and order pages by id, a clipboard item,
 * sort settings per directory and an undo/redo history that pairs a State with a dictionary of
 * pages. CloneOrderPages builds page dictionaries of the kind that history stores, and
 * TryGetFlexyObjectById resolves an id to a page or to one of its items.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fit.ZenmeNix.Application.OrderCreator;

internal class OrderPrivateState
{
    public Dictionary<string, MediaFile> AllMediaFiles { get; } = new();

    public Dictionary<string, OrderPageInfo> OrderPages { get; } = new();

    public FlexyPageItem ClipboardFlexyPageItem { get; set; }

    public Dictionary<string, (MediaEntrySortPropertyValue key, bool desc)> SortDetailsByDirectory { get; } = new();

    public UndoRedoManager<(State State, Dictionary<string, OrderPageInfo> OrderPages)> UndoRedo { get; } = new();

    /// <summary>
    /// Builds a new dictionary with each page cloned, so later removals or replacements in
    /// OrderPages leave the copy unchanged.
    /// </summary>
    public Dictionary<string, OrderPageInfo> CloneOrderPages()
    {
        return OrderPages.ToDictionary(x => x.Key, x => x.Value.Clone());
    }

    public class TryGetFlexyObjectResult
    {
        public FlexyPage FlexyPage { get; init; }

        public FlexyPageItem FlexyPageItem { get; init; }

        /// <summary>
        /// The item when one was found, otherwise the page; null after a failed lookup.
        /// </summary>
        public object FoundObject => FlexyPageItem == (object) null ? FlexyPage : (object) FlexyPageItem;

        public OrderPageInfo OrderPage { get; init; }
    }

    /// <summary>
    /// Searches pages in dictionary order, checking a page's own id before its items, ignoring
    /// case; the first match wins, and a null or empty id finds nothing.
    /// </summary>
    public bool TryGetFlexyObjectById(string flexyObjectId,
        out OrderPrivateState.TryGetFlexyObjectResult result)
    {
        if (flexyObjectId.HasContent())
        {
            foreach (OrderPageInfo value in this.OrderPages.Values)
            {
                if (value.FlexyPage != null)
                {
                    if (value.FlexyPage.Id.SafeEquals(flexyObjectId, StringComparison.OrdinalIgnoreCase))
                    {
                        result = new OrderPrivateState.TryGetFlexyObjectResult()
                        {
                            OrderPage = value,
                            FlexyPage = value.FlexyPage
                        };
                        return true;
                    }

                    foreach (FlexyPageItem flexyPageItem in value.FlexyPage.Items)
                    {
                        if (flexyPageItem.UniqueId.SafeEquals(flexyObjectId, StringComparison.OrdinalIgnoreCase))
                        {
                            result = new OrderPrivateState.TryGetFlexyObjectResult()
                            {
                                OrderPage = value,
                                FlexyPage = value.FlexyPage,
                                FlexyPageItem = flexyPageItem
                            };
                            return true;
                        }
                    }
                }
            }
        }

        // On failure result is an empty object rather than null, so callers can read its
        // properties without a null check.
        result = new OrderPrivateState.TryGetFlexyObjectResult();
        return false;
    }
}
