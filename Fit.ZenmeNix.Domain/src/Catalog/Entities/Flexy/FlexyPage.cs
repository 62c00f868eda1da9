/*
 * Models one page as a list of items placed in page units, plus several areas (background, layout,
 * content) used for placement. Items enter by drag and drop, clipart, text or user images. Adding
 * a user image selects a layout from the FlexyPageContext, and ApplyLayout lets the layout rebuild
 * the page, then puts the earlier user images and their settings back into the new image slots.
 * Copying from another page rescales positions by the ratio of the two LayoutAreas. Rendering
 * draws items into an SVG in ZIndex order, and JSON round-trips keep item subtypes through type
 * names.
 */
using Fit.Base.Abstractions;
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.Cliparts;
using Fit.ZenmeNix.Domain.Catalog.Entities.ProductOptions.PageLayouts;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using Fit.ZenmeNix.Domain.Standalone;
using Force.DeepCloner;
using Newtonsoft.Json;
using Svg;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Passed unchanged to each item's GetSvgElement. Width and Height are fixed at construction and
/// form the box the page is fitted into.
/// </summary>
public class GetSvgDocumentOptions {
	public GetSvgDocumentOptions(double width, double height) {
		this.Width = width;
		this.Height = height;
	}

	public bool Embedded { get; set; }

	/// <summary>
	/// Kimenet magassága.
	/// </summary>
	public double Height { get; }

	public bool HrefPhysicalFiles { get; set; }
	public bool IsCropEditor { get; set; }
	public bool IsEditorMode { get; set; }
	public bool UseOriginalFiles { get; set; }

	/// <summary>
	/// Kimenet szélessége.
	/// </summary>
	public double Width { get; }
}

public class FlexyPage {
	/// <summary>
	/// A new settings object is created on each access. TypeNameHandling.Auto writes type names for
	/// items whose runtime type differs from the declared FlexyPageItem, so Deserialize can rebuild
	/// the concrete subclasses.
	/// </summary>
	private static JsonSerializerSettings jsonSerializerSettings => new JsonSerializerSettings {
		TypeNameHandling = TypeNameHandling.Auto,
		DefaultValueHandling = DefaultValueHandling.Ignore,
	};

	[JsonIgnore]
	public List<FlexyImage> AllUsedImages {
		get {
			// Walks nested items too through GetAllFlexyImages, and accepts any KnownType, whereas
			// UserImages looks only at top-level items with KnownType None.
			return this.GetAllFlexyImages().Where(x => x.Source == FlexyImageSource.User && x.SourceId.HasContent()).ToList();
		}
	}

	/// <summary>
	/// Alkalmazott oldalháttér.
	/// </summary>
	[JsonIgnore]
	public FlexyPageItem? AppliedBackground { get; set; }

	/// <summary>
	/// Alkalmazott oldalelrendezés.
	/// </summary>
	[JsonIgnore]
	public ProductPageLayout? AppliedLayout { get; set; }

	/// <summary>
	/// A rendezőpanelen látszódó terület.
	/// </summary>
	public Rect BackgroundArea { get; set; }

	public Rect ContentArea { get; set; }

	/// <summary>
	/// Méter dimenziójú magasság.
	/// </summary>
	public double Height { get; set; }

	/// <summary>
	/// Van-e olyan belső kép, amely épp betöltődik, nem definitív állapot!
	/// </summary>
	public bool IsLoading {
		// Only top-level items are checked; images nested inside other items are not.
		get { return this.Items.Any(x => x is FlexyImage flexyImage && flexyImage.IsLoading); }
	}

	/// <summary>
	/// A rendezőpanelen látszódó területen belül a lap fizikai szélei.
	/// </summary>
	public Rect LayoutArea { get; set; }

	public string? LogicalPageType { get; set; }

	/// <summary>
	/// Az elemek z-index sorrendbe rakva.
	/// </summary>
	public List<FlexyPageItem> OrderedItems {
		// OrderBy is stable, so items with equal ZIndex keep their list order. GetSvgDocument
		// draws in this order, so later items cover earlier ones.
		get { return this.Items.OrderBy(i => i.ZIndex).ToList(); }
	}

	/// <summary>
	/// A rendezőpanelen látszódó területen belül a lap fizikai szélei. Az alkalmazott
	/// mintától független.
	/// </summary>
	public Rect OriginalLayoutArea { get; set; }

	public Rect? SafeMargin { get; set; }

