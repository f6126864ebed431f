// Stand-in for the device utilities plugin's local notifications: what is scheduled and cancelled is recorded in
// notifications.json in the data folder (id: when, title, text, extra data). None arrives while the game runs.
using System;
using LitJson;

public static class EtceteraAndroidManager
{
	public static event Action<string> notificationReceivedEvent;
}

public static class EtceteraAndroid
{
	const string File = "notifications.json";

	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		JsonData all = StandIns.Load(File);
		int id = 1;
		while (all.ContainsKey(id.ToString())) id++;
		JsonData n = StandIns.Obj();
		n["when"] = DateTime.UtcNow.AddSeconds(secondsFromNow).ToString("o");
		n["title"] = title ?? "";
		n["text"] = subtitle ?? "";
		n["extra"] = extraData ?? "";
		all[id.ToString()] = n;
		StandIns.Save(File, all);
		return id;
	}

	public static void cancelNotification(int notificationId)
	{
		JsonData all = StandIns.Load(File);
		if (((System.Collections.IDictionary)all).Contains(notificationId.ToString())) { ((System.Collections.IDictionary)all).Remove(notificationId.ToString()); StandIns.Save(File, all); }
	}

	public static void cancelAllNotifications() { StandIns.Save(File, StandIns.Obj()); }
}
