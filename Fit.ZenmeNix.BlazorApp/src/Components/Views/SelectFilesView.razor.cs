/*
 * Renders the order-creator step where the user picks photos: a full-view layout with a toolbar
 * above a virtualized photo grid. The toolbar shows the selected count and has buttons for select
 * all, unselect all, adding a media source, changing the column count and choosing a sort order.
 * The files come from a SelectFilesController, which is either passed in or fetched from the
 * current product controller once State is set. The grid splits the files into rows of
 * State.FileSelectionColumns photos, so Virtualize only has to render rows near the viewport.
 */
using Fit.Base.Services;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.BlazorApp.Components.Parts;
using Fit.ZenmeNix.BlazorApp.Components.ViewLayouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using MudBlazor;

namespace Fit.ZenmeNix.BlazorApp.Components.Views;

public class SelectFilesView:OrderCreatorViewBase
{
  /// <summary>
  /// SVG markup handed to MudIconButton and MudMenu as their Icon values; the toolbar buttons below
  /// use these constants.
  /// </summary>
  private const string SelectAllIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 5h2V3c-1.1 0-2 .9-2 2zm0 8h2v-2H3v2zm4 8h2v-2H7v2zM3 9h2V7H3v2zm10-6h-2v2h2V3zm6 0v2h2c0-1.1-.9-2-2-2zM5 21v-2H3c0 1.1.9 2 2 2zm-2-4h2v-2H3v2zM9 3H7v2h2V3zm2 18h2v-2h-2v2zm8-8h2v-2h-2v2zm0 8c1.1 0 2-.9 2-2h-2v2zm0-12h2V7h-2v2zm0 8h2v-2h-2v2zm-4 4h2v-2h-2v2zm0-16h2V3h-2v2zM7 17h10V7H7v10zm2-8h6v6H9V9z\"/>";
  private const string SelectAllOffIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M3,13h2v-2H3V13z M7,21h2v-2H7V21z M13,3h-2v2h2V3z M19,3v2h2C21,3.9,20.1,3,19,3z M5,21v-2H3C3,20.1,3.9,21,5,21z M3,17h2 v-2H3V17z M11,21h2v-2h-2V21z M19,13h2v-2h-2V13z M19,9h2V7h-2V9z M15,5h2V3h-2V5z M7.83,5L7,4.17V3h2v2H7.83z M19.83,17L19,16.17 V15h2v2H19.83z M21.19,21.19L2.81,2.81L1.39,4.22L4.17,7H3v2h2V7.83l2,2V17h7.17l2,2H15v2h2v-1.17l2.78,2.78L21.19,21.19z M9,15 v-3.17L12.17,15H9z M15,12.17V9h-3.17l-2-2H17v7.17L15,12.17z\"/></g>";
  private const string GalleryAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 7v2.99s-1.99.01-2 0V7h-3s.01-1.99 0-2h3V2h2v3h3v2h-3zm-3 4V8h-3V5H5c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2v-8h-3zM5 19l3-4 2 3 3-4 4 5H5z\"/>";
  private const string ZoomInIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/><path d=\"M12 10h-2v2H9v-2H7V9h2V7h1v2h2v1z\"/>";
  private const string ZoomOutIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14zM7 9h5v1H7z\"/>";
  private const string SortIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h6v-2H3v2zM3 6v2h18V6H3zm0 7h12v-2H3v2z\"/>";

  /// <summary>
  /// Optional; when no controller is supplied, OnParametersSetAsync fetches one from State.
  /// </summary>
  [Parameter]
  public SelectFilesController Controller { get; set; }
    
  /// <summary>
  /// Fetches the controller lazily because State may still be null on the first parameter pass.
  /// Once Controller is non-null, later passes keep it.
  /// </summary>
  protected override Task OnParametersSetAsync()
  {
    if (State is not null && Controller is null)
    {
      Controller = State.GetCurrentProductController().GetSelectFilesController(State);   
    }
    return base.OnParametersSetAsync();
  }
    
  private async Task AddMediaSource()
  {
    await Op(()=>Facade.UserInterface.OpenFlow(new AddMediaSourceFlow()));
  }
    
