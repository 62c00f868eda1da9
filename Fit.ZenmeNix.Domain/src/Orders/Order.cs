/*
 * Turns an order's loose prints and compositions into printable envelope pages. GetEnvelopes first
 * groups loose prints by product and paper options, orders duplex copies so front and back sides
 * alternate, and expands each print through the catalog product into physical pages. It then
 * renders each composition once per copy into new flexy page JSON files in the given directory.
 * Every page lands in one Confirmed envelope, and a final pass gives consecutive duplex pages that
 * share output settings a common DuplexPairId. The directory must already hold the source flexy
 * page files, because they are read from it.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;
using Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Fit.ZenmeNix.Domain.Orders
{
    public class Order
    {
        /// <summary>
        /// Builds the envelope list, reading source flexy pages from directory and writing rendered
        /// composition pages back into it, so each call adds new files. With useQuantities false,
        /// each composition is rendered once, and a loose print is emitted once unless it is a
        /// duplex print with a non-positive Quantity, which is dropped.
        /// </summary>
        public List<OrderEnvelope> GetEnvelopes(CatalogData catalog, OutputProfileAvailability availability, DirectoryInfo directory, bool useQuantities)
        {
            // Nothing here sets this to false, so each print group and each composition copy gets
            // a fresh printerGroup ID.
            var newPrintJobGroup = true;
            var printerGroup = IdGenerator.GenerateId();
            var macroPrintJobs = new List<OrderEnvelope>();

            try
            {
                // All pages from both the print and composition passes are added to this one
                // envelope.
                var orderConfirmedMacroPrintJob = new OrderEnvelope()
                {
                    OrderId = Id,
                    Status = OrderEnvelopeStatus.Confirmed,
                    Number = IdGenerator.GenerateId()
                };
                macroPrintJobs.Add(orderConfirmedMacroPrintJob);

                // The key is ProductId plus whichever of the four option values are present, in
                // that order, e.g. "P1,Duplex,A4,Matte,Gloss"; missing options are skipped, not
                // left blank.
                foreach (var printGroup in Prints.GroupBy(x =>
                {
                    var array = new List<string>() { x.ProductId };
                    foreach (var item in new[] { "PrintSides", "Format", "PaperType", "PaperFinish" })
                    {
                        if (x.ProductOptions.TryGetValue(item, out var value))
                        {
                            array.Add(value);
                        }
                    }
                    return string.Join(",", array);
                }))
                {
                    // PrintSides is part of the group key, so when present it matches across the
                    // group; when absent, the group is treated as Simplex.
                    var useDuplex = printGroup.First().ProductOptions.GetValueOrDefault("PrintSides", "Simplex") == "Duplex";

                    if (newPrintJobGroup)
                    {
                        // Generiraj ID za sljedeću grupu print jobova
                        printerGroup = IdGenerator.GenerateId();
                    }

                    var pagesToPrint = new List<OrderPage>();
                    if (useDuplex)
                    {
                        // Ova logika služi za predočavanje print poslova koji koriste duplex. 
                        // Prolazi se kroz sve stranice (OrderPage) i stvaraju se nove stranice tako da se duplex dvostrane naravnaju. 
                        // Npr. u izvorniom podatku stranica 1 ima quantity 3, a stranica 2 ima quantity 2
                        // U rezultatu će se nakon ove logike nalaziti 5 stranica poredanih: 1, 2, 1, 2, 1
                        // Tako će se za duplex pravilno ispisati dvostrane: 1+2, 1+2, 1.

                        var list = new LinkedList<(OrderPage page, int quantity)>();
                        foreach (var page in printGroup)
                        {
                            // Pages with zero or negative Quantity are dropped here even when
                            // useQuantities is false.
                            if (page.Quantity > 0)
                            {
                                list.AddLast((page, useQuantities ? page.Quantity : 1));
                            }
                        }
                        // The queue rotates one copy at a time. With quantities 3 and 2 the order
                        // is 1, 2, 1, 2, 1. Without useQuantities each page is queued once.
                        while (list.Count > 0)
                        {
                            var head = list.First();
                            list.RemoveFirst();
                            pagesToPrint.Add(head.page);
                            if (head.quantity > 1)
                            {
                                list.AddLast((head.page, head.quantity - 1));
                            }
                        }
                    }
                    else
                    {
                        // Ostaje izvorni popis print stranica.
                        foreach (var page in printGroup)
                        {
                            // Zero or negative Quantity adds nothing when useQuantities is true;
                            // with it false, every page is emitted exactly once.
                            var count = useQuantities ? page.Quantity : 1;
                            for (var i = 0; i < count; i++)
                            {
                                pagesToPrint.Add(page);
                            }
                        }
                    }

                    foreach (var print in pagesToPrint)
                    {
                        var quantity = useQuantities ? print.Quantity : 1;
                        {
                            // First throws if the catalog lacks the product; the exception leaves
                            // through the rethrowing catch.
                            var product = catalog.Products.First(x => x.Id == print.ProductId);
                            var selectedOptions = new SelectedOptions();
                            // Copies the print's option values into SelectedOptions, so the
                            // catalog product can resolve its physical pages and output profile
                            // options.
                            print.ProductOptions.ToList().ForEach(x => selectedOptions[x.Key] = x.Value);
                            var selectedOptionsContext = new SelectedOptionsContext
                            {
                                OutputProfileAvailability = availability,
                                ProductConfiguration = product.Configuration,
                                ProductOptions = catalog.ProductOptions.ToDictionary(),
                                SelectedOptions = selectedOptions
                            };

                            // The source flexy page is read from the directory by its stored file
                            // name; a missing file makes ReadAllText throw.
                            var jsonFlexyPage = directory.GetChildFile(print.FlexyPageFileName);
                            var flexyPage = FlexyPage.Deserialize(File.ReadAllText(jsonFlexyPage.FullName));
                            // One flexy page goes in; each resulting physical page becomes one
                            // envelope page.
                            var physicalPages = product.GetPhysicalPages(selectedOptionsContext, [flexyPage]);

                            foreach (var page in physicalPages)
                            {
                                // Overwritten on every physical page, so the envelope ends up with
                                // the output profile of the last page added.
                                orderConfirmedMacroPrintJob.OutputProfileId = page.OutputProfile.Id;

                                // Loose prints keep their original file name, and repeated copies
                                // of a print produce entries with the same Position and
                                // OrderPageIds.
                                orderConfirmedMacroPrintJob.Pages.Add(new OrderEnvelopePage
                                {
                                    PrinterGroup = printerGroup,
                                    ProductId = print.ProductId,
                                    ProductOptions = print.ProductOptions,
                                    Position = print.Position,
                                    FlexyPageFileName = jsonFlexyPage.Name,
                                    OrderId = Id,
                                    OutputProfileOptions = page.OutputProfileOptions.ToDictionary(),
                                    OrderPageIds = [print.Id]
                                });
                            }
                        }
                    }
                }

                foreach (var composition in Compositions)
                {
                    // Each copy repeats the whole render, writing its own new JSON files and
                    // getting its own printer group.
                    for (var i = 0; i < (useQuantities ? composition.Quantity : 1); i++)
                    {
                        if (newPrintJobGroup)
                        {
                            // Generiraj ID za sljedeću grupu print jobova
                            printerGroup = IdGenerator.GenerateId();
                        }

                        var product = catalog.Products.First(x => x.Id == composition.ProductId);
                        var selectedOptions = new SelectedOptions();
                        composition.ProductOptions.ToList().ForEach(x => selectedOptions[x.Key] = x.Value);
                        var selectedOptionsContext = new SelectedOptionsContext
                        {
                            OutputProfileAvailability = availability,
                            ProductConfiguration = product.Configuration,
                            ProductOptions = catalog.ProductOptions.ToDictionary(),
                            SelectedOptions = selectedOptions
                        };
                        var useDuplex = selectedOptions.GetValueOrDefault("PrintSides", "Simplex") == "Duplex";

                        var flexyPages = new List<FlexyPage>();
                        var flexyPagesMap = new Dictionary<string, string>();
                        // Pages load in Position order, and the map records which composition page
                        // each flexy page ID came from.
                        foreach (var page in composition.Pages.OrderBy(x => x.Position))
                        {
                            var jsonFlexyPage = directory.GetChildFile(page.FlexyPageFileName).FullName;
                            var flexyPage = FlexyPage.Deserialize(File.ReadAllText(jsonFlexyPage));
                            flexyPages.Add(flexyPage);
                            // If two files yield the same flexy page ID, the later page overwrites
                            // the earlier entry.
                            flexyPagesMap[flexyPage.Id] = page.Id;
                        }

                        var physicalPages = product.GetPhysicalPages(selectedOptionsContext, flexyPages);
                        if (product.PrintInReverseOrder())
                        {
                            // Duplex, matched case-insensitively, reverses by front-and-back
                            // pairs; any other value reverses single pages.
                            var divisor = selectedOptions.TryGetValue("PrintSides", out var printSides) && StringUtils.SafeEquals(printSides, "Duplex",
                                StringComparison.OrdinalIgnoreCase)
                                ? 2
                                : 1;
                            // Reversal only runs when the count divides evenly: duplex pages 0–5
                            // become 4,5,2,3,0,1, while five duplex pages stay as they are.
                            if (physicalPages.Count % divisor == 0)
                            {
                                var list = new List<PhysicalPage>();
                                var index2 = physicalPages.Count - divisor;
                                while (index2 >= 0)
                                {
                                    for (var j = 0; j < divisor; j++)
                                    {
                                        list.Add(physicalPages[index2 + j]);
                                    }

                                    index2 -= divisor;
                                }
                                physicalPages = list;
                            }
                        }

                        // Position restarts at 0 for each composition copy and follows the
                        // possibly reversed physical order.
                        var index = 0;
                        foreach (var pPage in physicalPages)
                        {
                            // Each physical page is saved as a new JSON file named by a fresh ID
                            // plus ".json" in the same directory.
                            var flexyPageFileName = IdGenerator.GenerateId() + ".json";
                            var jsonFlexyPage = directory.GetChildFile(flexyPageFileName);

                            var flexyPage = pPage.GetPhysicalFlexyPage();
                            File.WriteAllText(jsonFlexyPage.FullName, flexyPage.Serialize());
                            orderConfirmedMacroPrintJob.OutputProfileId = pPage.OutputProfile.Id;

                            // OrderPageIds lists the composition pages whose flexy page IDs appear
                            // among this physical page's flexy pages, in the map's enumeration
                            // order.
                            orderConfirmedMacroPrintJob.Pages.Add(new OrderEnvelopePage
                            {
                                PrinterGroup = printerGroup,
                                ProductId = composition.ProductId,
                                ProductOptions = composition.ProductOptions,
                                Position = index++,
                                FlexyPageFileName = flexyPageFileName,
                                OrderId = Id,
                                OutputProfileOptions = pPage.OutputProfileOptions.ToDictionary(),
                                OrderPageIds = flexyPagesMap.Where(x => pPage.FlexyPages.Select(z => z.Id).Contains(x.Key)).Select(x => x.Value).ToList()
                            });
                        }
                    }
                }

                // Automatski popunjavanje DuplexPairId promjenjivih lista print stranica
                foreach (var envelope in macroPrintJobs)
                {
                    // Pages are grouped by their output profile option values, and only groups
                    // whose first page has PrintSides Duplex (case-insensitive) are paired.
                    foreach (var group in
                             envelope.Pages.GroupBy(page => page.GetOutputProfileOptionsKey()).Where(group =>
                                 group.First().OutputProfileOptions.TryGetValue("PrintSides", out var printSides) && StringUtils.SafeEquals(printSides,
                                     "Duplex",
                                     StringComparison.OrdinalIgnoreCase)))
                    {
                        // Provedi chunkiranje između grupa page print jobova na chunkove od po 2.
                        foreach (var pagesChunk in group.Chunk(2))
                        {
                            // Pairs form in insertion order across the whole envelope, not per
                            // PrinterGroup: pages a,b,c,d,e give a+b, c+d, and e alone with its
                            // own ID.
                            var localDuplexPairId = IdGenerator.GenerateId();
                            foreach (var page in pagesChunk)
                            {
                                // Pages outside duplex groups keep the distinct ID each got on
                                // construction.
                                page.DuplexPairId = localDuplexPairId;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so callers see the exception
                // unchanged.
                throw;
            }

            // Holds exactly the single envelope created above.
            return macroPrintJobs;
        }

        public void Process(CatalogData catalog, OutputProfileAvailability availability)
        {
        }

        /// <summary>
        /// Each composition is rendered as a whole product through its catalog entry, Quantity
        /// times when quantities are used.
        /// </summary>
        public List<OrderComposition> Compositions { get; init; } = new List<OrderComposition>();

        public DateTime DateTime { get; set; }

        public string Id { get; set; } = IdGenerator.GenerateId();

        public List<OrderMediaFile> MediaFiles { get; init; } = new List<OrderMediaFile>();

        public string Name { get; set; }

        /// <summary>
        /// Loose pages that GetEnvelopes groups by product and paper options before expansion.
        /// </summary>
        public List<OrderPage> Prints { get; init; } = new List<OrderPage>();

        public OrderProcessStatus ProcessStatus { get; set; }
    }
}
