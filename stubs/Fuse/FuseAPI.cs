// Stand-in for the game server's client: session, login, friends, configuration, game data and gift mail kept in
// fuse.json in the data folder; time from this machine's clock; never an ad. Answers come on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;

public class FuseAPI : MonoBehaviour
{
	public enum AccountType { FACEBOOK = 1, DEVICE_ID }

	public struct Friend { public string fuseId, accountId, alias; public bool pending; }

	public struct Mail { public int messageId, giftId, giftAmount; public DateTime timestamp; public string alias, message; }

	public static event Action SessionStartReceived, GameConfigurationReceived, AdClicked, AdDisplayed, AdWillClose;
	public static event Action<AccountType, string> AccountLoginComplete;
	public static event Action<int> SessionLoginError, FriendsListError, GameDataSetAcknowledged, MailListError, MailError;
	public static event Action<List<Friend>> FriendsListUpdated;
	public static event Action<int, int> GameDataError, AdAvailabilityResponse;
	public static event Action<string, string, Hashtable, int> GameDataReceived;
	public static event Action<DateTime> TimeUpdated;
	public static event Action<string> NotificationAction;
	public static event Action<List<Mail>, string> MailListReceived;
	public static event Action<int, string, int> MailAcknowledged;

	const string File = "fuse.json";
	const int NotConnected = 1, UnknownUser = 2;
	static bool session;
	static string user;
	static int lastRequest;

	static FuseAPI() { Host.Resetting += () => { session = false; user = null; }; }

	static void Log(string what) { Debug.Log("[game server] " + what); }
	static void Later(Action a) { StandIns.Later(a); }
	static JsonData Users(JsonData fuse) { return StandIns.Child(fuse, "users", true); }
	static JsonData Me(JsonData fuse) { return user == null ? null : StandIns.Child(Users(fuse), user); }

	public static void StartSession(string gameId)
	{
		session = true;
		user = null;
		Later(() => { SessionStartReceived?.Invoke(); GameConfigurationReceived?.Invoke(); });
	}

	public static Dictionary<string, string> GetGameConfig()
	{
		Dictionary<string, string> config = new Dictionary<string, string>();
		JsonData c = StandIns.Child(StandIns.Load(File), "config");
		if (c != null) foreach (string key in c.Keys) config[key] = c[key].ToString();
		return config;
	}

	public static void FacebookLogin(string facebookId, string name, string accessToken) { Login(AccountType.FACEBOOK, facebookId, name); }

	public static void DeviceLogin(string alias) { Login(AccountType.DEVICE_ID, alias, alias); }

	/// <summary>Finds the server account of (type, account), making a new one the first time.</summary>
	static void Login(AccountType type, string account, string alias)
	{
		if (!session) { Later(() => SessionLoginError?.Invoke(NotConnected)); return; }
		JsonData fuse = StandIns.Load(File), users = Users(fuse);
		string id = null;
		foreach (string k in users.Keys) if (StandIns.Str(users[k], "type") == type.ToString() && StandIns.Str(users[k], "account") == account) id = k;
		if (id == null)
		{
			int n = users.Count;
			while (users.ContainsKey((++n).ToString())) { }
			id = n.ToString();
			users[id] = StandIns.Obj();
			users[id]["type"] = type.ToString();
			users[id]["account"] = account;
		}
		users[id]["alias"] = alias;
		StandIns.Save(File, fuse);
		user = id;
		Later(() => AccountLoginComplete?.Invoke(type, account));
	}

	public static string GetFuseId() { return user ?? string.Empty; }

	/// <summary>The friends of the signed-in social account that have a server account.</summary>
	public static void UpdateFriendsListFromServer()
	{
		JsonData fuse = StandIns.Load(File), me = Me(fuse), users = Users(fuse);
		if (me == null) { Later(() => FriendsListError?.Invoke(NotConnected)); return; }
		List<Friend> friends = new List<Friend>();
		JsonData fb = StandIns.Load("facebook.json");
		if (StandIns.Str(me, "type") == AccountType.FACEBOOK.ToString() && StandIns.Str(StandIns.Child(fb, "me"), "id") == StandIns.Str(me, "account"))
			foreach (JsonData f in StandIns.Child(fb, "friends", true, true))
				foreach (string k in users.Keys)
					if (StandIns.Str(users[k], "type") == AccountType.FACEBOOK.ToString() && StandIns.Str(users[k], "account") == StandIns.Str(f, "id"))
						friends.Add(new Friend { fuseId = k, accountId = StandIns.Str(f, "id"), alias = StandIns.Str(users[k], "alias") });
		Later(() => FriendsListUpdated?.Invoke(friends));
	}

	public static int SetGameData(Hashtable data) { return SetGameData("", data); }

	public static int SetGameData(string key, Hashtable data)
	{
		int id = ++lastRequest;
		JsonData fuse = StandIns.Load(File), me = Me(fuse);
		if (me == null) { Later(() => GameDataError?.Invoke(NotConnected, id)); return id; }
		JsonData set = StandIns.Child(StandIns.Child(me, "data", true), key ?? "", true);
		foreach (DictionaryEntry e in data) if (e.Value != null) set[e.Key.ToString()] = e.Value.ToString();
		StandIns.Save(File, fuse);
		Later(() => GameDataSetAcknowledged?.Invoke(id));
		return id;
	}

