/*
 * Holds the whole player profile and converts it to and from JSON. SaveToJson walks the public
 * fields by reflection through Write. LoadFromJson reads each part back by key through the
 * JsonDataExtensions getters, so missing keys become defaults. Input that cannot be parsed only
 * sets Version to 0 and leaves the other fields as they were.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LitJson;

/// <summary>
/// The player's profile as PlayerProfile keeps it in PlayerPrefs, written as JSON. Version 0
/// marks data that could not be read, which PlayerProfile will not save over.
/// </summary>
[Serializable]
public class SaveData
{
	public const int CurrentVersion = 1;

	[Serializable]
	public class MailData
	{
		public List<WSAppMail> Mail = new List<WSAppMail>();
	}

	/// <summary>
	/// New instances start at the current version; loading replaces it with the stored one, which
	/// is 0 when the key is absent.
	/// </summary>
	public int Version = CurrentVersion;
	public PlayerData Player = new PlayerData();
	public ScoreData Scores = new ScoreData();
	public AchievementData Achievements = new AchievementData();
	public MailData SavedMail = new MailData();
	public List<int> NotificationIDs = new List<int>();
	public int AdMapOccurrences;
	public int AdRetryOccurrences;
	public int AdTitleOccurrences;

	public string SaveToJson()
	{
		JsonWriter writer = new JsonWriter();
		Write(writer, this);
		return writer.ToString();
	}

	public void LoadFromJson(string json)
	{
		JsonData data = null;
		try
		{
			// A JsonException from malformed text is swallowed, leaving data null.
			data = JsonMapper.ToObject(json);
		}
		catch (JsonException)
		{
		}
		if (data == null || !data.IsObject)
		{
			Version = 0;
			return;
		}
		// Player and Achievements receive the stored version, so they can read older layouts
		// differently.
		Version = data.GetInt("Version");
		Player.LoadFromJson(Version, data.GetData("Player"));
		Scores.LoadFromJson(data.GetData("Scores"));
		Achievements.LoadFromJson(Version, data.GetData("Achievements"));
		AdMapOccurrences = data.GetInt("AdMapOccurrences");
		AdRetryOccurrences = data.GetInt("AdRetryOccurrences");
		AdTitleOccurrences = data.GetInt("AdTitleOccurrences");

		NotificationIDs.Clear();
		foreach (JsonData id in data.GetList("NotificationIDs"))
			NotificationIDs.Add((int)id);

		SavedMail.Mail.Clear();
		JsonData mail = data.GetData("SavedMail");
		if (mail != null)
		{
			foreach (JsonData m in mail.GetList("Mail"))
			{
				DateTime time;
				// A missing or unparsable timestamp leaves time at DateTime.MinValue, because
				// TryParse sets its out value to default on failure. RoundtripKind keeps the Kind
				// that Write's "o" format recorded.
				DateTime.TryParse(m.GetString("Timestamp"), null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
				// Item is stored as the enum's number, matching how Write saves enums.
				SavedMail.Mail.Add(new WSAppMail(m.GetString("Sender"), (MailItem)m.GetInt("Item"), time));
			}
		}
	}

	/// <summary>
	/// Writes public fields, honouring LitJson.Exclude and Include; enums as numbers and times as
	/// round-trip strings.
	/// </summary>
	static void Write(JsonWriter w, object o)
	{
		if (o == null) w.Write((string)null);
		else if (o is string) w.Write((string)o);
		else if (o is bool) w.Write((bool)o);
		else if (o is Enum || o is int) w.Write(Convert.ToInt32(o));
		else if (o is long) w.Write((long)o);
		else if (o is float || o is double) w.Write(Convert.ToDouble(o));
		else if (o is DateTime) w.Write(((DateTime)o).ToString("o"));
		else if (o is IDictionary)
		{
			w.WriteObjectStart();
			foreach (DictionaryEntry e in (IDictionary)o)
			{
				w.WritePropertyName(e.Key.ToString());
				Write(w, e.Value);
			}
			w.WriteObjectEnd();
		}
		else if (o is IEnumerable)
		{
			w.WriteArrayStart();
			foreach (object item in (IEnumerable)o)
				Write(w, item);
			w.WriteArrayEnd();
		}
		else
		{
			bool excluded = o.GetType().IsDefined(typeof(ExcludeAttribute), true);
			w.WriteObjectStart();
			// Only public instance fields are written, so properties and private fields never
			// reach the JSON.
			foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (excluded ? f.IsDefined(typeof(IncludeAttribute), true) : !f.IsDefined(typeof(ExcludeAttribute), true))
				{
					w.WritePropertyName(f.Name);
					Write(w, f.GetValue(o));
				}
			}
			w.WriteObjectEnd();
		}
	}
}
