// Stand-in for MiniJSON (the Hashtable/ArrayList form: MiniJSON.jsonDecode / MiniJSON.jsonEncode),
// handing on to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

public class MiniJSON
{
	/// <summary>
	/// Objects become Hashtable, arrays ArrayList, numbers double, and true/false/null bool and null.
	/// Text that is not JSON gives null.
	/// </summary>
	public static object jsonDecode(string json)
	{
		if (json == null) return null;
		try
		{
			// Nesting deeper than 64 levels, System.Text.Json's default limit, throws
			// JsonException and so gives null here, while MiniJSON's own recursive parser has no
			// depth limit.
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
			{
				return Read(doc.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	/// <summary>
	/// Dictionaries become objects and lists arrays; a value of another kind gives null.
	/// </summary>
	public static string jsonEncode(object json)
	{
		var stream = new MemoryStream();
		using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
		{
			if (!Write(writer, json)) return null;
		}
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	static object Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
		case JsonValueKind.Object:
			var table = new Hashtable();
			foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = Read(p.Value);
			return table;
		case JsonValueKind.Array:
			var list = new ArrayList();
			foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item));
			return list;
		case JsonValueKind.String:
			return e.GetString();
		case JsonValueKind.Number:
			return e.GetDouble();
		case JsonValueKind.True:
			return true;
		case JsonValueKind.False:
			return false;
		default:
			return null;
		}
	}

	static bool Write(Utf8JsonWriter writer, object value)
	{
		switch (value)
		{
		case null:
			writer.WriteNullValue();
			return true;
		case string s:
			writer.WriteStringValue(s);
			return true;
		case char c:
			writer.WriteStringValue(c.ToString());
			return true;
		case bool b:
			writer.WriteBooleanValue(b);
			return true;
		case IDictionary dict:
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in dict)
			{
				writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				if (!Write(writer, entry.Value)) return false;
			}
			writer.WriteEndObject();
			return true;
		case IList list:
			writer.WriteStartArray();
			foreach (object item in list)
			{
				if (!Write(writer, item)) return false;
			}
			writer.WriteEndArray();
			return true;
		case Enum en:
			writer.WriteNumberValue(Convert.ToInt64(en, CultureInfo.InvariantCulture));
			return true;
		case sbyte or byte or short or ushort or int or uint or long:
			writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			return true;
		case ulong ul:
			writer.WriteNumberValue(ul);
			return true;
		case float or double or decimal:
			double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			if (double.IsNaN(d) || double.IsInfinity(d)) return false;
			writer.WriteNumberValue(d);
			return true;
		default:
			return false;
		}
	}
}