	[JsonIgnore]
	public List<FlexyImage> UserImages {
		// This count drives layout selection in AddUserImage, and its order decides which slot
		// each image refills in ApplyLayout.
		get { return this.Items.OfType<FlexyImage>().Where(x => x.KnownType == FlexyPageItemKnownType.None && x.Source == FlexyImageSource.User).ToList(); }
	}

	/// <summary>
	/// Méter dimenziójú szélesség.
	/// </summary>
	public double Width { get; set; }

	public static FlexyPage? Deserialize(string json) {
		// Uses the same settings as Serialize, so type names written there resolve back to item
		// subclasses.
		return JsonConvert.DeserializeObject<FlexyPage>(json, jsonSerializerSettings);
	}

	/// <summary>
	/// Elhelyezi az áthúzott elemet ezen az oldalon. Visszaadja, hogy sikerült-e.
	/// </summary>
	/// <returns></returns>
	public bool AcceptDrop(FlexyAcceptDropArgs args) {
		// A FlexyImage is centered on the normalized drop point, while any other page item is
		// appended with its current coordinates. Any other source, including null, returns false
		// and leaves the page unchanged.
		switch (args.DragSource) {
			case FlexyImage flexyImage:
				this.AddFlexyImage(flexyImage, args.NormX, args.NormY);
				return true;
			case FlexyPageItem flexyPageItem:
				this.Items.Add(flexyPageItem);
				return true;
		}

		return false;
	}

	public void AddClipart(ProductClipart clipart, double normX, double normY) {
		var item = clipart.GetPageItem();
		var dimension = clipart.GetSize();

		// With no known size, the clipart is stretched over the whole page.
		if (dimension == null) {
			// Ilyenkor nincs képaránytisztelet, aminek kellene.
			item.X = 0;
			item.Y = 0;
			item.Width = this.Width;
			item.Height = this.Height;
		} else {
			// Itt van a képarány megtartása, belső eleme lesz.
			var inner = new Size(this.Width / 2, this.Height / 2).Inner(dimension, false);

			item.X = 0;
			item.Y = 0;
			item.Width = inner.Width;
			item.Height = inner.Height;

			// When the last item in the list is a clipart, the new one is offset from it by 1/30
			// of the page on each axis (0.01 on a 0.3-wide page), giving a cascade. Each axis
			// wraps to 0 separately when the item would cross the right or bottom edge.
			var fPageItem = this.Items.LastOrDefault();

			if (fPageItem is { KnownType: FlexyPageItemKnownType.Clipart }) {
				item.X = fPageItem.X + (this.Width / 30.0);
				item.Y = fPageItem.Y + (this.Height / 30.0);

				if (item.X + item.Width > this.Width) {
					item.X = 0;
				}

				if (item.Y + item.Height > this.Height) {
					item.Y = 0;
				}
			} else {
				this.CenterToNormXY(item, normX, normY);
			}
		}

		this.Items.Add(item);
	}

	/// <summary>
	/// Hozzáad egy beágazott stock képet az oldalhoz.
	/// </summary>
	/// <param name="flexyImage"></param>
	/// <param name="normX"></param>
	/// <param name="normY"></param>
	public void AddFlexyImage(FlexyImage flexyImage, double normX, double normY) {
		// The image is appended first and then centered. For example, a 0.05-wide image dropped at
		// normX 0.5 on a 0.2-wide page gets X = 0.1 − 0.025 = 0.075.
		this.Items.Add(flexyImage);
		this.CenterToNormXY(flexyImage, normX, normY);
	}

	/// <summary>
	/// Hozzáad egy szöveg objektumot az oldalhoz.
	/// </summary>
	/// <param name="text"></param>
	public void AddText(string text) {
		// New text starts at one third of the page's width and height and takes its ZIndex from
		// NextZIndex.
		var fText = new FlexyText {
			Text = text,
			X = this.Width / 3,
			Y = this.Height / 3,
			Color = "#007BFF",
			Font = FlexyText.Fonts.First().FamilyName,
			ZIndex = this.NextZIndex()
		};

		this.Items.Add(fText);
	}

