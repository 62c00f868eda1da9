/*
 * Holds the display and interaction state of one photo tile on the editing and ordering page. It
 * carries flags, a quantity, tags, an optional catalog media file and Flexy page, and async
 * callbacks that each receive an AppFacade. Callers fill these in, and GetAllMediaFileIds gathers
 * every media file ID the photo refers to.
 */
using Fit.Base.Abstractions;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator;

/// <summary>
/// Represents a photo. Essentially a "view model" for the photo editing and ordering page.
/// </summary>
public class Photo
{
    /// <summary>
    /// Five callbacks start as no-op tasks, so they can be awaited before a caller replaces them.
    /// OnEdit, OnMultiSelectToggle and OnSlideshow get no default here and must be assigned before
    /// they are invoked.
    /// </summary>
    public Photo()
    {
        OnToggle = _ => Task.CompletedTask;
        OnSelect = _ => Task.CompletedTask;
        OnUnselect = _ => Task.CompletedTask;
        OnIncrementQuantity = _ => Task.CompletedTask;
        OnDecrementQuantity = _ => Task.CompletedTask;
    }

    public List<MenuItem> ContextMenuItems { get; } = new();

    public bool CanSelect { get; set; }

    /// <summary>
    /// If not <see langword="null"/>, the photo is associated with a Flexy page.
    /// </summary>
    public FlexyPage? FlexyPage { get; set; }

    public string Id { get; set; } = null!;

    public bool IsDirectory { get; set; }

    public bool IsHighlighted { get; set; }

    public bool IsLoading { get; set; }

    public bool IsSelected { get; set; }

    public bool IsUsed { get; set; }

    /// <summary>
    /// If not <see langword="null"/>, the photo is associated with a <see cref="MediaFile"/> from the catalog
    /// repository.
    /// </summary>
    public MediaFile? MediaFile { get; set; }

    public Exception? LoadingException { get; set; }

    public string? Name { get; set; } = null!;

    public Func<AppFacade, Task> OnDecrementQuantity { get; set; }

    public Func<AppFacade, Task> OnEdit { get; set; } = null!;

    public Func<AppFacade, Task> OnIncrementQuantity { get; set; }

    public Func<AppFacade, Task> OnMultiSelectToggle { get; set; } = null!;

    public Func<AppFacade, Task> OnSelect { get; set; }

    public Func<AppFacade, Task> OnSlideshow { get; set; } = null!;

    public Func<AppFacade, Task> OnToggle { get; set; }

    public Func<AppFacade, Task> OnUnselect { get; set; }

    public string? OrderPageId { get; set; }

    public string PrimaryTag { get; set; } = null!;

    public int Quantity { get; set; }

    public bool SupportsQuantity { get; set; }

    public List<string> Tags { get; set; } = new();

    public ISvgProvider SvgProvider { get; set; } = null!;

    public string? Warning { get; set; }

    /// <summary>
    /// Puts the photo's own media file ID first, then the SourceId of each user image on the Flexy
    /// page, and drops nulls; duplicates are kept. For example, a MediaFile with Id "m1" and images
    /// with SourceIds "s1" and null give ["m1", "s1"].
    /// </summary>
    public List<string> GetAllMediaFileIds()
    {
        var result = new List<string>();
        // Added even when MediaFile is null; the filter on return removes it.
        result.Add(MediaFile?.Id);
        if (FlexyPage != null)
        {
            result.AddRange(FlexyPage.UserImages.Select(x => x.SourceId));
        }

        return result.Where(x => x != null).ToList();
    }

    /// <summary>
    /// Pairs a label and an icon with an action callback, all fixed at construction.
    /// </summary>
    public class MenuItem
    {
        public MenuItem(string label, string icon, Func<AppFacade, Task> action)
        {
            Label = label;
            Icon = icon;
            Action = action;
        }

        public Func<AppFacade, Task> Action { get; }

        public string Icon { get; }

        public string Label { get; }
    }
}
