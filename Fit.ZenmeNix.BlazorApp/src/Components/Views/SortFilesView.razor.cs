/*
 * Lets the user reorder the current composition product's photos by drag and drop. After the first
 * render a .NET reference goes to the JavaScript helper, which reports the dragged photo via
 * SetDraggedPhoto; drag-over records the hover target and side, and drop asks the order creator to
 * move the photo, then clears the drag state.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public partial class SortFilesView : OrderCreatorViewBase
{
  private DotNetObjectReference<SortFilesView> dotNetRef = null!;
  private string? draggedPhotoId = null;
  private string? dropTargetId = null;
  private bool dropTargetBefore = true;

  [Parameter] public CompositionProductController Controller { get; set; } = null!;

  protected override Task OnParametersSetAsync()
  {
    // A Controller passed by the parent is kept; a missing one is taken from State.
    if (this.State != null && this.Controller == null)
      this.Controller = this.State.GetCurrentCompositionProductController();

    return base.OnParametersSetAsync();
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (firstRender)
    {
      this.dotNetRef = DotNetObjectReference.Create(this);
      await this.JSRuntime.InvokeVoidAsync("sortPhotosDragHelper.setDotNetRef", this.dotNetRef);
    }

    await base.OnAfterRenderAsync(firstRender);
  }

  [JSInvokable]
  public Task SetDraggedPhoto(string photoId)
  {
    this.draggedPhotoId = photoId;
    return Task.CompletedTask;
  }

  private void OnDragOver(DragEventArgs e, string photoId, bool before = true)
  {
    // Re-renders only when the target or side changes, since dragover fires repeatedly.
    if (this.dropTargetId != photoId || before != this.dropTargetBefore)
    {
      this.dropTargetId = photoId;
      this.dropTargetBefore = before;
      this.StateHasChanged();
    }
  }

  private async void OnDrop(string? targetPhotoId, bool before = true)
  {
    if (!string.IsNullOrEmpty(this.dropTargetId))
      await this.Facade.OrderCreator.ChangeSortingPosition(this.draggedPhotoId!, targetPhotoId, before);

    this.draggedPhotoId = null;
    this.dropTargetId = null;
    await this.InvokeAsync(this.StateHasChanged);
  }  
}