	/// <summary>
	/// Appends a layout-specific user image, then applies the first layout, in list order, whose
	/// min..max user-image range contains the new count. For example, with 3 user images after the
	/// add and ranges (1,2) and (3,4), the second layout is applied. If no layout fits, an
	/// AutoProductPageLayout is applied instead.
	/// </summary>
	public void AddUserImage(string sourceId, uint sourceWidth, uint sourceHeight, FlexyPageContext context) {
		var flexyImage = new FlexyImage {
			Source = FlexyImageSource.User,
			SourceId = sourceId,
			SourceWidth = sourceWidth,
			SourceHeight = sourceHeight,
			IsLayoutSpecific = true
		};

		this.Items.Add(flexyImage);

		// Egy kép hozzáadásakor választunk egy megfelelő elrendezést
		var layouts = context.AvailablePageLayouts;
		if (layouts.Count > 0) {
			foreach (var availablePageLayout in layouts) {
				var pMinMax = availablePageLayout.GetMinMaxUserImages();

				// UserImages is recomputed on each check, and the count already includes the image
				// just added.
				if (pMinMax.Item1 <= this.UserImages.Count && pMinMax.Item2 >= this.UserImages.Count) {
					this.ApplyLayout(availablePageLayout);
					return;
				}
			}
		}

		// Biztos, ami biztos.
		this.ApplyLayout(new AutoProductPageLayout(IdGenerator.GenerateId(), 1, 30));
	}

	/// <summary>
	/// Only a SheetBackground becomes AppliedBackground. The new item takes the position and size
	/// of the first existing item of the same KnownType, or the full page when there is none.
	/// </summary>
	public void ApplyBackground(FlexyPageItem item, FlexyPageItemKnownType knownType) {
		if (knownType == FlexyPageItemKnownType.SheetBackground) {
			this.AppliedBackground = item;
		}

		// This item must be read before RemoveAll, or its geometry would be lost.
		var background = this.Items.FirstOrDefault(x => x.KnownType == knownType);

		// Eltolás és méret meghatározása
		this.Items.RemoveAll(x => x.KnownType == knownType);

		if (background == null) {
			item.X = 0;
			item.Y = 0;
			item.Width = this.Width;
			item.Height = this.Height;
		} else {
			item.X = background.X;
			item.Y = background.Y;
			item.Width = background.Width;
			item.Height = background.Height;
		}

		item.KnownType = knownType;

		// Inserting at index 0 puts the item before all others among items with the same ZIndex in
		// OrderedItems, so it is drawn beneath them.
		this.Items.Insert(0, item);
	}

	public void ApplyLayout(ProductPageLayout layout) {
		this.AppliedLayout = layout;

		// A jelnlegi felhasználói képek:
		// ( nélküllözzük az üreseket )
		var origUserImages = this.UserImages
			.Where(x => x.SourceId.HasContent())
			.Select(x => new UserImage(x.SourceId, x.SourceWidth, x.SourceHeight, DateTime.Now))
			.ToList();

		// Eltesszük a korábbi képek beállításait (korrekció, átlátszóság, fájlok),
		// hogy az új elrendezés alkalmazása után ne vesszenek el.
		var prevUserImageSetups = new List<(string, FlexyImageCorrection, double, Dictionary<int, FileInfo>)>();
		// Settings are recorded from user images at any depth, which covers every image queued
		// above.
		foreach (var item in this.GetAllFlexyImages().Where(x => x.KnownType == FlexyPageItemKnownType.None && x.Source == FlexyImageSource.User && x.SourceId.HasContent())) {
			prevUserImageSetups.Add((item.SourceId, item.Correction, item.Opacity, item.Files));
		}

		var queue = new Queue<UserImage>(origUserImages);

		layout.Apply(this, new ApplyPageLayoutContext(origUserImages));

		// A korábbi képeket beletesszük az új elrendezés képhelyeibe.
		foreach (var fImage in this.UserImages) {
			if (queue.Count > 0) {
				var userImage = queue.Dequeue();

				fImage.SourceId = userImage.Id;
				fImage.SourceWidth = userImage.Width;
				fImage.SourceHeight = userImage.Height;

				// The slot's Files are cleared so that only the restored image's files remain.
				fImage.Files.Clear();

				// Visszaállítjuk a korábbi beállításokat.
				var prevUserImageSetup = prevUserImageSetups.First(x => x.Item1 == userImage.Id);
				fImage.Correction = prevUserImageSetup.Item2;
				fImage.Opacity = prevUserImageSetup.Item3;
				prevUserImageSetup.Item4.ToList().ForEach(x => {
					fImage.Files[x.Key] = x.Value;
				});

				// Removing the used setup makes images that share a SourceId each take one
				// recorded setup, in order.
				prevUserImageSetups.Remove(prevUserImageSetup);
			}
		}
	}

