// Stand-in for the games-services plugin: sign-in succeeds locally; unlocks are recorded in achievements.json in the
// data folder (id: percent done); the overlay prints a line. Answers come on a later frame.
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class GPGAchievementMetadata
{
	public string achievementId;
	public int state;
}

public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent, authenticationFailedEvent;
	public static event Action licenseCheckFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;

	internal static void Authenticated(string userId) { StandIns.Later(() => authenticationSucceededEvent?.Invoke(userId)); }
	internal static void Unlocked(string id, bool newly) { StandIns.Later(() => unlockAchievementSucceededEvent?.Invoke(id, newly)); }
}

public static class PlayGameServices
{
	internal const string File = "achievements.json";

	public static void authenticate() { GPGManager.Authenticated("local player"); }

	public static void signOut() { }

	/// <summary>The recorded achievements: state 0 (unlocked) at 100 percent, else 1 (revealed).</summary>
	public static List<GPGAchievementMetadata> getAllAchievementMetadata()
	{
		List<GPGAchievementMetadata> list = new List<GPGAchievementMetadata>();
		JsonData a = StandIns.Load(File);
		foreach (string id in a.Keys) list.Add(new GPGAchievementMetadata { achievementId = id, state = StandIns.Num(a, id) >= 100 ? 0 : 1 });
		return list;
	}

	public static void reloadAchievementAndLeaderboardData() { }

	public static void showAchievements() { Debug.Log("[achievements] overlay shown"); }

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		JsonData a = StandIns.Load(File);
		bool newly = StandIns.Num(a, achievementId) < 100;
		a[achievementId] = 100.0;
		StandIns.Save(File, a);
		GPGManager.Unlocked(achievementId, newly);
	}
}
