// The game's smaller jobs through its own objects: lives and their reminders, boosts and awards, challenges,
// the monster's levels and upgrades, gift mail, the credits roll, tween groups, the low-health flash and the hint sparkle.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another, so this class never races the other
/// "engine" classes over shared singletons such as PlayerProfile.Inst and the engine's scene state.
/// </summary>
[Collection("engine")]
public class GameJobsTests
{
	/// <summary>
	/// Closes a LevelDef with star goals of 100, 200 and 300 points; it carries the closing
	/// LevelDef tag, so each level fragment it is appended to must leave that tag open.
	/// </summary>
	const string Stars = "<FirstStarGoalScore>100</FirstStarGoalScore><SecondStarGoalScore>200</SecondStarGoalScore><ThirdStarGoalScore>300</ThirdStarGoalScore></LevelDef>";
	/// <summary>
	/// Two MoveLimit levels with 10 moves each, plus the Endless LEVEL020 that the challenge test
	/// runs on; all three share the star goals above, so 300 points earns three stars and 100 earns
	/// one.
	/// </summary>
	const string Levels = "<Definitions><LevelDef><LevelID>LEVEL001</LevelID><LevelType>MoveLimit</LevelType><MoveLimit>10</MoveLimit>" + Stars +
		"<LevelDef><LevelID>LEVEL002</LevelID><LevelType>MoveLimit</LevelType><MoveLimit>10</MoveLimit>" + Stars +
		"<LevelDef><LevelID>LEVEL020</LevelID><LevelType>Endless</LevelType>" + Stars + "</Definitions>";

	/// <summary>
	/// A property rather than a cached field, so every access reads the profile instance made by
	/// the latest Boot.
	/// </summary>
	static PlayerProfile P { get { return PlayerProfile.Inst; } }

	// The persistent objects on our levels; config holds JSON members of the server's game configuration.
	static void Boot(string config = "") => TestEngine.Boot(config, Levels);

	/// <summary>
	/// Loading the Shell scene and running half a second of engine time is how these tests trigger
	/// the work done on scene load, such as clearing expired boosts and refreshing challenges.
	/// </summary>
	static void Shell() { Application.LoadLevel("Shell"); TestEngine.Wait(0.5f); }

	// Scheduled local notifications: title and seconds from now.
	static (string title, double secs)[] Reminders()
	{
		// The file holds one JSON object whose values are the scheduled notifications, each with a
		// title and a "when" stamp.
		JsonData all = JsonMapper.ToObject(File.ReadAllText(Path.Combine(Application.persistentDataPath, "notifications.json")));
		// RoundtripKind keeps the stored UTC stamps in UTC, so the difference with UtcNow is in
		// true seconds; sorting by it puts the soonest reminder first, which the tests read as
		// [0].
		return ((System.Collections.IDictionary)all).Values.Cast<JsonData>().Select(n => (n["title"].ToString(),
			(DateTime.Parse(n["when"].ToString(), null, DateTimeStyles.RoundtripKind) - DateTime.UtcNow).TotalSeconds)).OrderBy(n => n.Item2).ToArray();
	}

