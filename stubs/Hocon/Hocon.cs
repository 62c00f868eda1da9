// Stand-in for the Hocon package, which no registry here serves: HoconParser.Parse and ToJToken,
// the two members that Fit.Base's HoconUtils calls. Parsing is handed on to Akka's HOCON parser;
// the parsed tree is walked into a Newtonsoft JToken.
using System.Globalization;
using Akka.Configuration.Hocon;
using Newtonsoft.Json.Linq;

namespace Hocon
{
    public static class HoconParser
    {
        public static HoconRoot Parse(string text) => Parser.Parse(text, null);
    }
}

namespace Hocon.Json
{
    public static class HoconJsonExtensions
    {
        public static JToken ToJToken(this HoconRoot root) => ToJToken(root.Value);

        private static JToken ToJToken(HoconValue value)
        {
            if (value == null) return JValue.CreateNull();
            // Akka reports an empty list as no array, so its element type tells.
            if (value.IsArray() || value.Values.FirstOrDefault() is HoconArray) return new JArray(value.GetArray().Select(ToJToken));
            if (value.IsObject())
            {
                var result = new JObject();
                foreach (var item in value.GetObject().Items) result[item.Key] = ToJToken(item.Value);
                return result;
            }
            return value.IsEmpty ? JValue.CreateNull() : ToLiteral(value.GetString());
        }

        // HOCON literals carry no type: null, booleans and numbers are told apart by their text.
        private static JToken ToLiteral(string text) => text switch
        {
            null or "null" => JValue.CreateNull(),
            "true" or "false" => new JValue(text == "true"),
            _ when long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) => new JValue(l),
            _ when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => new JValue(d),
            _ => new JValue(text)
        };
    }
}
