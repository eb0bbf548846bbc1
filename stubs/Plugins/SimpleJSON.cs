// Replacement of the SimpleJSON plug-in, written from its callers; System.Text.Json does the parsing.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonDocument.Parse(aJSON).RootElement);
    }

    public class JSONNode
    {
        protected readonly JsonElement element;
        public JSONNode(JsonElement element) { this.element = element; }

        /// <summary>
        /// A missing key throws here through GetProperty, unlike SimpleJSON, which returns a
        /// placeholder node.
        /// </summary>
        public JSONNode this[string aKey] => new JSONNode(element.GetProperty(aKey));
        public JSONArray AsArray => new JSONArray(element);
        public float AsFloat => element.ValueKind == JsonValueKind.Number ? element.GetSingle() : float.Parse(element.GetString(), CultureInfo.InvariantCulture);

        public static implicit operator string(JSONNode d) => d.element.ValueKind == JsonValueKind.String ? d.element.GetString() : d.element.ToString();
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        public JSONArray(JsonElement element) : base(element) { }
        public IEnumerator<JSONNode> GetEnumerator() => element.EnumerateArray().Select(e => new JSONNode(e)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