	[Fact]
	public void LostLivesComeBackEveryHalfHourAndOnlyTheLatestRemindersStayScheduled()
	{
		Boot();
		// Starting from the full five lives, these two calls leave 2, and each loss reschedules
		// the reminders.
		P.ModifyHealth(-2);
		P.ModifyHealth(-1);
		Assert.Equal(2, P.CurrentHealth);
		var r = Reminders();
		// With lives missing, one lives reminder is queued ahead of three comeback reminders.
		Assert.Equal(new[] { "title_livesreminder", "title_comeback", "title_comeback", "title_comeback" }, r.Select(n => n.title));
		// Three missing lives at one per half hour: 3 × 1800 = 5400 s until full, less the few
		// seconds the test has already run.
		Assert.InRange(r[0].secs, 5395, 5400);
		// The latest comeback reminder sits 14 days out: 14 × 86400 = 1209600 s.
		Assert.InRange(r[3].secs, 1209595, 1209600);
		// a timer started 4000 s ago has given two lives back and runs 1400 s to the next
		P.SaveLocalProfile();
		// Saving first puts the profile JSON into PlayerPrefs; swapping its prevDate text for a
		// stamp 4000 s old fakes the elapsed time without waiting, and the reload reads it back.
		PlayerPrefs.SetString(P.PlayerName, PlayerPrefs.GetString(P.PlayerName).Replace(P.MyData.Player.prevDate, DateTime.UtcNow.AddSeconds(-4000).ToString()));
		P.LoadLocalProfile(P.PlayerName);
		Host.Frame();
		// 4000 s holds two whole 1800 s intervals, so 2 + 2 = 4 lives, and 4000 − 3600 = 400 s
		// into the next one leaves 1400 s, which the label shows as 23 minutes and 20 seconds.
		Assert.Equal(4, P.CurrentHealth);
		Assert.StartsWith("23:", P.TimeUntilLifeLabel());
		P.ModifyHealth(-1);
		// Back at 3 lives, the full-health reminder is 1400 + 1800 = 3200 s away, because the
		// running timer keeps its progress.
		Assert.InRange(Reminders()[0].secs, 3195, 3200);
		// Gaining more than the missing lives stops at the five-life cap.
		P.ModifyHealth(9);
		Assert.Equal(5, P.CurrentHealth);
		// At full health the lives reminder is gone and only the three comeback reminders remain,
		// with one stored notification ID each, so earlier reminders were replaced rather than
		// added to.
		Assert.Equal(3, Reminders().Length);
		Assert.Equal(3, P.MyData.NotificationIDs.Count);
	}

	[Fact]
	public void AwardedBoostsFillTheInventoryOrRunOnTheClockUntilTheyExpire()
	{
		Boot();
		// The WildCard lands in the inventory, while Gold adds no inventory item, which keeps the
		// total at 1.
		P.AwardBoost("WildCard");
		P.AwardBoost("Gold");
		Assert.Equal(1, P.GetInventoryQuantity(Defines.InventoryItem.WildCard));
		Assert.Equal(1, P.GetAllInventoryQuantities());
		// Awarding the small damage boost while the medium one runs still leaves a single timed
		// boost, the medium one with its four hours, as the key list below confirms.
		P.AwardBoost("Damage_med");
		P.AwardBoost("Damage_sm");
		Assert.InRange(P.GetTimedBoosts().Single().GetRemainingDuration().TotalHours, 3.99, 4);
		P.UpdateGameData(false);
		// UpdateGameData recomputes tile values from the active boosts; AttackOne reads 11 here,
		// against the base of 10 that the upgrade test restores.
		Assert.Equal(11f, P.GetTileValue(Defines.TileTypes.AttackOne), 3);
		P.AwardBoost("InfLives_sm");
		// While the infinite-lives boost runs, a loss leaves health at 5.
		P.ModifyHealth(-1);
		Assert.Equal(5, P.CurrentHealth);
		Assert.Equal(new[] { "Damage_med", "InfLives_sm" }, P.MyData.Player.activeTimedBoosts.Keys);
		// Backdating every expiry by a minute lets the next scene load drop the boosts without
		// waiting hours; after that, a loss counts again.
		foreach (TimedBoost b in P.GetTimedBoosts()) b.Expires = DateTime.UtcNow.AddMinutes(-1);
		Shell();
		Assert.Empty(P.GetTimedBoosts());
		P.ModifyHealth(-1);
		Assert.Equal(4, P.CurrentHealth);
	}

