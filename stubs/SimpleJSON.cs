// A small replacement for the SimpleJSON library, written for this project. It has only the members
// the game's scripts call: parsing (handed on to System.Text.Json), reading and building nodes, and
// writing them back out as compact JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse(string text) {
			return JSONNode.Parse(text);
		}
	}

	public abstract class JSONNode {
		public virtual JSONNode this[string key] {
			get { return new JSONLazyCreator(null, null); }
			set { }
		}

		public virtual JSONNode this[int index] {
			get { return new JSONLazyCreator(null, null); }
			set { }
		}

		public virtual string Value {
			get { return ""; }
			set { }
		}

		public int AsInt {
			get {
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) {
					return i;
				}
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= int.MinValue && d <= int.MaxValue) {
					return (int)d;
				}
				return 0;
			}
		}

		public float AsFloat {
			get {
				float f;
				return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
		}

		public bool AsBool {
			get {
				bool b;
				if (bool.TryParse(Value, out b)) {
					return b;
				}
				double d;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d != 0;
			}
		}

		public virtual JSONArray AsArray {
			get { return this as JSONArray; }
		}

		public virtual void Add(JSONNode item) {
			Add("", item);
		}

		public virtual void Add(string key, JSONNode item) {
		}

		public virtual void Remove(JSONNode item) {
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal abstract void Write(StringBuilder sb);

		public static implicit operator string(JSONNode node) {
			return node is null ? null : node.Value;
		}

		public static implicit operator JSONNode(string s) {
			return new JSONData(s);
		}

		// A missing-key placeholder counts as null, as in SimpleJSON.
		private static bool IsNull(object o) {
			return o is null || o is JSONLazyCreator;
		}

		public static bool operator ==(JSONNode a, object b) {
			return ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
		}

		public static bool operator !=(JSONNode a, object b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public static JSONNode Parse(string text) {
			JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument doc = JsonDocument.Parse(text, options)) {
				return Convert(doc.RootElement);
			}
		}

		private static JSONNode Convert(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					JSONClass obj = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject()) {
						obj.Add(p.Name, Convert(p.Value));
					}
					return obj;
				case JsonValueKind.Array:
					JSONArray arr = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray()) {
						arr.Add(Convert(item));
					}
					return arr;
				case JsonValueKind.String:
					return new JSONData(e.GetString());
				case JsonValueKind.Number:
					return new JSONData(e.GetRawText(), JSONData.Kind.Number);
				case JsonValueKind.True:
					return new JSONData(true);
				case JsonValueKind.False:
					return new JSONData(false);
				default:
					return new JSONData("", JSONData.Kind.Null);
			}
		}

		internal static void WriteString(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') {
							sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						} else {
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode> {
		private readonly List<JSONNode> items = new List<JSONNode>();

		public int Count {
			get { return items.Count; }
		}

		public override JSONNode this[int index] {
			get {
				if (index < 0 || index >= items.Count) {
					return new JSONLazyCreator(this, null);
				}
				return items[index];
			}
			set {
				if (index < 0 || index >= items.Count) {
					items.Add(value);
				} else {
					items[index] = value;
				}
			}
		}

		public override void Add(string key, JSONNode item) {
			items.Add(item);
		}

		public override void Remove(JSONNode item) {
			if (item is null) {
				return;
			}
			int i = items.FindIndex(n => ReferenceEquals(n, item));
			if (i >= 0) {
				items.RemoveAt(i);
			}
		}

		public IEnumerator<JSONNode> GetEnumerator() {
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		internal override void Write(StringBuilder sb) {
			sb.Append('[');
			for (int i = 0; i < items.Count; i++) {
				if (i > 0) {
					sb.Append(',');
				}
				WriteItem(sb, items[i]);
			}
			sb.Append(']');
		}

		internal static void WriteItem(StringBuilder sb, JSONNode node) {
			if (node is null) {
				sb.Append("null");
			} else {
				node.Write(sb);
			}
		}
	}

	public class JSONClass : JSONNode {
		// Keys in insertion order; adding an existing key replaces its value in place.
		private readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string key] {
			get {
				JSONNode node;
				if (items.TryGetValue(key, out node)) {
					return node;
				}
				return new JSONLazyCreator(this, key);
			}
			set { items[key] = value; }
		}

		public override JSONNode this[int index] {
			get {
				if (index < 0 || index >= items.Count) {
					return new JSONLazyCreator(null, null);
				}
				return items.GetAt(index).Value;
			}
			set {
				if (index >= 0 && index < items.Count) {
					items.SetAt(index, value);
				}
			}
		}

		public override void Add(string key, JSONNode item) {
			if (string.IsNullOrEmpty(key)) {
				key = Guid.NewGuid().ToString();
			}
			items[key] = item;
		}

		public override void Remove(JSONNode item) {
			if (item is null) {
				return;
			}
			for (int i = 0; i < items.Count; i++) {
				if (ReferenceEquals(items.GetAt(i).Value, item)) {
					items.RemoveAt(i);
					return;
				}
			}
		}

		internal override void Write(StringBuilder sb) {
			sb.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> pair in items) {
				if (!first) {
					sb.Append(',');
				}
				first = false;
				WriteString(sb, pair.Key);
				sb.Append(':');
				JSONArray.WriteItem(sb, pair.Value);
			}
			sb.Append('}');
		}
	}

	public class JSONData : JSONNode {
		internal enum Kind { String, Number, Bool, Null }

		private string value;
		private Kind kind;

		public JSONData(string value) : this(value, Kind.String) {
		}

		public JSONData(int value) : this(value.ToString(CultureInfo.InvariantCulture), Kind.Number) {
		}

		public JSONData(float value) : this(value.ToString("R", CultureInfo.InvariantCulture), Kind.Number) {
		}

		public JSONData(bool value) : this(value ? "true" : "false", Kind.Bool) {
		}

		internal JSONData(string value, Kind kind) {
			this.value = value ?? "";
			this.kind = value == null ? Kind.Null : kind;
		}

		public override string Value {
			get { return value; }
			set {
				this.value = value ?? "";
				kind = value == null ? Kind.Null : Kind.String;
			}
		}

		internal override void Write(StringBuilder sb) {
			if (kind == Kind.String) {
				WriteString(sb, value);
			} else if (kind == Kind.Null) {
				sb.Append("null");
			} else {
				sb.Append(value);
			}
		}
	}

	// What reading a missing key gives: it counts as null and reads as empty, and the first node
	// made through it (AsArray, Add) is attached to its parent under the key it was read with.
	internal class JSONLazyCreator : JSONNode {
		private readonly JSONNode parent;
		private readonly string key;
		private JSONNode made;

		public JSONLazyCreator(JSONNode parent, string key) {
			this.parent = parent;
			this.key = key;
		}

		private T Make<T>() where T : JSONNode, new() {
			if (made is T) {
				return (T)made;
			}
			T node = new T();
			made = node;
			if (!(parent is null)) {
				if (key == null) {
					parent.Add(node);
				} else {
					parent.Add(key, node);
				}
			}
			return node;
		}

		public override JSONArray AsArray {
			get { return Make<JSONArray>(); }
		}

		public override void Add(JSONNode item) {
			Make<JSONArray>().Add(item);
		}

		public override void Add(string key, JSONNode item) {
			Make<JSONClass>().Add(key, item);
		}

		internal override void Write(StringBuilder sb) {
			sb.Append("null");
		}
	}
}
