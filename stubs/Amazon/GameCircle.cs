// Stand-in for the second store's games service: init succeeds locally; achievement progress is recorded in
// achievements.json in the data folder (id: percent done); the overlay prints a line. Answers come on a later frame.
using System;
using LitJson;
using UnityEngine;

public class AmazonGameCircle
{
	public static readonly AmazonGameCircle Inst = new AmazonGameCircle();
	public event Action InitSucceededEvent;
	public event Action<string> InitFailedEvent;

	public void Init() { StandIns.Later(() => InitSucceededEvent?.Invoke()); }
}

public static class AGSClient
{
	public static void ShowGameCircleOverlay() { Debug.Log("[achievements] overlay shown"); }
}

public class AGSUpdateAchievementResponse
{
	public string achievementId, error;
	public bool IsError() { return error != null; }
}

public static class AGSAchievementsClient
{
	public static event Action<AGSUpdateAchievementResponse> UpdateAchievementCompleted;

	/// <summary>Keeps the highest progress reported for the achievement.</summary>
	public static void UpdateAchievementProgress(string achievementId, float progress)
	{
		JsonData a = StandIns.Load(PlayGameServices.File);
		a[achievementId] = Math.Max(StandIns.Num(a, achievementId), progress);
		StandIns.Save(PlayGameServices.File, a);
		StandIns.Later(() => UpdateAchievementCompleted?.Invoke(new AGSUpdateAchievementResponse { achievementId = achievementId }));
	}
}
