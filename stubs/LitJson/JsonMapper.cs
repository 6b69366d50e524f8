// Stand-in for LitJson (not served): JsonMapper.ToObject and JsonData as Language.cs uses them, over System.Text.Json.
using System.Text.Json;

namespace LitJson
{
    public class JsonData
    {
        private readonly JsonElement e;

        internal JsonData(JsonElement e) { this.e = e; }

        public JsonData this[string key] { get { return new JsonData(e.GetProperty(key)); } }

        public override string ToString() { return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText(); }
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json) { return new JsonData(JsonSerializer.Deserialize<JsonElement>(json)); }
    }
}