	[Fact]
	public void AChallengeFromTheServerPaysItsTierRewardsOnItsOwnBoardUntilItEnds()
	{
		// Formats UTC now plus d days in the invariant "yyyy-MM-dd HH:mm:ss" form that the
		// challenge entries use.
		Func<double, string> at = d => DateTime.UtcNow.AddDays(d).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		string start = at(-1), good = ",LEVEL020,tokyo_east,Damage_med,WildCard,InfLives_lrg\"";
		// Each entry reads start, end, level, node and three rewards: le_a and le_d started a day
		// ago, le_b starts in half a day, and le_c's node is "nowhere"; the assertions below show
		// that le_d is the one taken as active.
		Boot("\"le_a\":\"" + start + "," + at(1) + ",LEVEL020,tokyo_east,Damage_med,Gold,WildCard\",\"le_b\":\"" + at(0.5) + "," + at(1) + good +
			",\"le_c\":\"" + start + "," + at(1) + ",LEVEL020,nowhere,WildCard,WildCard,WildCard\",\"le_d\":\"" + start + "," + at(1) + good);
		GameMgr.Inst.LoadLevelDef("LEVEL020");
		ChallengeMgr c = ChallengeMgr.Inst;
		c.UpdateChallenges();
		// One second of engine time lets the update finish before the active challenge is read.
		TestEngine.Wait(1);
		ChallengeData ch = c.GetActiveChallenge();
		// The leaderboard name joins the level ID and the start stamp, so each run of a challenge
		// keeps its own scores.
		Assert.Equal("LEVEL020," + start, ch.LeaderboardName);
		Assert.Equal(new[] { "Damage_med", "WildCard", "InfLives_lrg" }, ch.Rewards);
		// The node tokyo_east resolves to the city tokyo.
		Assert.Equal("tokyo", c.GetActiveChallengeNode().CityName);
		// With 26 hours 5 minutes left the label reads "26:05", with no day part, and with 30
		// seconds left it reads "0:30".
		Assert.Equal("26:05", c.GetFormattedRemainingChallengeTime(ch.EndDateTime.AddMinutes(-26 * 60 - 5)));
		Assert.Equal("0:30", c.GetFormattedRemainingChallengeTime(ch.EndDateTime.AddSeconds(-30)));
		GameMgr.Inst.SetupLevel("LEVEL020", "tokyo", 1, true);
		GameMgr.Inst.LevelScore = 250;
		// Winning with 250 points pays only the WildCard among the three challenge rewards and
		// starts no timed boost.
		GameMgr.Inst.CalculateWinLevelRewards();
		Assert.Equal(1, P.GetInventoryQuantity(Defines.InventoryItem.WildCard));
		Assert.Empty(P.GetTimedBoosts());
		// The score is stored under the challenge board name, and while the challenge runs
		// GetLevelScore for LEVEL020 reads that entry; once the challenge ends, the same call
		// returns -1.
		Assert.Equal(250, P.MyData.Scores.LevelScores[ch.LeaderboardName]);
		Assert.Equal(250, P.GetLevelScore("LEVEL020"));
		int updates = 0;
		c.OnChallengeDataUpdate += () => updates++;
		// Loading the shell scene raises at least one challenge data update.
		Shell();
		Assert.NotEqual(0, updates);
		Assert.True(c.IsChallengeAvailable());
		// Moving the end into the past is enough for the manager to retire the challenge within
		// half a second.
		ch.EndDateTime = DateTime.UtcNow.AddSeconds(-1);
		TestEngine.Wait(0.5f);
		Assert.False(c.IsChallengeAvailable());
		Assert.Equal(-1, P.GetLevelScore("LEVEL020"));
	}

