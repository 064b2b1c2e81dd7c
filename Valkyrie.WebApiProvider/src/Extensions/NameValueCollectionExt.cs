/*
 * Flattens an object into form fields by round-tripping it through JSON, so JsonProperty names
 * become field names; also offers plain JSON serialization and a recursive token converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Valkyrie.WebApiProvider.Extensions
{
    public static class NameValueCollectionExt
    {
        public static NameValueCollection ToNameValueCollection(this object obj)
        {
            var json = JsonConvert.SerializeObject(obj);

            // Only top-level keys become entries: a nested object or array stays a JToken whose
            // ToString gives its JSON text, and a JSON true becomes a bool printed as True. A null
            // argument deserializes to a null dictionary, so reading Count throws.
            var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

            var collection = new NameValueCollection(dict.Count);
            foreach (var entry in dict)
            {
                var value = string.Empty;
                if (entry.Value != null)
                {
                    value = entry.Value.ToString();
                }
                collection.Add(entry.Key, value);
            }
            return collection;
        }

        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        static object JTokenToObject(JToken token)
        {
            // Objects become string-keyed dictionaries and arrays become lists, recursing into
            // each child; any other token is assumed to be a JValue and yields its raw value.
            switch (token.Type)
            {
                case JTokenType.Object:
                    return token.Children<JProperty>()
                        .ToDictionary(prop => prop.Name,
                                        prop => JTokenToObject(prop.Value));

                case JTokenType.Array:
                    return token.Select(JTokenToObject).ToList();

                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
