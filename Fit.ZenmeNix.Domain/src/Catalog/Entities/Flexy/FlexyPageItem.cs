using Fit.Base.Abstractions;
using Fit.Base.Geometry;
using Fit.Base.Utils;
using Newtonsoft.Json;
using Svg;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

public abstract class FlexyPageItem {
	private static JsonSerializerSettings jsonSerializerSettings => new JsonSerializerSettings {
		TypeNameHandling = TypeNameHandling.Auto,
		DefaultValueHandling = DefaultValueHandling.Ignore,
	};

	public double? AnchorX { get; set; }

	public double? AnchorY { get; set; }

	public double Angle { get; set; }

	public bool CanDelete { get; set; }

	public bool CanMoveAndResize { get; set; }

	public double Height { get; set; }

	public string Id { get; set; } = IdGenerator.GenerateId();

	public bool IsHitTestVisible { get; set; } = true;

	/// <summary>
	/// Átláthatóság.
	/// </summary>
	public double Opacity { get; set; } = 1.0;

	public bool IsLayoutSpecific { get; set; }

	/// <summary>
	/// Item típus.
	/// </summary>
	public FlexyPageItemKnownType KnownType { get; set; }

	/// <summary>
	/// Egyazon KnownType-on belüli logikai azonosító.
	/// </summary>
	public string? KnownTypeId { get; set; }

	public string UniqueId {
		get { return this.Id; }
	}

	public double Width { get; set; }

	/// <summary>
	/// X pozíció.
	/// </summary>
	public double X { get; set; }

	/// <summary>
	/// Y pozíció.
	/// </summary>
	public double Y { get; set; }

	/// <summary>
	/// Z-index.
	/// </summary>
	public int ZIndex { get; set; }

	public virtual bool AcceptDrop(FlexyAcceptDropArgs args) {
		return false;
	}

	public virtual void ClearContent() { }

	public virtual IEnumerable<FlexyPageItem> GetFlexyPageItems() {
		return Array.Empty<FlexyPageItem>();
	}

	public virtual SvgElement GetSvgElement(GetSvgDocumentOptions options, double scale = 1) {
		return new SvgRectangle();
	}

	public virtual ISvgProvider GetSvgProvider() {
		return new NullSvgProvider();
	}

	/// <summary>
	/// Áthúzás után tartalom áthúzásakor csak a tartalmat törli,
	/// egyébként magát az elemet veszi ki a forrásoldalról.
	/// </summary>
	/// <param name="dragSourceType"></param>
	/// <param name="sourceFlexyPage"></param>
	public void RemoveAfterDrop(FlexyDragSourceType dragSourceType, FlexyPage sourceFlexyPage) {
		if (dragSourceType == FlexyDragSourceType.Content) {
			this.ClearContent();
		} else {
			sourceFlexyPage.Items.Remove(this);
		}
	}

	public string Serialize() {
		return JsonConvert.SerializeObject(this, Formatting.Indented, jsonSerializerSettings);
	}
}