	[Fact]
	public void StarsRaiseTheMonstersLevelAndEachLevelPaysForOneUpgrade()
	{
		Boot();
		// Three stars from LEVEL001 and one from LEVEL002 give 4 experience; the 900 on a
		// challenge board key adds nothing.
		P.MyData.Scores.LevelScores["LEVEL001"] = 300;
		P.MyData.Scores.LevelScores["LEVEL002"] = 100;
		P.MyData.Scores.LevelScores["LEVEL020,2014-01-01 00:00:00"] = 900;
		Assert.Equal(4, P.CurrentExperience);
		// Four stars put the monster at level 2, which leaves one perk to spend.
		Assert.Equal(2, P.CurrentMonsterLevel);
		Assert.True(P.HasUnspentPerks);
		// Spending that perk on the next nuclear level leaves none.
		P.UpgradeMonsterNuclear(P.MonsterNuclearLevel + 1);
		Assert.Equal(0, P.CurrentMonsterPerks);
		P.UpgradeMonsterAttack(1);
		P.UpdateGameData(false);
		// Attack level 1 lifts the AttackOne tile from its base of 10 to 12 once UpdateGameData
		// recomputes it.
		Assert.Equal(12f, P.GetTileValue(Defines.TileTypes.AttackOne));
		P.UpgradeMonsterNuclear(2);
		Assert.Equal(350f, P.MonsterBreathDamage);
		// Asking for defense 20 stops at level 9, where max health is 160 and the last-stand
		// multiplier is 0.8.
		P.UpgradeMonsterDefense(20);
		Assert.Equal(9, P.MonsterDefenseLevel);
		Assert.Equal(160, P.MonsterMaxHealth);
		Assert.Equal(0.8f, P.MonsterLastStandMultiplier, 4);
		// AttackCostToUpgrade gives 1 for level 8 and jumps to 10000 for level 9.
		Assert.Equal(1, P.AttackCostToUpgrade(8));
		Assert.Equal(10000, P.AttackCostToUpgrade(9));
		// The reset undoes every upgrade, bringing AttackOne back to 10 and returning the one perk
		// that level 2 grants.
		P.ResetMonsterUpgrades();
		P.UpdateGameData(false);
		Assert.Equal(10f, P.GetTileValue(Defines.TileTypes.AttackOne));
		Assert.Equal(1, P.CurrentMonsterPerks);
	}

	[Fact]
	public void ReceivingGiftedLivesFillsUpToFullLeavesTheRestUnreadAndBackClosesTheList()
	{
		Boot();
		// Three lives remain, so two of the three gifts below fill them up.
		P.ModifyHealth(-2);
		// Three unread life gifts from the same sender.
		for (int i = 0; i < 3; i++) P.UnreadMail.Add(new WSAppMail("100002", MailItem.LifeGift, DateTime.UtcNow));
		Shell();
		GUIPanel screen = ShellManager.Inst.getPanel("MessagesScreen");
		screen.TransitionIn();
		TestEngine.Wait(0.5f);
		// UICamera.Notify sends the OnClick message straight to the button, as a tap would.
		UICamera.Notify(screen.transform.Find("ReceiveBtn").gameObject, "OnClick", null);
		// Only two gifts are used to reach five lives; the third stays in the unread mail.
		Assert.Equal(5, P.CurrentHealth);
		Assert.Single(P.UnreadMail);
		MailMessage[] shown = ShellManager.Inst.getPanel("MessageList").GetComponentsInChildren<MailMessage>();
		// The list marks the first two messages as used and the third as not.
		Assert.Equal(new[] { true, true, false }, shown.Select(m => m.GiftUsed));
		// Escape serves as the back key and closes the messages screen.
		Input.PressKey(KeyCode.Escape);
		TestEngine.Wait(0.5f);
		Assert.False(screen.IsActive);
	}

