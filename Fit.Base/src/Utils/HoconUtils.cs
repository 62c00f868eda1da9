/*
 * Parses each HOCON text, converts it to JSON and deep-merges the objects in argument order, so
 * later texts override earlier ones. The merged result is then deserialized to T with
 * Newtonsoft.Json.
 */
using Hocon;
using Hocon.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Fit.Base.Utils;

public static class HoconUtils
{
    public static T Merge<T>(params string[] hoconTexts)
    {
        JObject? merged = null;

        foreach (var hoconText in hoconTexts)
        {
            var json = HoconParser.Parse(hoconText).ToJToken();

             if (merged == null)
            {
                merged = JObject.Parse(json!.ToString());
            }
            else
            {
                var jsonObject = JObject.Parse(json!.ToString());
                // Arrays are replaced whole and explicit nulls overwrite, so {a:[1,2]} followed by
                // {a:[3]} gives a:[3].
                merged.Merge(jsonObject, new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Replace,
                    MergeNullValueHandling = MergeNullValueHandling.Merge
                });
            }
        }

        return JsonConvert.DeserializeObject<T>(merged!.ToString())!;
    }
}
