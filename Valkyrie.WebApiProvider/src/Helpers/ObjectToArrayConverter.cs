/*
 * Lets a JSON field hold either an array or a single object. An array is deserialized as T[];
 * anything else, a JSON null included, is read as one T and wrapped in a one-element array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;

namespace Valkyrie.WebApiProvider.Helpers
{
    public class ObjectToArrayConverter<T> : CustomCreationConverter<T[]>
    {
        public override T[] Create(Type objectType)
        {
            return new T[0];
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
                return serializer.Deserialize(reader, objectType);
            else
                return new[] { serializer.Deserialize<T>(reader) }; //fallback for single objects
        }
    }
}
