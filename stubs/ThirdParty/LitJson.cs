// Stand-in for LitJson's JsonData and JsonMapper (the JSON library is not here; System.Text.Json parses).
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace LitJson
{
	public class JsonData
	{
		readonly JsonElement element;

		JsonData(JsonElement element)
		{
			this.element = element;
		}

		internal static JsonData Wrap(JsonElement e)
		{
			return e.ValueKind == JsonValueKind.Null ? null : new JsonData(e);
		}

		// A missing key or index gives null, as the callers test.
		public JsonData this[string key]
		{
			// Real LitJson throws KeyNotFoundException on a missing key.
			get { return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement v) ? Wrap(v) : null; }
		}

		public JsonData this[int index]
		{
			get { return element.ValueKind == JsonValueKind.Array && index >= 0 && index < Count ? Wrap(element[index]) : null; }
		}

		/// <summary>
		/// Throws unless the value is an array, while LitJson's Count also counts an object's
		/// properties.
		/// </summary>
		public int Count { get { return element.GetArrayLength(); } }

		public IList<JsonData> ValueAsArray()
		{
			List<JsonData> list = new List<JsonData>();
			foreach (JsonElement e in element.EnumerateArray())
				list.Add(Wrap(e));
			return list;
		}

		public string ValueAsString()
		{
			return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
		}

		public float ValueAsFloat()
		{
			return (float)Number();
		}

		public int ValueAsInt()
		{
			return (int)Number();
		}

		double Number()
		{
			if (element.ValueKind == JsonValueKind.Number)
				return element.GetDouble();
			double.TryParse(ValueAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d);
			return d;
		}
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			return JsonData.Wrap(JsonSerializer.Deserialize<JsonElement>(json));
		}
	}
}
