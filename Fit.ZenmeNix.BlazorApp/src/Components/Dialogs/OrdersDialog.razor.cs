/*
 * Shows the stored orders in a dialog, each broken into printable lines with preview pages, and
 * lets the user print, open, export or delete an order. LoadOrders reads every order from the
 * database and builds its lines through GetOrderLines, which also marks each page printed if it
 * appears in a printed queue entry. The printing-info methods do not read the database for status;
 * they filter the shared PrintingState into a PrinterQueueDocument, whose counts drive progress
 * and button state. Database reads run under a lock on the database object, and printing requests
 * go through ModifyPrintingStatus, which checks every product of the order before forwarding the
 * request.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.OrderEnvelopeProcessor;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Orders;
using Fit.Base.Utils;
using static Fit.ZenmeNix.Shared.HostMessages;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Collections.Immutable;
using static Fit.ZenmeNix.Application.UserInterface.FlowKeys;

namespace Fit.ZenmeNix.BlazorApp.Components.Dialogs;

public partial class OrdersDialog: OrderCreatorViewBase
{
  /// <summary>
  /// Supplied by the enclosing MudBlazor dialog; Open uses it to close the dialog.
  /// </summary>
  [CascadingParameter]
  private IMudDialogInstance MudDialog { get; set; } = null!;

  /// <summary>
  /// Queue pages and confirmed page ids that the printing-info methods filter; nothing in this
  /// class assigns it.
  /// </summary>
  public Fit.ZenmeNix.Application.OrderEnvelopeProcessor.State PrintingState { get; set; } = null!;

  /// <summary>
  /// True when at least one queue page covering this single page has the Printed status.
  /// </summary>
  public bool GetOrderLinePagePrintingInfo(string orderId, string orderPageId) =>
    GetOrderLinePrintingInfo(orderId, [orderPageId]).Printed > 0;

  public PrinterQueueDocument GetOrderLinePrintingInfo(string orderId, List<string> orderPageIds)
  {
    // First keeps only this order's queue pages, then only those sharing at least one id with the
    // request; e.g. a request for ["a"] keeps a queue page covering ["a","b"].
    var orderPrintingInfo = PrintingState
      .Pages
      .Where(x => x.OrderId == orderId)
      .ToList();

    orderPrintingInfo = orderPrintingInfo
      .Where(x => x.OrderPageIds.Intersect(orderPageIds).Any())
      .ToList();

    // The third argument becomes IsPreparing: true when any requested id is among the confirmed
    // page ids.
    return new(
      orderPageIds,
      orderPrintingInfo, 
      PrintingState.ConfirmedOrderPageIds.Intersect(orderPageIds).Any()
    );
  }

  public PrinterQueueDocument GetOrderPrintingInfo(string orderId)
  {
    // Other methods that lock this same object cannot run their reads while the order is loaded
    // here.
    lock (DatabaseContext.Database)
    {
      var database = DatabaseContext.Database;
      var order = database.GetCollection<Order>().FindById(orderId);

      var allPages = new List<string>();
      // Print ids and composition page ids are merged; Distinct drops ids that occur in both.
      allPages.AddRange(order.Prints.Select(x => x.Id));
      allPages.AddRange(order.Compositions.SelectMany(x => x.Pages).Select(x => x.Id));

      return GetOrderLinePrintingInfo(orderId, allPages.Distinct().ToList());
    }
  }

  public async Task ModifyPrintingStatus(string orderId, List<string> orderPageIds, ModifyPrintingStatusAction action)
  {
    // Only the Print action is checked; other actions are forwarded without inspecting products.
    if (action == ModifyPrintingStatusAction.Print)
    {
      // The flag is collected inside the lock because C# does not allow await in a lock body, so
      // the message box is shown only after the lock is released.
      bool canPrint = true;
      var database = DatabaseContext.Database;

      lock (database)
      {
        var order = database.GetCollection<Order>().FindById(orderId);

        foreach (var print in order.Prints)
        {
          // Catalog lookup here ignores case; the loop does not stop at the first failure, and one
          // unprintable product blocks the whole request even if only some pages were asked for.
          var product = State.Catalog.Products.FirstOrDefault(x => x.Id.SafeEquals(print.ProductId, StringComparison.OrdinalIgnoreCase));

          if (!State.CanPrint(product, print.ProductOptions))
          {
            canPrint = false;
          }
        }
        
        foreach (var composition in order.Compositions)
        {
          var product = State.Catalog.Products.FirstOrDefault(x => x.Id.SafeEquals(composition.ProductId, StringComparison.OrdinalIgnoreCase));

          if (!State.CanPrint(product, composition.ProductOptions))
          {
            canPrint = false;
          }
        }
      }

      if (!canPrint)
      {
        await Facade.UserInterface.ShowMessageBox(new()
        {
          Title = T["Error"],
          Message = T["CannotPrintOrder"]
        });
        return;
      }
    }
    
    await Facade.OrderEnvelopeProcessor.ModifyPrintingStatus(orderId, orderPageIds, action);
    // Re-renders through the component's dispatcher after the processor has changed the printing
    // status.
    await InvokeAsync(StateHasChanged);
  }

  protected override async Task OnInitializedAsync()
  {
    await base.OnInitializedAsync();
    // Runs after base initialization so the printing state is refreshed when the dialog first
    // opens.
    await Facade.OrderEnvelopeProcessor.UpdatePrintingState();
  }

  protected override void OnParametersSet()
  {
    base.OnParametersSet();
    // The order list is rebuilt on every parameter update, not only on first render.
    LoadOrders();
  }

  private async Task Delete(string orderId)
  {
    var result = await DialogService.ShowMessageBox(new MessageBoxOptions
    {
      Title = T["Confirmation"],
      Message = T["Confirmation.Delete"],
      YesText = T["Ok"],
      CancelText = T["Cancel"]
    });

    // ShowMessageBox returns a nullable bool; only an explicit Yes (true) deletes, while Cancel or
    // dismissal leave the order untouched.
    if (result == true)
    {
      var collection = DatabaseContext.Database.GetCollection<Order>();
      collection.Delete(orderId);
      LoadOrders();
      await InvokeAsync(StateHasChanged);
    }
  }
  
  private async Task Export(string orderId)
  {
    System.IO.DirectoryInfo? folder = null;
    if(true)
    {
      // Send yields a task whose result is itself a task, hence the double await; the inner result
      // is cast to the directory-selection response.
      var fsDialogResult = await await Facade.HostMessageManager.Send(JSRuntime, new SelectDirectory()
      {
        ShowNewFolderButton = true
      }) as SelectDirectory.Response;

      // An empty selection ends the export with no files copied.
      if (fsDialogResult.SelectedDirectory.HasContent())
      {
        folder = new System.IO.DirectoryInfo(fsDialogResult.SelectedDirectory);
      }
      else
      {
        return;
      }
    }

    var database = DatabaseContext.Database;
    var orderDir = DatabaseContext.OrdersDirectory.GetChildDirectory(orderId);
    var order = database.GetCollection<Order>().FindById(orderId);

    // A null media list is treated as empty.
    foreach (var mediaFile in order.MediaFiles ?? new List<OrderMediaFile>())
    {
      var srcFilePath = orderDir.GetChildFile(mediaFile.FileName);
      var dstFilePath = folder.GetChildFile(mediaFile.FileName);

      // The original name is preferred for the copy; e.g. FileName "x1.jpg" with OriginalFileName
      // "beach.jpg" is written as "beach.jpg" in the chosen folder.
      if (mediaFile.OriginalFileName.HasContent())
      {
        dstFilePath = folder.GetChildFile(mediaFile.OriginalFileName);
      }
      
      // Existing files are overwritten, so two media files with the same destination name leave
      // only the later one.
      srcFilePath.CopyTo(dstFilePath.FullName, true);
    }
  }

  private List<OrderLineInfo> GetOrderLines(Order order)
  {
    // Monitor locks are reentrant, so this lock is also taken when called from LoadOrders, which
    // already holds it.
    lock (DatabaseContext.Database)
    {
      var orderDir = DatabaseContext.OrdersDirectory.GetChildDirectory(order.Id);
      var result = new List<OrderLineInfo>();

      // Flattened ids of every page that appears in a queue entry for this order with status
      // Printed.
      var allPrinted = DatabaseContext.Database.GetCollection<PrinterQueueDocumentPage>()
        .Find(x => x.OrderId == order.Id && x.Status == PrinterQueueDocumentPageStatus.Printed)
        .SelectMany(x => x.OrderPageIds)
        .ToList();

      // Prints of the same product and variant name form one line; e.g. two prints with quantities
      // 2 and 3 give one line of quantity 5, with pages ordered by Position.
      foreach (var s in order.Prints
                 .GroupBy(x => x.ProductId + State.Catalog.Products
                   .Single(p => p.Id == x.ProductId).GetVariantName(x.ProductOptions))
                 .OrderBy(x => x.Key))
      {
        var orderPage = s.First();
        // Single throws if the product id matches no catalog entry or more than one; this
        // comparison is case-sensitive, unlike the lookup in ModifyPrintingStatus.
        var product = State.Catalog.Products.Single(p => p.Id == orderPage.ProductId);

        result.Add(new()
        {
          Description = product.GetVariantName(orderPage.ProductOptions),
          Product = product,
          ProductOptions = orderPage.ProductOptions.ToImmutableDictionary(),
          Quantity = s.Sum(x => x.Quantity), 
          Pages = s
            .OrderBy(x => x.Position)
            .Select(x => new OrderLinePage()
            {
              Id = x.Id, 
              Printed = allPrinted.Contains(x.Id), 
              Path = orderDir
                .GetChildDirectory("Previews", false)
                .GetChildFile(x.Id + ".png")
            })
            .ToImmutableList()
        });
      }

      // Each composition becomes its own line without grouping, and these lines follow all print
      // lines.
      foreach (var composition in order.Compositions)
      {
        var product = State.Catalog.Products.Single(a => a.Id == composition.ProductId);

        var info2 = new OrderLineInfo()
        {
          Description = product.GetVariantName(composition.ProductOptions),
          Product = product,
          ProductOptions = composition.ProductOptions.ToImmutableDictionary(),
          Quantity = composition.Quantity, 
          Pages = composition.Pages
            .OrderBy(x => x.Position)
            .Select(t => new OrderLinePage()
            {
              Id = t.Id, 
              Printed = allPrinted.Contains(t.Id), 
              Path = orderDir
                .GetChildDirectory("Previews", false)
                .GetChildFile(t.Id + ".png")
            })
            .ToImmutableList()
        };

        result.Add(info2);
      }

      return result;
    }
  }

  private void LoadOrders()
  {
    // The list is cleared and refilled, so orders deleted elsewhere disappear on the next load.
    orders.Clear();
    var database = DatabaseContext.Database;
    lock (database)
    {
      var orderCollection = database.GetCollection<Order>();
      var orderList = orderCollection.FindAll().ToList();

      foreach (var order in orderList)
      {
        orders.Add(new()
        {
          OrderId = order.Id,
          OrderName = order.Name,
          Date = order.DateTime,
          Lines = GetOrderLines(order).ToImmutableList()
        });
      }
    }
  }

  private async Task Open(string orderId)
  {
    // The dialog closes first, then the CreateOrder flow ends with a result asking to open this
    // order.
    MudDialog.Close(DialogResult.Cancel);

    await Facade.UserInterface.CloseFlow("CreateOrder",
      CreateOrder.Results.OpenOrder(orderId));
  }

  private async Task PrintCurrent(string orderId, string orderPageId)
  {
    await ModifyPrintingStatus(orderId, [orderPageId], ModifyPrintingStatusAction.Print);
  }

  private async Task PrintToEnd(string orderId, string orderPageId, List<string> all)
  {
    // Prints from this page to the end of the list; e.g. all = [p1,p2,p3] and p2 sends [p2,p3]; an
    // id not found gives -1, and Skip(-1) sends the whole list.
    var index = all.IndexOf(orderPageId);

    await ModifyPrintingStatus(orderId, all.Skip(index).ToList(), ModifyPrintingStatusAction.Print);
  }

  private List<OrderInfo> orders = [];

  private string selectedOrderPageId = string.Empty;

  public record OrderPrintingInfo(
    string OrderId, 
    int NotPrinted, 
    int SentToThePrinter, 
    int Printed);

  public record OrderLinePrintingInfo(
    string OrderId, 
    int NotPrinted, 
    int SentToThePrinter, 
    int Printed);

  public record OrderLinePagePrintingInfo(
    string Id, 
    int Status);

  public class OrderInfo
  {
    public DateTime Date { get; init; }
    public string OrderId { get; init; } = null!;
    public string OrderName { get; init; } = null!;
    public ImmutableList<OrderLineInfo> Lines { get; init; } = [];
  }

  public record OrderLineInfo
  {
    public int Quantity { get; init; } = 1;
    public string Description { get; init; } = null!;
    public Product Product { get; init; } = null!;
    public ImmutableDictionary<string, string> ProductOptions { get; init; } = ImmutableDictionary<string, string>.Empty;
    public ImmutableList<OrderLinePage> Pages { get; init; } = ImmutableList<OrderLinePage>.Empty;
  }

  public record OrderLinePage
  {
    public int Position { get; init; }
    public string Id { get; set; } = null!;
    public System.IO.FileInfo Path { get; set; } = null!;
    public bool Printed { get; set; }
    
    /// <summary>
    /// The full path is escaped into one URL segment; the tick-count query gives each call a
    /// different URL.
    /// </summary>
    public string Url()
    {
      var p = Path.FullName;
      var escapedPath = Uri.EscapeDataString(p);

      return $"/api/files/{escapedPath}?v={DateTime.Now.Ticks}";
    }
  }

  /// <summary>
  /// Summarizes only the queue pages passed in; every count below is recomputed from them on each
  /// access.
  /// </summary>
  public class PrinterQueueDocument(
    List<string> orderPageIds, 
    List<PrinterQueueDocumentPage> pages,
    bool isPreparing)
  {
    public bool CanPause => NotPrinted > 0;
    public bool CanPrint => true;
    public bool CanResume => Paused > 0;
    public bool CanStop => NotPrinted > 0 || Paused > 0 || SentToThePrinter > 0;

    public int Deleted => pages.Count(x => x.Status == PrinterQueueDocumentPageStatus.Deleted);

    /// <summary>
    /// True when at least one non-deleted queue page exists and some requested id is covered by
    /// none of them; e.g. ids [a,b] with non-deleted pages covering only [a] gives true, and no
    /// non-deleted pages gives false.
    /// </summary>
    public bool HasUnprocessedPages => pages
      .Where(x => x.Status != PrinterQueueDocumentPageStatus.Deleted)
      .ToList() is var unprintedItems && unprintedItems.Count > 0 && orderPageIds
      .Except(unprintedItems.SelectMany(y => y.OrderPageIds)).Any();

    public bool IsPreparing => isPreparing;

    /// <summary>
    /// False for an empty id list; otherwise every requested id must lie in some Printed queue
    /// page.
    /// </summary>
    public bool IsPrintedAll => orderPageIds.Count > 0 && orderPageIds.All(x => pages.Any(y =>
      y.Status == PrinterQueueDocumentPageStatus.Printed && y.OrderPageIds.Contains(x)));

    public bool IsPrinting => NotPrinted > 0 || SentToThePrinter > 0;

    public int NotPrinted => pages
      .Count(x => x.Status == PrinterQueueDocumentPageStatus.NotPrinted);

    public int Paused => pages
      .Count(x => x.Status == PrinterQueueDocumentPageStatus.Paused);

    public int Printed => pages
      .Count(x => x.Status == PrinterQueueDocumentPageStatus.Printed);

    /// <summary>
    /// Buffer counts pages printed or sent to the printer, while ProgressMax counts every
    /// non-deleted page; archived pages are left out of all three progress values.
    /// </summary>
    public int ProgressBufferValue => pages
      .Count(x => !x.Archived && (x.Status == PrinterQueueDocumentPageStatus.Printed || x.Status == PrinterQueueDocumentPageStatus.SentToThePrinter));

    public int ProgressMax => pages
      .Count(x => !x.Archived && x.Status != PrinterQueueDocumentPageStatus.Deleted);

    public int ProgressValue => pages
      .Count(x => !x.Archived && x.Status == PrinterQueueDocumentPageStatus.Printed);

    public int SentToThePrinter => pages
      .Count(x => x.Status == PrinterQueueDocumentPageStatus.SentToThePrinter);
  }
}
