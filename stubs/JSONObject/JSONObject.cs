// Stand-in for JSONObject: a JSON tree parsed with System.Text.Json's reader.
// Strings keep their escapes as written in the text (str), and ToString writes them back so.
// Null, empty or bad text gives a NULL object (list null).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	public bool b;
	string numberText;

	JSONObject()
	{
	}

	public JSONObject(JSONObject[] list)
	{
		type = Type.ARRAY;
		this.list = new List<JSONObject>(list);
	}

	public JSONObject(string str) : this(str, -2, false, false)
	{
	}

	// maxDepth, storeExcessLevels and strict are taken as given and not used
	public JSONObject(string str, int maxDepth, bool storeExcessLevels, bool strict)
	{
		if (string.IsNullOrEmpty(str)) {
			return;
		}
		try {
			Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(str));
			reader.Read();
			read(ref reader);
			if (reader.Read()) {
				throw new JsonException("text after the JSON value");
			}
		} catch (JsonException) {
			type = Type.NULL;
			list = null;
			keys = null;
		}
	}

	void read(ref Utf8JsonReader reader)
	{
		switch (reader.TokenType) {
		case JsonTokenType.StartObject:
			type = Type.OBJECT;
			list = new List<JSONObject>();
			keys = new List<string>();
			while (reader.Read() && reader.TokenType != JsonTokenType.EndObject) {
				keys.Add(Encoding.UTF8.GetString(reader.ValueSpan));
				reader.Read();
				list.Add(readChild(ref reader));
			}
			break;
		case JsonTokenType.StartArray:
			type = Type.ARRAY;
			list = new List<JSONObject>();
			while (reader.Read() && reader.TokenType != JsonTokenType.EndArray) {
				list.Add(readChild(ref reader));
			}
			break;
		case JsonTokenType.String:
			type = Type.STRING;
			str = Encoding.UTF8.GetString(reader.ValueSpan);
			break;
		case JsonTokenType.Number:
			type = Type.NUMBER;
			numberText = Encoding.UTF8.GetString(reader.ValueSpan);
			n = float.Parse(numberText, CultureInfo.InvariantCulture);
			break;
		case JsonTokenType.True:
		case JsonTokenType.False:
			type = Type.BOOL;
			b = reader.TokenType == JsonTokenType.True;
			break;
		}
	}

	static JSONObject readChild(ref Utf8JsonReader reader)
	{
		JSONObject child = new JSONObject();
		child.read(ref reader);
		return child;
	}

	public bool HasField(string name)
	{
		return keys != null && keys.Contains(name);
	}

	public JSONObject this[string name] {
		get {
			int index = keys == null ? -1 : keys.IndexOf(name);
			return index < 0 ? null : list[index];
		}
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		write(sb);
		return sb.ToString();
	}

	void write(StringBuilder sb)
	{
		switch (type) {
		case Type.OBJECT:
			sb.Append('{');
			for (int i = 0; i < list.Count; i++) {
				sb.Append(i > 0 ? ",\"" : "\"").Append(keys[i]).Append("\":");
				list[i].write(sb);
			}
			sb.Append('}');
			break;
		case Type.ARRAY:
			sb.Append('[');
			for (int i = 0; i < list.Count; i++) {
				if (i > 0) {
					sb.Append(',');
				}
				list[i].write(sb);
			}
			sb.Append(']');
			break;
		case Type.STRING:
			sb.Append('"').Append(str).Append('"');
			break;
		case Type.NUMBER:
			sb.Append(numberText);
			break;
		case Type.BOOL:
			sb.Append(b ? "true" : "false");
			break;
		default:
			sb.Append("null");
			break;
		}
	}
}