	[Fact]
	public void CreditsRollAfterADelayUntilTheLastNameHasPassedTheTop()
	{
		Boot();
		CreditsScreen screen = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Game/CreditsScreen"))).GetComponent<CreditsScreen>();
		Transform scroller = screen.transform.Find("Scroller");
		Assert.Equal(new[] { "Credits", "Game", "Made by", "The team" }, Enumerable.Range(0, scroller.childCount).Select(i => scroller.GetChild(i).GetComponent<UILabel>().text));
		// Each label starts at least its predecessor's height below that predecessor, so the
		// stacked names never overlap.
		for (int i = 1; i < scroller.childCount; i++)
			Assert.True(scroller.GetChild(i).localPosition.y <= scroller.GetChild(i - 1).localPosition.y - scroller.GetChild(i - 1).GetComponent<UILabel>().height);
		Transform last = scroller.GetChild(3);
		screen.TransitionIn();
		// 3.9 s after opening, the scroller has not moved, so the roll waits out its delay first.
		TestEngine.Wait(3.9f);
		Assert.Equal(Vector3.zero, scroller.position);
		// World height of the top edge of the camera's view.
		float top = UICamera.mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1, 0)).y;
		// Steps up to 600 frames until the exit label shows, which marks the end of the roll.
		for (int i = 0; i < 600 && !screen.transform.Find("ExitLabel").gameObject.activeSelf; i++) Host.Frame();
		// When the roll ends, the last label's bottom has passed the top of the view by no more
		// than 200/30 units.
		Assert.InRange(last.position.y - last.GetComponent<UILabel>().height - top, 0, 200 / 30f);
		// Finishing the credits completes the InEachOfUs achievement.
		Assert.Equal(1f, P.MyData.Achievements.AchievementProgress["InEachOfUs"]);
		// After the end, the scroller stays where it stopped.
		Vector3 stopped = scroller.position;
		TestEngine.Wait(1);
		Assert.Equal(stopped, scroller.position);
	}

	[Fact]
	public void TweenGroupCallsBackOnceItsLongestTweenEndsAndRewinds()
	{
		TestEngine.Reset();
		GameObject go = new GameObject("pop");
		// Built inactive so that both tweens and the controller are set up before any of them is
		// enabled.
		go.SetActive(false);
		TweenAlpha a = go.AddComponent<TweenAlpha>();
		a.duration = 0.5f;
		TweenScale s = go.AddComponent<TweenScale>();
		s.to = Vector3.one * 2;
		TweenController c = go.AddComponent<TweenController>();
		// The controller plays the tweens in this field, which is filled here by hand.
		TestEngine.SetField(c, "tweens", new UITweener[] { a, s });
		go.SetActive(true);
		// Activating the object leaves the tweens disabled until the controller plays them.
		Assert.False(s.enabled);
		int done = 0;
		// The scale tween keeps its default duration, longer than the alpha tween's 0.5 s, so the
		// callback waits for it: at 0.8 s it has not run and the scale is still growing toward 2.
		c.ResetAndPlayAll(true, () => done++);
		TestEngine.Wait(0.8f);
		Assert.Equal(0, done);
		Assert.True(go.transform.localScale.x > 1.5f);
		TestEngine.Wait(0.5f);
		Assert.Equal(1, done);
		// After the callback the group has been rewound, so the scale is back at one.
		Assert.Equal(Vector3.one, go.transform.localScale);
	}

	/// <summary>
	/// Adds a named child object under parent and returns the requested component on it.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	[Fact]
	public void LevelUpBarShowsTheNewLevelAndEmptiesAfterItsDelayInRealTimeWhilePaused()
	{
		TestEngine.Reset();
		GameObject go = new GameObject("Leveling");
		// Kept inactive until all of the bar's fields are filled in below.
		go.SetActive(false);
		go.AddComponent<MeshRenderer>();
		// The clip is empty; it only has to exist under the name levelUp_bar_anim.
		go.AddComponent<Animation>().AddClip(new AnimationClip(), "levelUp_bar_anim");
		LevelUpBar bar = go.AddComponent<LevelUpBar>();
		UILabel level = Child<UILabel>(go, "Level");
		UISlider slider = Child<UISlider>(go, "Slider");
		ForceParticleAnimator fx = Child<ForceParticleAnimator>(go, "Fx");
		fx.gameObject.SetActive(false);
		// Fills the bar's fields: a star sprite, no star texts, the level label, the slider, the
		// particle objects with only the first one set, and a 0.5 s score delay.
		foreach (var f in new (string, object)[] { ("star", Child<UISprite>(go, "Star")), ("starText", new UILabel[0]), ("levelText", level),
			("slider", slider), ("par", new[] { fx.gameObject, null, null }), ("ScoreAnimDelay", 0.5f) })
			TestEngine.SetField(bar, f.Item1, f.Item2);
		go.SetActive(true);
		Host.Frame();
		// Game time is stopped, so the waits below prove that the bar advances in real time.
		Time.timeScale = 0;
		bool back = false;
		// Sets back only after PlayLevelUp has finished.
		IEnumerator Run() { yield return bar.StartCoroutine(bar.PlayLevelUp(3)); back = true; }
		bar.StartCoroutine(Run());
		// The level text is set as soon as the coroutine starts.
		Assert.Equal("title_level 3", level.text);
		TestEngine.Wait(0.3f);
		// At 0.3 s, before the 0.5 s delay, the particles are on and the bar is still full.
		Assert.True(fx.gameObject.activeSelf);
		Assert.False(back);
		Assert.Equal(1f, slider.value);
		// At 0.8 s the delay has passed: the bar has emptied and the coroutine has finished.
		TestEngine.Wait(0.5f);
		Assert.True(back);
		Assert.Equal(0f, slider.value);
	}

	[Fact]
	public void LowValuesFlashFasterNearZeroAndTheColourReturnsAboveTheThreshold()
	{
		Boot();
		GlobalConfig.WarningFlashConfig cfg = GameMgr.Inst.Config.WarningFlash;
		cfg.MinDuration = 0.2f;
		cfg.MaxDuration = 1;
		cfg.Color1 = Color.red;
		GameObject go = new GameObject("bar");
		UISprite bar = go.AddComponent<UISprite>();
		bar.color = Color.green;
		WarningFlash flash = go.AddComponent<WarningFlash>();
		// The TweenColor exists right after WarningFlash is added, so WarningFlash brings it.
		TweenColor tween = go.GetComponent<TweenColor>();
		Host.Frame();
		// The value is half the threshold, so the flash lasts MinDuration + 0.5 × (MaxDuration −
		// MinDuration) = 0.2 + 0.4 = 0.6 s.
		flash.OnValueChanged(0.125f, 0.25f);
		Assert.Equal(0.6f, tween.duration, 4);
		// At a tenth of the threshold: 0.2 + 0.1 × 0.8 = 0.28 s, faster as the value nears zero.
		flash.OnValueChanged(0.025f, 0.25f);
		Assert.Equal(0.28f, tween.duration, 4);
		TestEngine.Wait(0.1f);
		// The flash is already tinting the bar.
		Assert.NotEqual(Color.green, bar.color);
		// A value of −0.1 stops the tween and puts the bar's own green back.
		flash.OnValueChanged(-0.1f, 0.25f);
		Assert.False(tween.enabled);
		Assert.Equal(Color.green, bar.color);
	}

	[Fact]
	public void StarsPastTheLastThresholdKeepTheTopLevelAndItsPerks()
	{
		// 125 plain levels with no type or goals, and no server config.
		TestEngine.Boot(null, "<Definitions>" + string.Concat(Enumerable.Range(0, 125).Select(i => "<LevelDef><LevelID>L" + i + "</LevelID></LevelDef>")) + "</Definitions>");
		// 20000 on each level earns three stars, so 125 × 3 = 375 experience, beyond the highest
		// star threshold.
		for (int i = 0; i < 125; i++) P.MyData.Scores.LevelScores["L" + i] = 20000;
		Assert.Equal(375, P.CurrentExperience);
		// Past the last of the monster's StarLevels thresholds, the level stops at one more than
		// their count, and the perks stay at one per level above the first.
		Assert.Equal(P.MyData.Player.currentMonster.StarLevels.Length + 1, P.CurrentMonsterLevel);
		Assert.Equal(P.CurrentMonsterLevel - 1, P.CurrentMonsterPerks);
	}

	[Fact]
	public void HintSparkleTurnedBackOnBeforeItsDelayLoopsOnceWithTheNewCallback()
	{
		Boot();
		GameObject go = new GameObject("boost");
		go.SetActive(false);
		PowerupHudDisplay hud = go.AddComponent<PowerupHudDisplay>();
		TweenController sparkle = go.AddComponent<TweenController>();
		// With no tweens, each play of the sparkle ends at once.
		TestEngine.SetField(sparkle, "tweens", new UITweener[0]);
		TestEngine.SetField(hud, "SparkleControl", sparkle);
		TestEngine.SetField(hud, "SparkleDelay", 1f);
		go.SetActive(true);
		int first = 0, second = 0;
		// Turns the sparkle on, off and on again within one frame.
		hud.ActivateHintSparkleEffects(true, () => first++);
		hud.ActivateHintSparkleEffects(false);
		hud.ActivateHintSparkleEffects(true, () => second++);
		TestEngine.Wait(2.5f);
		// Over 2.5 s with the 1 s delay, the first callback ran once and the second ran three
		// times, so only one loop kept running, and it used the newer callback.
		Assert.Equal(1, first);
		Assert.Equal(3, second);
	}
}
