// Faults found by following the jobs through the first commit's code, each mended in place.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// In the engine collection, so xUnit runs these tests one at a time alongside the other engine
/// classes, which drive the same static engine and singletons.
/// </summary>
[Collection("engine")]
public class AuditTests
{
	static PlayerProfile P { get { return PlayerProfile.Inst; } }

	[Fact]
	public void EnrageStartsOnlyBelowTheCriticalHealthFraction()
	{
		TestEngine.Reset();
		Application.LoadLevel("Game");
		// Waits up to 3000 frames for the scene's GameSystem, its monster control and that
		// monster's health, so the damage below lands on a live monster.
		for (int i = 0; i < 3000 && (GameSystem.Inst == null || GameSystem.Inst.pcControl == null || GameSystem.Inst.pcControl.CurrentHealth == 0); i++)
			Host.Frame();
		// A multiplier other than 1 lets the two asserts tell an enraged monster from a calm one.
		P.MyData.Player.currentMonster.EnrageMultiplier = 1.5;
		GameSystem.Inst.pcControl.Damage(20, false);
		Assert.Equal(1f, P.DetermineMonsterEnrageMultiplier());
		GameSystem.Inst.pcControl.Damage(60, false);
		Assert.Equal(1.5f, P.DetermineMonsterEnrageMultiplier());
	}

	[Fact]
	public void TimedBoostsSavedUnderAnyLocaleLoadBack()
	{
		TestEngine.Boot();
		CultureInfo was = CultureInfo.CurrentCulture;
		// German culture writes decimals with a comma. The finally puts the old culture back so
		// that later tests do not run under it.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			P.AwardBoost("Damage_med");
			P.LoadLocalProfile(P.PlayerName);
		}
		finally { CultureInfo.CurrentCulture = was; }
		Assert.InRange(P.GetTimedBoosts()[0].GetRemainingDuration().TotalHours, 3.99, 4);
	}

	[Fact]
	public void OnlyCompletedAchievementsUnlockOnTheGamesService()
	{
		TestEngine.Boot();
		// The two pauses let boot finish first, and then the achievement calls, before the file is
		// read.
		TestEngine.Wait(0.2f);
		List<string> done = new List<string>();
		WSApp.Inst.SetAchievementProgressSucceededEvent += done.Add;
		AchievementMgr.Inst.SetAchievementProgress("LevelUp", 0.5f);
		AchievementMgr.Inst.UnlockAchievement("IsThisTheEnd");
		TestEngine.Wait(0.2f);
		string unlocked = File.ReadAllText(Path.Combine(Application.persistentDataPath, "achievements.json"));
		Assert.Contains("IsThisTheEnd", unlocked);
		// A progress of 0.5 must not count as unlocked, either in the file or in the succeeded
		// events.
		Assert.DoesNotContain("LevelUp", unlocked);
		Assert.Equal(new[] { "IsThisTheEnd" }, done);
		Assert.IsType<WSAchievementsAndroid>(WSApp.Inst.WSAchievements);
	}
}
