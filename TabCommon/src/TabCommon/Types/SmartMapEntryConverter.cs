/*
 * Reads a SmartMapEntry only from a JSON object; any other token, such as null, a string or an
 * array, yields null. Writing hands the value to the serializer unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TabCommon.Types;

public class SmartMapEntryConverter : JsonConverter<SmartMapEntry>
{
    public override SmartMapEntry? ReadJson(JsonReader reader, Type objectType, SmartMapEntry? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Loading the whole token moves the reader past the value even when it is discarded, so
        // the rest of the parent object still reads in order.
        var jObject = JToken.Load(reader);

        // If it's not an object type, skip
        if (jObject.Type == JTokenType.Object)
        {
            return jObject.ToObject<SmartMapEntry>(serializer);
        }

        return null;
    }

    public override void WriteJson(JsonWriter writer, SmartMapEntry? value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }
}
