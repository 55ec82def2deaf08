// Stand-in for SimpleJSON, which no registry here serves: JSON.Parse and JSONNode as the game's
// scripts read server answers. The parsing itself is System.Text.Json's. A missing key gives a
// node that equals null; comparisons with numbers, strings and bools compare the value.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonDocument.Parse(aJSON).RootElement.Clone());
    }

    public class JSONNode
    {
        readonly JsonElement? element;

        internal JSONNode(JsonElement? element) { this.element = element; }

        JsonValueKind Kind => element?.ValueKind ?? JsonValueKind.Undefined;
        bool IsNull => Kind == JsonValueKind.Undefined || Kind == JsonValueKind.Null;

        public JSONNode this[string aKey] =>
            new JSONNode(Kind == JsonValueKind.Object && element.Value.TryGetProperty(aKey, out var v) ? v : (JsonElement?)null);

        public JSONNode this[int aIndex] =>
            new JSONNode(Kind == JsonValueKind.Array && aIndex >= 0 && aIndex < Count ? element.Value[aIndex] : (JsonElement?)null);

        public int Count => Kind == JsonValueKind.Array ? element.Value.GetArrayLength()
            : Kind == JsonValueKind.Object ? element.Value.EnumerateObject().Count() : 0;

        double AsDouble => Kind == JsonValueKind.Number ? element.Value.GetDouble()
            : Kind == JsonValueKind.True ? 1
            : Kind == JsonValueKind.String && double.TryParse(element.Value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        public int AsInt => (int)AsDouble;

        public bool AsBool => Kind == JsonValueKind.String ? bool.TryParse(element.Value.GetString(), out var b) ? b : element.Value.GetString() != ""
            : AsDouble != 0;

        public override string ToString() => IsNull ? "" : element.Value.ToString();

        public static implicit operator string(JSONNode d) => d == null ? null : d.ToString();
        public static implicit operator int(JSONNode d) => d.AsInt;
        public static implicit operator float(JSONNode d) => (float)d.AsDouble;
        public static implicit operator bool(JSONNode d) => d.AsBool;

        public static bool operator ==(JSONNode a, object b)
        {
            if (a is null || a.IsNull) return b is null || b is JSONNode n && n.IsNull;
            switch (b)
            {
                case null: return false;
                case JSONNode n: return !n.IsNull && a.ToString() == n.ToString();
                case string s: return a.ToString() == s;
                case bool v: return a.AsBool == v;
                default: return a.AsDouble == Convert.ToDouble(b, CultureInfo.InvariantCulture);
            }
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => ToString().GetHashCode();
    }
}