  /// <summary>
  /// Renders nothing but an empty layout until both State and Controller exist, because the bar and
  /// grid fragments read both. The empty branch uses sequence 5, not 0, so the diff treats it as a
  /// separate frame from the full layout.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    if (State is not null && Controller is not null)
    {
      __builder.OpenComponent<FullViewLayout>(0);
      __builder.AddComponentParameter(1, "BarTitle", T[TranslationKeys.ProductName(State.CurrentProduct.Id)]);
      __builder.AddComponentParameter(2, "Title", T[(TranslationRequest)"View.SelectFiles.Title"]);
      __builder.AddComponentParameter(3, "BarContent", (RenderFragment)BuildBarContent);
      __builder.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildFileGrid);
      __builder.CloseComponent();
    }
    else
    {
      __builder.OpenComponent<FullViewLayout>(5);
      __builder.CloseComponent();
    }
  }

  /// <summary>
  /// The photo count is read each time this fragment renders, so it follows selection changes after
  /// a re-render. Sequence numbers skip from 2 to 3 because 0–2 belong to the MudText block.
  /// </summary>
  private void BuildBarContent(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudText>(0);
    builder.AddComponentParameter(1, "Typo", Typo.body1);
    builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(text =>
      text.AddContent(0, T.Get(new TranslationRequest("Text.NumberOfPhotosSelected", new
      {
        Count = State.GetCurrentProductController().CountSelectedPhotos(State)
      })))));
    builder.CloseComponent();

    // Each helper opens a region under the given sequence number, so every helper can reuse 0, 1,
    // 2 inside without clashing with its siblings.
    AddDivider(builder, 3);
    AddIconButton(builder, 4, "SelectAll", SelectAllIcon, ()=>Op(()=>Controller.OnSelectAll(Facade)));
    AddIconButton(builder, 5, "UnselectAll", SelectAllOffIcon, ()=>Op(()=>Controller.OnUnselectAll(Facade)));
    AddIconButton(builder, 6, "AddMediaSource", GalleryAddIcon, AddMediaSource);
    AddDivider(builder, 7);
    // true passed to ChangeFileSelectionColumns for ZoomIn, false for ZoomOut. The lambdas return
    // that call's Task so they fit the Func<Task> parameter.
    AddIconButton(builder, 8, "ZoomIn", ZoomInIcon, ()=>Facade.OrderCreator.ChangeFileSelectionColumns(true));
    AddIconButton(builder, 9, "ZoomOut", ZoomOutIcon, ()=>Facade.OrderCreator.ChangeFileSelectionColumns(false));

    builder.OpenComponent<MudTooltip>(10);
    builder.AddComponentParameter(11, "Text", T[(TranslationRequest)"ChangePhotoSorting"]);
    builder.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildSortMenu);
    builder.CloseComponent();
  }

  /// <summary>
  /// A vertical divider with horizontal margin, wrapped in a region so its inner sequence numbers
  /// start at 0.
  /// </summary>
  private static void AddDivider(RenderTreeBuilder builder, int sequence)
  {
    builder.OpenRegion(sequence);
    builder.OpenComponent<MudDivider>(0);
    builder.AddComponentParameter(1, "Vertical", true);
    builder.AddComponentParameter(2, "Class", "mx-2");
    builder.CloseComponent();
    builder.CloseRegion();
  }

  /// <summary>
  /// Wraps a MudIconButton in a tooltip whose text is the translation of the tooltip key. The
  /// callback is created with this component as receiver, so Blazor re-renders the view after
  /// onClick's Task completes.
  /// </summary>
  private void AddIconButton(RenderTreeBuilder builder, int sequence, string tooltip, string icon, Func<Task> onClick)
  {
    builder.OpenRegion(sequence);
    builder.OpenComponent<MudTooltip>(0);
    builder.AddComponentParameter(1, "Text", T[(TranslationRequest)tooltip]);
    builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
    {
      content.OpenComponent<MudIconButton>(0);
      content.AddComponentParameter(1, "Icon", icon);
      content.AddComponentParameter(2, "Color", Color.Inherit);
      content.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
      content.CloseComponent();
    }));
    builder.CloseComponent();
    builder.CloseRegion();
  }

  /// <summary>
  /// Offers four fixed entries: name and taken date, each ascending and descending. The two entries
  /// per property share one label key and differ only by the arrow suffix.
  /// </summary>
  private void BuildSortMenu(RenderTreeBuilder builder)
  {
    builder.OpenComponent<MudMenu>(0);
    builder.AddComponentParameter(1, "Icon", SortIcon);
    builder.AddComponentParameter(2, "Color", Color.Inherit);
    builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(items =>
    {
      AddSortItem(items, 0, "Sort.ByName", MediaEntrySortPropertyValue.Name, true);
      AddSortItem(items, 1, "Sort.ByName", MediaEntrySortPropertyValue.Name, false);
      AddSortItem(items, 2, "Sort.ByTakenDate", MediaEntrySortPropertyValue.TakenDate, true);
      AddSortItem(items, 3, "Sort.ByTakenDate", MediaEntrySortPropertyValue.TakenDate, false);
    }));
    builder.CloseComponent();
  }

  /// <summary>
  /// For example, label "Sort.ByName" with ascending false shows the translated text followed by "
  /// ↓". Clicking passes the property and direction to ChangeMediaEntriesSorting through Op.
  /// </summary>
  private void AddSortItem(RenderTreeBuilder builder, int sequence, string label, MediaEntrySortPropertyValue property, bool ascending)
  {
    builder.OpenRegion(sequence);
    builder.OpenComponent<MudMenuItem>(0);
    builder.AddComponentParameter(1, "Label", T[(TranslationRequest)label] + (ascending ? " ↑" : " ↓"));
    builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
      ()=>Op(()=>Facade.OrderCreator.ChangeMediaEntriesSorting(property, ascending))));
    builder.CloseComponent();
    builder.CloseRegion();
  }

  private void BuildFileGrid(RenderTreeBuilder builder)
  {
    builder.OpenComponent<DockPart>(0);
    builder.AddComponentParameter(1, "Top", (RenderFragment)(top =>
    {
      // ItemSize is Virtualize's row-height estimate in pixels for rows not yet measured.
      // OverscanCount adds that many extra rows beyond the visible area.
      const int overscan = 2;
      const float itemSize = 400;
      // Chunk makes rows of FileSelectionColumns photos, and the last row may be shorter: 10 files
      // with 4 columns give rows of 4, 4 and 2. Chunk throws when the column count is below 1.
      // ToList gives Virtualize the ICollection its Items parameter needs.
      var list = Controller.GetSelectableFiles(State).Chunk(State.FileSelectionColumns).ToList(); 

      top.OpenComponent<Virtualize<Photo[]>>(0);
      top.AddComponentParameter(1, "OverscanCount", overscan);
      top.AddComponentParameter(2, "ItemSize", itemSize);
      top.AddComponentParameter(3, "Items", list);
      top.AddComponentParameter(4, "ChildContent", (RenderFragment<Photo[]>)(photos => row => BuildPhotoRow(row, photos)));
      top.CloseComponent();
    }));
    builder.CloseComponent();
  }

  /// <summary>
  /// The CSS grid always has FileSelectionColumns equal columns, so a short last row leaves empty
  /// cells instead of stretching its photos.
  /// </summary>
  private void BuildPhotoRow(RenderTreeBuilder builder, Photo[] photos)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "style", $"display: grid; grid-template-columns: repeat({State.FileSelectionColumns}, 1fr)");
    builder.AddAttribute(2, "class", "gap-2 pb-2");
    // Keys the row by its joined photo Ids, so a row whose membership changes after sorting or a
    // column change is rebuilt instead of patched.
    builder.SetKey(string.Join(',',photos.Select(x=>x.Id)));
    foreach (var photo in photos)
    {
      builder.OpenElement(3, "div");
      builder.AddAttribute(4, "class", "c-fill");
      // The key joins the photo Id and the column count, e.g. "7,3" for photo 7 at 3 columns.
      // Changing the zoom therefore recreates every PhotoPart instead of reusing it at a new size.
      builder.SetKey(string.Join(',',photo.Id,State.FileSelectionColumns));
      builder.OpenComponent<PhotoPart>(5);
      builder.AddComponentParameter(6, "Photo", photo);
      builder.CloseComponent();
      builder.CloseElement();
    }
    builder.CloseElement();
  }
}
