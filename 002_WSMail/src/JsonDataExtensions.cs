/*
 * Reads typed values from parsed LitJson data without throwing. GetData returns a value only when
 * the data is an object that holds the key. Each getter builds on GetData, converts between number
 * kinds and falls back to a default.
 */
using LitJson;

/// <summary>
/// Helpers for reading saved JSON: a missing or null key gives the default.
/// </summary>
public static class JsonDataExtensions
{
	public static JsonData GetData(this JsonData data, string key)
	{
		return data.IsObject && data.ContainsKey(key) ? data[key] : null;
	}

	public static int GetInt(this JsonData data, string key)
	{
		JsonData d = data.GetData(key);
		// Long and double values are narrowed by casting, so 2.9 reads as 2.
		return d == null ? 0 : d.IsInt ? (int)d : d.IsLong ? (int)(long)d : d.IsDouble ? (int)(double)d : 0;
	}

	public static double GetDouble(this JsonData data, string key, double defaultValue = 0)
	{
		JsonData d = data.GetData(key);
		return d == null ? defaultValue : d.IsDouble ? (double)d : d.IsInt ? (int)d : d.IsLong ? (long)d : defaultValue;
	}

	public static bool GetBool(this JsonData data, string key, bool defaultValue = false)
	{
		JsonData d = data.GetData(key);
		return d != null && d.IsBoolean ? (bool)d : defaultValue;
	}

	public static string GetString(this JsonData data, string key)
	{
		JsonData d = data.GetData(key);
		return d != null && d.IsString ? (string)d : null;
	}

	// A missing list reads as an empty one.
	public static JsonData GetList(this JsonData data, string key)
	{
		JsonData d = data.GetData(key);
		if (d != null && d.IsArray)
			return d;
		// A fresh empty array lets callers loop over the result without a null check.
		d = new JsonData();
		d.SetJsonType(JsonType.Array);
		return d;
	}
}
