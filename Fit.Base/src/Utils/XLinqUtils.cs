/*
 * Reads and writes XElement attributes and child values with culture-invariant conversion. When
 * the attribute or child is absent, the caller's default is returned.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;

namespace Fit.Base.Utils;

public static class XLinqUtils
{
    public static decimal GetAttributeDecimalValueOrDefault(this XElement element, string name, decimal defaultValue)
    {
        var attribute = element.Attribute(name);

        if (attribute != null)
        {
            // XmlConvert uses XML number syntax, so "1.5" parses in any culture. A present but
            // malformed value throws rather than returning the default.
            return XmlConvert.ToDecimal(attribute.Value);
        }

        return defaultValue;
    }

    public static string GetAttributeValueOrDefault(this XElement element, string name, string defaultValue)
    {
        var attribute = element.Attribute(name);

        if (attribute != null)
        {
            return attribute.Value;
        }

        return defaultValue;
    }

    public static T GetAttributeValueOrDefault<T>(this XElement element, string name, T defaultValue)
    {
        var attribute = element.Attribute(name);

        if (attribute != null)
        {
            // Uses the type's TypeDescriptor converter with the invariant culture, matching how
            // SetAttributeConvertedValue writes values.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(attribute.Value);
        }

        return defaultValue;
    }

    public static string GetElementValueOrDefault(this XElement element, string name, string defaultValue)
    {
        var child = element.Element(name);

        if (child != null)
        {
            return child.Value;
        }

        return defaultValue;
    }

    public static void SetAttributeConvertedValue(this XElement element, string name, object value)
    {
        // A null value leaves any existing attribute as it is instead of removing it.
        if (value != null)
        {
            var str = TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
            element.SetAttributeValue(name, str);
        }
    }

    public static Stream ToStream(this XElement element)
    {
        var ms = new MemoryStream();

        element.Save(ms);

        // Rewound so the caller reads from the start; the caller owns the stream.
        ms.Position = 0;

        return ms;
    }
}
