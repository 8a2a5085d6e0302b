// Replacement for LitJson's JsonMapper/JsonData: a read-only JSON tree parsed with System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            JsonDocumentOptions options = new JsonDocumentOptions();
            options.AllowTrailingCommas = true;
            options.CommentHandling = JsonCommentHandling.Skip;
            // Malformed input throws System.Text.Json's JsonException rather than LitJson's own
            // JsonException type, so a catch written for LitJson's type does not see it.
            using (JsonDocument doc = JsonDocument.Parse(json, options))
            {
                return JsonData.From(doc.RootElement);
            }
        }
    }

    /// <summary>
    /// This class is read-only. Unlike LitJson's JsonData, it has no setters, Add, ToJson or
    /// explicit casts to int, string or bool, so a value can be read only through ToString.
    /// </summary>
    public class JsonData
    {
        private object value;                           // string, bool, int, long, double
        private Dictionary<string, JsonData> members;   // set for an object
        private List<JsonData> items;                   // set for an array

        internal static JsonData From(JsonElement e)
        {
            JsonData d = new JsonData();
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    d.members = new Dictionary<string, JsonData>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        d.members[p.Name] = From(p.Value);
                    }
                    break;
                case JsonValueKind.Array:
                    d.items = new List<JsonData>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        d.items.Add(From(item));
                    }
                    break;
                case JsonValueKind.String:
                    d.value = e.GetString();
                    break;
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (e.TryGetInt32(out i))
                    {
                        d.value = i;
                    }
                    else if (e.TryGetInt64(out l))
                    {
                        d.value = l;
                    }
                    else
                    {
                        d.value = e.GetDouble();
                    }
                    break;
                case JsonValueKind.True:
                    d.value = true;
                    break;
                case JsonValueKind.False:
                    d.value = false;
                    break;
                default:
                    return null;                        // JSON null, as LitJson stores it
            }
            return d;
        }

        public JsonData this[string key]
        {
            get
            {
                if (members == null)
                {
                    throw new InvalidOperationException("Instance of JsonData is not a dictionary");
                }
                return members[key];                    // KeyNotFoundException when missing, as LitJson
            }
        }

        public JsonData this[int index]
        {
            get
            {
                if (items == null)
                {
                    throw new InvalidOperationException("Instance of JsonData is not a list");
                }
                return items[index];
            }
        }

        public int Count
        {
            get
            {
                if (members != null)
                {
                    return members.Count;
                }
                if (items != null)
                {
                    return items.Count;
                }
                throw new InvalidOperationException("Instance of JsonData is not a list or a dictionary");
            }
        }

        public bool ContainsKey(string key)
        {
            return members != null && members.ContainsKey(key);
        }

        public override string ToString()
        {
            if (members != null)
            {
                return "JsonData object";
            }
            if (items != null)
            {
                return "JsonData array";
            }
            return value.ToString();                    // bool gives "True"/"False", as LitJson
        }
    }
}
