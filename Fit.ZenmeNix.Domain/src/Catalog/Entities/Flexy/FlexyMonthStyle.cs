/*
 * Builds a month calendar's styles from one XML element. Each named style is merged from the
 * element's own attributes and then from chosen child elements, so attributes set on the root
 * apply everywhere unless a more specific child overrides them. The merged attributes are handed
 * to ObjectUtils.ConvertDictionaryToObject to fill a Style.
 */
using System.Drawing;
using System.Xml.Linq;
using Fit.Base.Utils;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.Flexy;

/// <summary>
/// Egy hónap naptár stílusa.
/// </summary>
public class FlexyMonthStyle {
	public class Style {
		public string? Background { get; set; }
		public string? BorderBrush { get; set; }
		public string? BorderThickness { get; set; }
		public string? CharacterCasing { get; set; }
		public string? FontFamily { get; set; }
		public string? Foreground { get; set; }
		public string? Height { get; set; }
		public string? HorizontalAlignment { get; set; }
		public string? Id { get; set; }
		public string? Letters { get; set; }
		public string? Padding { get; set; }
		public bool RoundedBackground { get; set; }
		public string? VerticalAlignment { get; set; }
	}

	public Style? Global { get; set; }

	public Style? OtherMonthDay { get; set; }
	public Style? PublicHoliday { get; set; }
	public Style? Title { get; set; }
	public Style? Weekday { get; set; }
	public Style? WeekdayHeader { get; set; }
	public Style? WeeklyRestDay { get; set; }
	public Style? WeeklyRestDayHeader { get; set; }

	/// <summary>
	/// A gyökérelem és a megadott nevű gyermekelemek attribútumait, ebben a sorrendben,
	/// egy stílusba fésüli; a később következő elemek felülírják a korábbiakat.
	/// </summary>
	/// <param name="root"></param>
	/// <param name="names"></param>
	/// <returns></returns>
	public static Style FromXElement(XElement root, params string[] names) {
		// Keys are attribute names and the indexer assignment overwrites, so the last element in
		// the list wins. For example, if the root has Foreground="Black", WorkingDay has
		// Foreground="Gray" and PublicHoliday has Foreground="Red", then PublicHoliday gets Red
		// and Weekday gets Gray.
		var dict = new Dictionary<string, object>();
		var list = new List<XElement>();

		list.Add(root);
		foreach (var name in names) {
			// Element looks only at direct children and gives null when no child has that name;
			// such nulls stay in the list and are skipped below.
			list.Add(root.Element(name));
		}

		foreach (var item in list) {
			if (item == null) {
				continue;
			}

			foreach (var attribute in item.Attributes()) {
				// Every value is stored as a string, so turning text into the bool
				// RoundedBackground is left to the conversion call.
				dict[attribute.Name.ToString()] = attribute.Value;
			}
		}

		return ObjectUtils.ConvertDictionaryToObject<FlexyMonthStyle.Style>(dict);
	}

	/// <summary>
	/// The order of the names sets precedence. For example, WeeklyRestDayHeader takes Day, then
	/// Header, then HolidayHeader, then WeeklyRestDayHeader, each overriding the previous one.
	/// Global uses an empty list, so it gets the root attributes only.
	/// </summary>
	public static FlexyMonthStyle FromXElement(XElement element) {
		return new FlexyMonthStyle {
			PublicHoliday = FromXElement(element, "WorkingDay", "Holiday", "PublicHoliday"),
			Weekday = FromXElement(element, "WorkingDay", "Weekday"),
			WeeklyRestDay = FromXElement(element, "WorkingDay", "Holiday", "WeeklyRestDay"),
			OtherMonthDay = FromXElement(element, "WorkingDay", "ExternalDay"),
			Title = FromXElement(element, "Title", "Month"),
			WeekdayHeader = FromXElement(element, "Day", "Header", "WeekdayHeader"),
			WeeklyRestDayHeader = FromXElement(element, "Day", "Header", "HolidayHeader", "WeeklyRestDayHeader"),
			Global = FromXElement(element, new string[0])
		};
	}

	/// <summary>
	/// Visszaadja, hogy van-e saját lekerekített hátterű stílus.
	/// </summary>
	/// <returns></returns>
	public bool HasAnyRoundedBackground() {
		// Global is left out of this check, so only the seven specific styles count.
		return new[] { this.OtherMonthDay, this.PublicHoliday, this.Title, this.Weekday, this.WeekdayHeader, this.WeeklyRestDay, this.WeeklyRestDayHeader }.Any(s => s != null && s.RoundedBackground);
	}
}
