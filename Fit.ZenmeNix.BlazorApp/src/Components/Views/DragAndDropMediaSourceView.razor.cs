/*
 * Blazor view that lets the user drop or pick image files, copies each one into the Directory
 * parameter, and shows a chip per handled file plus a running count. On setup it sets a next-step
 * error message key, which stays until a file is handled; each handled file clears it, and so does
 * disposal. The render tree nests a full-view layout, an upload component whose transparent input
 * covers a paper drop zone, and the zone's message, chips and count. Drag events swap the zone's
 * CSS class, so it is highlighted while files hover over it.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.BlazorApp.Components.Views
{
  public class DragAndDropMediaSourceView : ViewBase
  {
    /// <summary>
    /// SetDragClass appends a primary border to these classes, and ClearDragClass restores them
    /// unchanged.
    /// </summary>
    private const string DefaultDragClass = "relative rounded-lg border-2 border-dashed pa-4";

    /// <summary>
    /// Names of handled files in arrival order, read by the chips and the count. Entries are only
    /// ever added, so the list grows across separate drops and may hold duplicates.
    /// </summary>
    private readonly List<string> _fileNames = [];

    private string _dragClass = DefaultDragClass;

    [Parameter]
    public DirectoryInfo Directory { get; set; }

    /// <summary>
    /// The error is cleared before base disposal, so it does not stay set after the view is gone.
    /// </summary>
    protected override async Task OnDisposeAsync()
    {
      await Facade.UserInterface.SetNextStepError(null);
      await base.OnDisposeAsync();
    }

    protected override async Task OnSetupAsync()
    {
      await base.OnSetupAsync();
      // Runs after base setup and stays set until OnInputFileChanged handles a file.
      await Facade.UserInterface.SetNextStepError("Msg.SelectPhotos.Min.One");
    }

    private void ClearDragClass()
    {
      _dragClass = DefaultDragClass;
    }

    private string GetAccept()
    {
      // Each extension gets a leading dot, so jpg and png become ".jpg, .png".
      return string.Join(", ", Facade.Configuration.Imaging.Extensions.Select(x => $".{x}"));
    }

    /// <summary>
    /// Files are handled one at a time: each is fully copied before the next stream is opened.
    /// </summary>
    private async void OnInputFileChanged(InputFileChangeEventArgs e)
    {
      ClearDragClass();
      // int.MaxValue lifts the default count cap, so every selected file is returned.
      var files = e.GetMultipleFiles(int.MaxValue);

      foreach (var file in files)
      {
        var targetDir = Directory;
        // long.MaxValue lifts the default size cap on the browser stream.
        using var originalData = file.OpenReadStream(long.MaxValue);

        // Stage file
        try
        {
          // GetFileName drops any directory part of the browser-supplied name; empty, "." and ".."
          // are not copied.
          var name = Path.GetFileName(file.Name);
          if (name is not ("" or "." or ".."))
          {
            // Data goes to the staged file first, and Commit runs only after the whole copy
            // succeeds; if copying throws, Commit is skipped.
            var target = targetDir.GetUniqueChildFile(name);
            using var tempData = target.Stage();
            using var tempFs = File.OpenWrite(tempData.Staged!.FullName);

            await originalData.CopyToAsync(tempFs);
            tempData.Commit();
          }
        }
        catch
        {
          // A failure skips only this file's chip and the error clearing; later files are still
          // processed.
          continue;
        }

        // The chip and count are added for every file that was not rejected by an error,
        // including names that were skipped.
        _fileNames.Add(file.Name);
        await Facade.UserInterface.SetNextStepError(null);
        // Runs after awaits, so the re-render goes through InvokeAsync, and chips appear file by
        // file.
        await InvokeAsync(StateHasChanged);
      }
    }

    private void SetDragClass()
    {
      _dragClass = $"{DefaultDragClass} mud-border-primary";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<FullViewLayout>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFileUpload);
      builder.CloseComponent();
    }

    private void BuildFileUpload(RenderTreeBuilder builder)
    {
      // Sequence numbers carry on from the layout's, so each literal stays distinct across the
      // nested fragments.
      builder.OpenComponent<MudFileUpload<IReadOnlyList<IBrowserFile>>>(2);
      builder.AddComponentParameter(3, "OnFilesChanged", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
      builder.AddComponentParameter(4, "AppendMultipleFiles", true);
      builder.AddComponentParameter(5, "Hidden", false);
      // The input is absolute, full-size and layered above the paper, so a click or drop anywhere
      // on the zone reaches it.
      builder.AddComponentParameter(6, "InputClass", "absolute mud-width-full mud-height-full overflow-hidden z-10");
      // Opacity 0 hides the input, so the red background is never seen.
      builder.AddComponentParameter(7, "InputStyle", "opacity: 0; background-color: red");
      builder.AddComponentParameter(8, "tabindex", "-1");
      builder.AddComponentParameter(9, "Class", "c-centered");
      builder.AddComponentParameter(10, "Accept", GetAccept());
      builder.AddComponentParameter(11, "MaximumFileCount", int.MaxValue);
      // Dropping, leaving and ending a drag all reset the highlight that ondragenter sets.
      builder.AddComponentParameter(12, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
      builder.AddComponentParameter(13, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, SetDragClass));
      builder.AddComponentParameter(14, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
      builder.AddComponentParameter(15, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
      builder.AddAttribute(16, "ActivatorContent", (RenderFragment)BuildDropZone);
      builder.CloseComponent();
    }

    private void BuildDropZone(RenderTreeBuilder builder)
    {
      builder.OpenComponent<MudPaper>(17);
      builder.AddComponentParameter(18, "Height", "100%");
      builder.AddComponentParameter(19, "Outlined", true);
      // _dragClass is read at render time, so a class change shows on the next render.
      builder.AddComponentParameter(20, "Class", _dragClass);
      builder.AddAttribute(21, "ChildContent", (RenderFragment)(paper =>
      {
        paper.OpenComponent<MudStack>(22);
        paper.AddComponentParameter(23, "Spacing", 2);
        paper.AddAttribute(24, "ChildContent", (RenderFragment)BuildDropZoneContent);
        paper.CloseComponent();
      }));
      builder.CloseComponent();
    }

    private void BuildDropZoneContent(RenderTreeBuilder builder)
    {
      builder.OpenComponent<MudText>(25);
      builder.AddComponentParameter(26, "Typo", Typo.h5);
      builder.AddComponentParameter(27, "Align", Align.Center);
      builder.AddComponentParameter(28, "Class", "pa-2");
      builder.AddAttribute(29, "ChildContent", (RenderFragment)(text =>
        text.AddContent(30, T["View.DragAndDropMediaSource.Message"])));
      builder.CloseComponent();

      builder.OpenComponent<MudStack>(32);
      builder.AddComponentParameter(33, "Row", true);
      builder.AddComponentParameter(34, "AlignItems", (AlignItems?)AlignItems.Center);
      builder.AddComponentParameter(35, "Justify", (Justify?)Justify.Center);
      builder.AddComponentParameter(36, "Wrap", (Wrap?)Wrap.Wrap);
      builder.AddAttribute(37, "ChildContent", (RenderFragment)BuildFileChips);
      builder.CloseComponent();

      builder.OpenComponent<MudText>(44);
      builder.AddComponentParameter(45, "Typo", Typo.h6);
      builder.AddComponentParameter(46, "Align", Align.Center);
      builder.AddComponentParameter(47, "Class", "pa-2");
      builder.AddAttribute(48, "ChildContent", (RenderFragment)(text =>
        text.AddContent(49, T.Get(new TranslationRequest("Text.NumberOfPhotosSelected", new { Count = _fileNames.Count })))));
      builder.CloseComponent();
    }

    private void BuildFileChips(RenderTreeBuilder builder)
    {
      // One chip per entry, all with sequence 38 because they come from the same loop body.
      foreach (var fileName in _fileNames)
      {
        builder.OpenComponent<MudChip<string>>(38);
        builder.AddComponentParameter(39, "Size", (Size?)Size.Large);
        builder.AddComponentParameter(40, "Color", (Color?)Color.Dark);
        builder.AddComponentParameter(41, "Text", fileName);
        builder.AddComponentParameter(42, "tabindex", "-1");
        builder.CloseComponent();
      }
    }
  }
}