	public void CopyGraphicsFrom(FlexyPage source) {
		var showHardbackGraphicText = true;

		var candidates = new List<FlexyPageItem>();
		// Only top-level source items whose Id is not already on this page (compared
		// case-insensitively) are taken. Of those, only clipart-sourced images and texts other
		// than page numbers are accepted.
		foreach (var item in source.Items) {
			// Ha nincs már, azaz nem cserélgetünk valamit
			if (!this.Items.Any(x => x.Id.SafeEquals(item.Id, StringComparison.OrdinalIgnoreCase))) {
				// Csak clipartot és szöveget emelünk át
				var accept = false;

				if (item is FlexyImage flexyImage) {
					accept |= flexyImage.Source == FlexyImageSource.Clipart;
				}

				if (item is FlexyText flexyText && flexyText.KnownType != FlexyPageItemKnownType.PageNumber) {
					accept |= showHardbackGraphicText;
				}

				if (accept) {
					candidates.Add(item);
				}
			}
		}

		var sourceLayoutArea = source.LayoutArea;
		var targetLayoutArea = this.LayoutArea;

		// Positions keep their offset from the LayoutArea corner, scaled per axis. For example, a
		// source area at X 0.01 and 0.2 wide, a target area at X 0.02 and 0.3 wide, and an item at
		// X 0.05 give a multiplier of 1.5 and a clone X of 0.02 + 0.04 × 1.5 = 0.08.
		var widthMult = targetLayoutArea.Width / sourceLayoutArea.Width;
		var heightMult = targetLayoutArea.Height / sourceLayoutArea.Height;

		foreach (var candidate in candidates) {
			var clone = candidate.DeepClone();
			// The clone's size comes from Size.Inner, which fits the original size into the
			// per-axis scaled size.
			var candidateResizedInner = new Size(candidate.Width * widthMult, candidate.Height * heightMult).Inner(new Size(candidate.Width, candidate.Height), false);

			clone.X = targetLayoutArea.X + ((candidate.X - sourceLayoutArea.X) * widthMult);
			clone.Y = targetLayoutArea.Y + ((candidate.Y - sourceLayoutArea.Y) * heightMult);

			clone.Width = candidateResizedInner.Width;
			clone.Height = candidateResizedInner.Height;

			this.Items.Add(clone);
		}
	}

	/// <summary>
	/// Copies only IsLayoutSpecific items. Unlike CopyGraphicsFrom, their width and height are
	/// stretched independently by the two multipliers, and existing items are not checked or
	/// removed.
	/// </summary>
	public void CopyLayoutFrom(FlexyPage source) {
		var sourceLayoutArea = source.LayoutArea;
		var targetLayoutArea = this.LayoutArea;

		var widthMult = targetLayoutArea.Width / sourceLayoutArea.Width;
		var heightMult = targetLayoutArea.Height / sourceLayoutArea.Height;

		foreach (var sourceItem in source.Items.Where(x => x.IsLayoutSpecific)) {
			var clone = sourceItem.DeepClone();

			clone.X = targetLayoutArea.X + ((sourceItem.X - sourceLayoutArea.X) * widthMult);
			clone.Y = targetLayoutArea.Y + ((sourceItem.Y - sourceLayoutArea.Y) * heightMult);

			clone.Width = sourceItem.Width * widthMult;
			clone.Height = sourceItem.Height * heightMult;

			this.Items.Add(clone);
		}
	}

	public IEnumerable<FlexyImage> GetAllFlexyImages() {
		return this.GetAllFlexyPageItems().OfType<FlexyImage>();
	}

	/// <summary>
	/// Lazily yields each top-level item followed by what its GetFlexyPageItems returns; those
	/// sub-items are not expanded further here. Changing Items while the sequence is enumerated
	/// makes List throw.
	/// </summary>
	public IEnumerable<FlexyPageItem> GetAllFlexyPageItems() {
		foreach (var item in this.Items) {
			yield return item;
			foreach (var subItem in item.GetFlexyPageItems()) {
				yield return subItem;
			}
		}
	}

