// Stand-in for the SimpleJSON library: a JSON node tree parsed with System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            using (var doc = JsonDocument.Parse(text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                return JSONNode.From(doc.RootElement);
            }
        }
    }

    public class JSONNode
    {
        string m_Value = "";

        internal static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var x in e.EnumerateArray()) a.m_List.Add(From(x));
                    return a;
                case JsonValueKind.Object:
                    var o = new JSONObject();
                    foreach (var p in e.EnumerateObject()) o.m_Dict[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.String:
                    return new JSONNode { m_Value = e.GetString() };
                default:
                    return new JSONNode { m_Value = e.GetRawText() };
            }
        }

        public virtual int Count { get { return 0; } }
        public virtual string Value { get { return m_Value; } }
        // A missing element reads as an empty node.
        public virtual JSONNode this[int i] { get { return new JSONNode(); } }
        public virtual JSONNode this[string key] { get { return new JSONNode(); } }
        public JSONArray AsArray { get { return this as JSONArray; } }
        public JSONObject AsObject { get { return this as JSONObject; } }
        public bool AsBool { get { return m_Value == "true" || (double.TryParse(m_Value, out var d) && d != 0); } }
    }

    public class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> m_List = new List<JSONNode>();
        public override int Count { get { return m_List.Count; } }
        public override JSONNode this[int i] { get { return i >= 0 && i < m_List.Count ? m_List[i] : new JSONNode(); } }
    }

    public class JSONObject : JSONNode
    {
        internal readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        public override int Count { get { return m_Dict.Count; } }
        /// <summary>
        /// A missing key gives an empty node that is not == null, while SimpleJSON returns a lazy
        /// creator that compares equal to null.
        /// </summary>
        public override JSONNode this[string key] { get { return m_Dict.TryGetValue(key, out var n) ? n : new JSONNode(); } }
        public Dictionary<string, JSONNode>.Enumerator GetEnumerator() { return m_Dict.GetEnumerator(); }
    }
}
