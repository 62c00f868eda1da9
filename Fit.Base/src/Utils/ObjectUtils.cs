using System.Reflection;

namespace Fit.Base.Utils;
public static class ObjectUtils
{
    /// <summary>
    /// Copies entries onto writable public properties with matching names. Unknown keys are
    /// ignored. Convert.ChangeType throws for values it cannot convert, and also for null when the
    /// property is a value type.
    /// </summary>
    public static T ConvertDictionaryToObject<T>(Dictionary<string, object> dictionary) where T : new()
    {
        T obj = new();
        Type type = typeof(T);

        foreach (var entry in dictionary)
        {
            PropertyInfo prop = type.GetProperty(entry.Key);
            if (prop != null && prop.CanWrite)
            {
                // get the value from the dictionary
                var value = entry.Value;

                // convert the value to the correct type
                var convertedValue = Convert.ChangeType(value, prop.PropertyType);

                // set the property value
                prop.SetValue(obj, convertedValue);
            }
        }

        return obj;
    }
}
