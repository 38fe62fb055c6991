// Stand-in for the asset-store JSON object the game parses its settings with; hands the parsing on
// to System.Text.Json. Only what the game calls: parse, enumerate an array, index by key, str.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject : IEnumerable
{
	readonly JsonElement element;

	public JSONObject(string json) { element = JsonDocument.Parse(json).RootElement; }
	JSONObject(JsonElement e) { element = e; }

	public JSONObject this[string key]
	{
		get { JsonElement v; return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out v) ? new JSONObject(v) : null; }
	}
	public string str { get { return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ToString(); } }

	public IEnumerator GetEnumerator()
	{
		List<JSONObject> list = new List<JSONObject>();
		if (element.ValueKind == JsonValueKind.Array) foreach (JsonElement e in element.EnumerateArray()) list.Add(new JSONObject(e));
		else if (element.ValueKind == JsonValueKind.Object) foreach (JsonProperty p in element.EnumerateObject()) list.Add(new JSONObject(p.Value));
		return list.GetEnumerator();
	}
}
