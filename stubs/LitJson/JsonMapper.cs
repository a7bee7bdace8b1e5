// Stand-in for LitJSON's JsonMapper: parses JSON text with System.Text.Json into JsonData.
using System.Collections.Generic;
using System.Text.Json;

namespace LitJson
{
    public class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            // Bad input throws System.Text.Json's JsonException here, not LitJSON's own
            // JsonException.
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return ToJsonData(document.RootElement);
            }
        }

        private static JsonData ToJsonData(JsonElement element)
        {
            JsonData data = new JsonData();
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    data.isObject = true;
                    foreach (JsonProperty member in element.EnumerateObject())
                    {
                        data[member.Name] = ToJsonData(member.Value);
                    }
                    return data;
                case JsonValueKind.Array:
                    data.array = new List<JsonData>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        data.Add(ToJsonData(item));
                    }
                    return data;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (element.TryGetInt32(out i)) return i;
                    if (element.TryGetInt64(out l)) return l;
                    return element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                // A JSON null becomes an empty JsonData here, where LitJSON yields null.
                default:
                    return data;
            }
        }
    }
}
