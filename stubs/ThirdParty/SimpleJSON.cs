// Stand-in for SimpleJSON (the JSON library is not here; System.Text.Json.Nodes holds the tree).
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			return new JSONNode(JsonNode.Parse(text));
		}
	}

	public class JSONNode
	{
		// Text other than quotes, backslashes and control characters is written as it is.
		static readonly JsonSerializerOptions writing = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		internal readonly JsonNode node;

		internal JSONNode(JsonNode node)
		{
			this.node = node;
		}

		public JSONNode this[string key]
		{
			// A missing key gives a node wrapping null, so indexing or assigning through it
			// throws, while SimpleJSON returns a placeholder that creates the key when assigned.
			get { return new JSONNode(node[key]); }
			set { node[key] = value.node; }
		}

		public JSONNode this[int index]
		{
			get { return new JSONNode(node[index]); }
		}

		public JSONArray AsArray { get { return new JSONArray(node.AsArray()); } }

		public override string ToString()
		{
			return node.ToJsonString(writing);
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONNode(JsonValue.Create(s));
		}

		public static implicit operator JSONNode(float f)
		{
			return new JSONNode(JsonValue.Create(f));
		}

		public static implicit operator JSONNode(int i)
		{
			return new JSONNode(JsonValue.Create(i));
		}

		public static implicit operator string(JSONNode n)
		{
			return n.node is JsonValue v && v.TryGetValue(out string s) ? s : n.node?.ToJsonString(writing);
		}

		public static bool operator ==(JSONNode a, string b)
		{
			return (string)a == b;
		}

		public static bool operator !=(JSONNode a, string b)
		{
			return !(a == b);
		}
	}

	public class JSONArray : JSONNode
	{
		internal JSONArray(JsonArray array) : base(array)
		{
		}

		public int Count { get { return ((JsonArray)node).Count; } }

		public void Add(JSONNode item)
		{
			((JsonArray)node).Add(item.node);
		}

		public void Remove(int index)
		{
			((JsonArray)node).RemoveAt(index);
		}
	}
}
