using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persistent manager that hands achievement progress (a 0-1 fraction) to WSApp's achievements
/// service, only when it rises, and tallies the profile's achievement counters.
/// </summary>
public class AchievementMgr : MonoBehaviour
{
	public static AchievementMgr Inst { get; private set; }

	void Awake()
	{
		Inst = this;
		DontDestroyOnLoad(this);
	}

	public void SetAchievementProgress(string achievementId, float progress)
	{
		Dictionary<string, float> known = PlayerProfile.Inst.MyData.Achievements.AchievementProgress;
		float old;
		known.TryGetValue(achievementId, out old);
		progress = Mathf.Clamp01(progress);
		if (progress <= old)
			return;
		known[achievementId] = progress;
		WSApp.Inst.SetAchievementProgress(achievementId, progress);
	}

	public void UnlockAchievement(string achievementId)
	{
		SetAchievementProgress(achievementId, 1.0f);
	}

	public void TallyKill()
	{
		PlayerProfile.Inst.MyData.Achievements.NumEnemiesDestroyed++;
	}
}