	/// <summary>
	/// Whichever side limits the fit sets the ratio. For example, a 0.3 x 0.2 page (1.5) in a 600 x
	/// 600 container (1.0) is limited by width, giving 0.3 / 600 = 0.0005 page units per container
	/// unit.
	/// </summary>
	public double GetPageContainerRatio(double width, double height) {
		var ratio = 1.0;
		var containerRatio = width / height;

		if ((this.Width / this.Height) >= containerRatio) {
			ratio = this.Width / width;
		} else {
			ratio = this.Height / height;
		}

		return ratio;

	}
	public SvgDocument GetSvgDocument(GetSvgDocumentOptions options) {

		var outerSize = new Size(options.Width, options.Height);
		// The output size is the page fitted into the options box by Size.Inner. The viewBox is
		// the page's own size, so items draw in page units.
		var innerSize = outerSize.Inner(new Size(this.Width, this.Height), false);

		var result = new SvgDocument {
			Width = new SvgUnit(SvgUnitType.User, (float) innerSize.Width),
			Height = new SvgUnit(SvgUnitType.User, (float) innerSize.Height),
			ViewBox = new SvgViewBox { Width = (float) this.Width, Height = (float) this.Height }
		};

		var children = result.Children;

		// The white backdrop is added first, so every item is drawn on top of it.
		var bgRectangle = new SvgRectangle {
			Fill = new SvgColourServer(System.Drawing.Color.White),
			X = 0,
			Y = 0,
			Width = new SvgUnit(SvgUnitType.Percentage, 100),
			Height = new SvgUnit(SvgUnitType.Percentage, 100)
		};

		children.Add(bgRectangle);

		// The larger of the two fit ratios is passed to every item as its scale.
		var scale = Math.Max(innerSize.Width / this.Width, innerSize.Height / this.Height);

		foreach (var item in this.OrderedItems) {
			var el = item.GetSvgElement(options, scale);

			if (el != null) {
				result.Children.Add(el);
			}
		}

		return result;
	}

	public ISvgProvider GetSvgProvider() {
		return new FlexyPageSvgProvider(new Lazy<FlexyPage>(() => this));
	}

	public int NextZIndex() {
		// Returns the ZIndex of the item with the greatest ZIndex, or 0 when Items is empty.
		return this.Items.MaxBy(x => x.ZIndex + 1)?.ZIndex ?? 0;
	}

	public string Serialize() {
		return JsonConvert.SerializeObject(this, Formatting.Indented, jsonSerializerSettings);
	}

	public void Shuffle(FlexyPageContext context) {
		// With more than one layout, layouts are tried in an order keyed by random Guids, and the
		// first whose min and max are both nonzero is applied. Otherwise the SourceIds are
		// permuted among the current user images.
		if (context.AvailablePageLayouts.Count > 1) {
			foreach (var layout in context.AvailablePageLayouts.OrderBy(x => Guid.NewGuid())) {
				var pMinMax = layout.GetMinMaxUserImages();

				if (pMinMax.Item1 != 0 && pMinMax.Item2 != 0) {
					this.ApplyLayout(layout);
					return;
				}
			}
		}

		// The queue holds exactly as many ids as UserImages has entries, so each Dequeue below has
		// an entry.
		var queue = new Queue<string>(this.UserImages.Select(x => x.SourceId).ToList().OrderBy(x => Guid.NewGuid()));

		foreach (var item in this.UserImages) {
			item.SourceId = queue.Dequeue();
		}
	}

	/// <summary>
	/// normX and normY are fractions of the page size that mark the item's center; 0.5, 0.5 centers
	/// the item on the page.
	/// </summary>
	private void CenterToNormXY(FlexyPageItem fPageItem, double normX, double normY) {
		var posX = (this.Width * normX) - (fPageItem.Width / 2);
		var posY = (this.Height * normY) - (fPageItem.Height / 2);

		fPageItem.X = posX;
		fPageItem.Y = posY;
	}

	public double DpiX { get; set; } = 300;
	public double DpiY { get; set; } = 300;

	public List<double> HorizontalBindingLines { get; set; } = new List<double>();

	public List<double> HorizontalCreaseLines { get; set; } = new List<double>();

	public string Id { get; set; } = IdGenerator.GenerateId();

	/// <summary>
	/// Init-only, so the list reference stays fixed, but nearly every method above adds to, removes
	/// from or reorders its contents.
	/// </summary>
	public List<FlexyPageItem> Items { get; init; } = new List<FlexyPageItem>();

	public SelectedOptions Options { get; init; } = new SelectedOptions();

	public List<double> VerticalBindingLines { get; set; } = new List<double>();

	public List<double> VerticalCreaseLines { get; set; } = new List<double>();
}