	public static int GetGameData(string[] keys) { return GetFriendGameData(user, "", keys); }

	public static int GetGameData(string key, string[] keys) { return GetFriendGameData(user, key, keys); }

	public static int GetFriendGameData(string fuseId, string[] keys) { return GetFriendGameData(fuseId, "", keys); }

	/// <summary>The asked keys (all when none) of the user's data set key.</summary>
	public static int GetFriendGameData(string fuseId, string key, string[] keys)
	{
		int id = ++lastRequest;
		JsonData owner = user == null || fuseId == null ? null : StandIns.Child(Users(StandIns.Load(File)), fuseId);
		int code = user == null ? NotConnected : UnknownUser;
		if (owner == null) { Later(() => GameDataError?.Invoke(code, id)); return id; }
		JsonData set = StandIns.Child(StandIns.Child(owner, "data"), key ?? "");
		Hashtable data = new Hashtable();
		if (set != null)
			foreach (string k in set.Keys) if (keys == null || keys.Length == 0 || Array.IndexOf(keys, k) >= 0) data[k] = set[k].ToString();
		Later(() => GameDataReceived?.Invoke(fuseId, key ?? "", data, id));
		return id;
	}

	/// <summary>
	/// Reads the signed-in user's mail from fuse.json on this machine rather than from the game
	/// server. A mail stays listed until SetMailAsReceived removes it.
	/// </summary>
	public static void GetMailListFromServer()
	{
		JsonData me = Me(StandIns.Load(File));
		if (me == null) { Later(() => MailListError?.Invoke(NotConnected)); return; }
		List<Mail> mail = new List<Mail>();
		foreach (JsonData m in StandIns.Child(me, "mail", true, true))
			mail.Add(new Mail {
				messageId = (int)StandIns.Num(m, "id"), giftId = (int)StandIns.Num(m, "gift"), giftAmount = (int)StandIns.Num(m, "amount"),
				timestamp = DateTime.Parse(StandIns.Str(m, "time"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
				alias = StandIns.Str(m, "alias"), message = StandIns.Str(m, "message") });
		string owner = user;
		Later(() => MailListReceived?.Invoke(mail, owner));
	}

	/// <summary>
	/// Delivers at once by appending to the receiver's mail in the local file. An unknown receiver
	/// or no sign-in raises MailError, which carries no request id.
	/// </summary>
	public static int SendMailWithGift(string fuseId, string message, int giftId, int giftAmount)
	{
		int id = ++lastRequest;
		JsonData fuse = StandIns.Load(File), me = Me(fuse), to = fuseId == null ? null : StandIns.Child(Users(fuse), fuseId);
		int code = me == null ? NotConnected : UnknownUser;
		if (me == null || to == null) { Later(() => MailError?.Invoke(code)); return id; }
		int messageId = (int)StandIns.Num(fuse, "last_mail_id") + 1;
		fuse["last_mail_id"] = messageId;
		JsonData m = StandIns.Obj();
		m["id"] = messageId;
		m["from"] = user;
		m["alias"] = StandIns.Str(me, "alias");
		m["message"] = message ?? "";
		m["gift"] = giftId;
		m["amount"] = giftAmount;
		m["time"] = DateTime.UtcNow.ToString("o");
		StandIns.Child(to, "mail", true, true).Add(m);
		StandIns.Save(File, fuse);
		Later(() => MailAcknowledged?.Invoke(messageId, fuseId, id));
		return id;
	}

	public static void SetMailAsReceived(int messageId)
	{
		JsonData fuse = StandIns.Load(File), mail = StandIns.Child(Me(fuse), "mail");
		if (mail == null) return;
		for (int i = mail.Count - 1; i >= 0; i--) if ((int)StandIns.Num(mail[i], "id") == messageId) ((IList)mail).RemoveAt(i);
		StandIns.Save(File, fuse);
	}

	/// <summary>
	/// Answers with this machine's UTC clock, where the real client reports the server's time.
	/// </summary>
	public static void TimeFromServer() { Later(() => TimeUpdated?.Invoke(DateTime.UtcNow)); }

	public static void CheckAdAvailable() { Later(() => AdAvailabilityResponse?.Invoke(0, 0)); }

	/// <summary>
	/// No ad is shown: only AdWillClose is raised, on a later frame. AdDisplayed and AdClicked are
	/// never raised here, unlike the real SDK, which displays an ad.
	/// </summary>
	public static void ShowAd() { Later(() => AdWillClose?.Invoke()); }

	public static void RegisterEvent(string message, Hashtable values) { Log("event " + message + Text(values)); }

	public static void RegisterEvent(string name, string paramName, string paramValue, Hashtable variables)
	{
		Log("event " + name + " " + paramName + "=" + paramValue + Text(variables));
	}

	public static void RegisterLevel(int level) { Log("level " + level); }

	public static void RegisterCurrency(int type, int balance) { Log("currency " + type + " = " + balance); }

	public static void SetupPushNotifications(string gcmProjectID) { Log("push notifications for " + gcmProjectID); }

	public static void DisplayNotifications() { Log("display notifications"); }

	static string Text(Hashtable values)
	{
		List<string> s = new List<string>();
		if (values != null) foreach (DictionaryEntry e in values) s.Add(" " + e.Key + "=" + e.Value);
		s.Sort(StringComparer.Ordinal);
		return string.Concat(s);
	}
}
