// Stand-in for the host platform's SDK: its JSON object, on System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Kingdee.BOS.JSON
{
    /// <summary>
    /// JSON 对象：值为 bool、数字、字符串、JSONObject、列表或字典
    /// </summary>
    public class JSONObject : Dictionary<string, object>
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// The value under key, or null where there is none.
        /// </summary>
        public new object this[string key]
        {
            get
            {
                object value;
                return this.TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        public string ToJSONString()
        {
            return JsonSerializer.Serialize<Dictionary<string, object>>(this, Options);
        }

        public override string ToString()
        {
            return this.ToJSONString();
        }

        /// <summary>
        /// 把 JSON 文本转为 JSONObject，内层值转为普通的 .NET 值
        /// </summary>
        public static JSONObject Parse(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return (JSONObject)ToValue(document.RootElement);
            }
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj[property.Name] = ToValue(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(ToValue).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long number;
                    return element.TryGetInt64(out number) ? number : (object)element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
