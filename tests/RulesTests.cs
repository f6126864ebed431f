// The game's rules through its own managers: level definitions and objectives, limits, scoring and
// stars, boost unlocks, tile drops, the saved profile, the state machine and the shared dialogs.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// In the same engine collection, so these tests run serially with the other engine test classes.
/// </summary>
[Collection("engine")]
public class RulesTests
{
	/// <summary>
	/// LEVEL004 allows 12 moves, earns stars at 100/200/300 and overrides tile drops with weights
	/// AttackOne 2, AttackTwo 1, AttackThree 1 and the rest 0; LEVEL011 has a 20-match QuickMatches
	/// goal and a 5000-point MinScore goal, each stored as escaped XML; LEVEL009 is timed, with a
	/// 90 s par.
	/// </summary>
	const string Levels = "<Definitions>" +
		"<LevelDef><LevelID>LEVEL004</LevelID><LevelType>MoveLimit</LevelType><MoveLimit>12</MoveLimit><FirstStarGoalScore>100</FirstStarGoalScore>" +
		"<SecondStarGoalScore>200</SecondStarGoalScore><ThirdStarGoalScore>300</ThirdStarGoalScore><OverwriteTileDrops>true</OverwriteTileDrops>" +
		"<SerializedCustomDropRates><string>AttackOne 2</string><string>AttackTwo 1</string><string>AttackThree 1</string><string>AttackFour 0</string>" +
		"<string>AttackFive 0</string><string>Defense 0</string><string>Nuclear 0</string></SerializedCustomDropRates></LevelDef>" +
		"<LevelDef><LevelID>LEVEL011</LevelID><LevelType>Objective</LevelType><MiscObjectives>" +
		"<ObjectiveElement><type>QuickMatches</type><serializedData>&lt;MatchQuantityObjective&gt;&lt;myType&gt;QuickMatches&lt;/myType&gt;" +
		"&lt;GoalMatches&gt;20&lt;/GoalMatches&gt;&lt;/MatchQuantityObjective&gt;</serializedData></ObjectiveElement>" +
		"<ObjectiveElement><type>MinScore</type><serializedData>&lt;MinScoreObjective&gt;&lt;myType&gt;MinScore&lt;/myType&gt;" +
		"&lt;GoalScore&gt;5000&lt;/GoalScore&gt;&lt;/MinScoreObjective&gt;</serializedData></ObjectiveElement></MiscObjectives></LevelDef>" +
		"<LevelDef><LevelID>LEVEL009</LevelID><LevelType>Timed</LevelType><ParTimeInSeconds>90</ParTimeInSeconds></LevelDef></Definitions>";

	// The persistent managers on our own level list; fuseConfig (JSON members) is the server's game configuration.
	static void Boot(string fuseConfig = null) => TestEngine.Boot(fuseConfig, Levels);

	static void Play(string level) { GameMgr.Inst.SetupLevel(level, "tokyo", 0, true); }

	[Fact]
	public void ObjectiveLevelReadsItsGoalsAndTheServerOverridesThem()
	{
		// Server overrides: LEVEL011 gets goals of 33 and 7000 and 9 moves; LEVEL004 gets 7 moves
		// and time 99.
		Boot("\"st_LEVEL011\":\"obj1_33,obj2_7000,moves_9\",\"st_LEVEL004\":\"moves_7,time_99\"");
		Assert.Equal(7, GameMgr.Inst.LoadLevelDef("LEVEL004").MoveLimit);
		// The time override does not reach this move-limit level's par time, which stays at 120.
		Assert.Equal(120, GameMgr.Inst.LoadLevelDef("LEVEL004").ParTimeInSeconds);
		Play("LEVEL011");
		var goals = ObjectiveMgr.Inst.LevelWinObjectives;
		Assert.Equal(new[] { "0/33", "0/7000" }, goals.Select(o => o.ProgressText));
		// The goal panel shows the first goal's progress as well.
		Assert.Equal("0/33", CommonScreensMgr.Inst.getPanel("GoalSubScreen").GetComponentsInChildren<ObjectiveDisplayUI>(true)[0].GetComponent<UILabel>().text);
		// The moves_9 entry adds no limit objective to LEVEL011.
		Assert.Empty(ObjectiveMgr.Inst.LevelLimitObjectives);
		ObjectiveMgr.Inst.UpdateMatchObjective(Defines.TileTypes.AttackOne, 5);
		ObjectiveMgr.Inst.UpdateMatchObjective(Defines.TileTypes.AttackTwo, 9);
		// Only the AttackOne matches count toward the goal: 5 of 33.
		Assert.Equal("5/33", goals[0].ProgressText);
		GameMgr.Inst.LevelScore = 7000;
		Assert.True(goals[1].CheckTriggered());
		// The score goal is met, but the level is not won while the match goal falls short.
		Assert.False(ObjectiveMgr.Inst.CheckWinLevel());
	}

	[Fact]
	public void MoveLimitCountsDownAndLeftoverMovesPayTheBonus()
	{
		Boot();
		Play("LEVEL004");
		Objective limit = ObjectiveMgr.Inst.LevelLimitObjectives.Single();
		ObjectiveMgr.Inst.LevelMoves = 12;
		// Using 12 moves reaches the 12-move limit; 3 bonus moves lift it again, leaving 3 to
		// show.
		Assert.True(limit.CheckTriggered());
		ObjectiveMgr.Inst.AddMoveBonus(3);
		Assert.False(limit.CheckTriggered());
		Assert.Equal("3", ObjectiveMgr.Inst.GetMovesString());
		// Leftover moves pay 5000 each: 3 × 5000.
		Assert.Equal(3 * 5000, limit.GetFinalBonusScore());
	}

	[Fact]
	public void TimedLevelShowsTheTimeLeftAndStopsAtZero()
	{
		Boot();
		Play("LEVEL009");
		Objective limit = ObjectiveMgr.Inst.LevelLimitObjectives.Single();
		// The 90 s par shows as 01:30.
		Assert.Equal("01:30", limit.ProgressText);
		ObjectiveMgr.Inst.LevelTime = 84.5f;
		// Using 84.5 s leaves 5.5 s, shown truncated as 00:05; adding 10 s makes 15.5 s, paid as
		// 15 whole seconds at 250 each.
		Assert.Equal("00:05", ObjectiveMgr.Inst.GetTimeString());
		ObjectiveMgr.Inst.AddTimeBonus(10);
		Assert.Equal(15 * 250, limit.GetFinalBonusScore());
		ObjectiveMgr.Inst.LevelTime = 200;
		// Past the par time the limit triggers, and the clock stops at 00:00 instead of going
		// negative.
		Assert.True(limit.CheckTriggered());
		Assert.Equal("00:00", ObjectiveMgr.Inst.GetTimeString());
	}

	[Fact]
	public void WinningPaysStarsUnlocksTheLevelsBoostOnceAndKeepsTheBestScore()
	{
		Boot();
		PlayerProfile.Inst.AddNewLevel("LEVEL004");
		Play("LEVEL004");
		// LEVEL004's boost runs during this play.
		Assert.True(GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.ScoreBoost));
		GameMgr.Inst.LevelScore = 250;
		GameMgr.Inst.CalculateWinLevelRewards();
		// 250 points reach the 200 goal but not 300, so the win earns two stars.
		Assert.Equal(2, GameMgr.Inst.StarsReward);
		Assert.Equal(Defines.InventoryItem.ScoreBoost, GameMgr.Inst.UnlockedBoost);
		Assert.True(GameMgr.Inst.IsBoostUnlocked(Defines.InventoryItem.ScoreBoost));
		Play("LEVEL004");
		GameMgr.Inst.LevelScore = 120;
		GameMgr.Inst.CalculateWinLevelRewards();
		// A second win with 120 earns one star, unlocks nothing new and leaves the best score at
		// 250.
		Assert.Equal(1, GameMgr.Inst.StarsReward);
		Assert.Equal(Defines.InventoryItem.NoItem, GameMgr.Inst.UnlockedBoost);
		Assert.Equal(250, PlayerProfile.Inst.GetLevelScore("LEVEL004"));
		Assert.Equal("LEVEL004", PlayerProfile.Inst.MyData.Scores.GetPreviousLevelName());
	}

	[Fact]
	public void LevelDropRatesDecideWhichColoursFall()
	{
		Boot();
		Play("LEVEL004");
		// Over 400 draws, weights of 2:1:1:0 mean only the first three attack types fall, with
		// AttackOne about half the time: 200 expected, accepted between 160 and 240.
		var drops = Enumerable.Range(0, 400).Select(i => GameMgr.Inst.PickRandomTileType()).ToList();
		Assert.All(drops, t => Assert.True(t <= Defines.TileTypes.AttackThree));
		Assert.InRange(drops.Count(t => t == Defines.TileTypes.AttackOne), 160, 240);
	}

	[Fact]
	public void ProfileSavesWhatIsMarkedAndLoadsItBackButNeverOverwritesCorruptData()
	{
		Boot();
		PlayerProfile p = PlayerProfile.Inst;
		p.AddNewLevel("LEVEL001");
		p.MyData.Scores.LevelScores["LEVEL001"] = 900;
		p.AddInventory(Defines.InventoryItem.WildCard, 2);
		p.MyData.Player.currentMonster.AttackLevel = 1;
		AchievementMgr.Inst.UnlockAchievement("IsThisTheEnd");
		AchievementMgr.Inst.TallyKill();
		p.SaveLocalProfile();
		string json = PlayerPrefs.GetString(p.PlayerName);
		// The saved JSON carries the attack upgrade but neither BaseHealth nor the unlocked
		// achievement.
		Assert.Contains("\"AttackLevel\":1", json);
		Assert.DoesNotContain("BaseHealth", json);
		Assert.DoesNotContain("IsThisTheEnd", json);
		// Starting from a fresh SaveData proves the values below come back from PlayerPrefs.
		p.MyData = new SaveData();
		Assert.True(p.LoadLocalProfile(p.PlayerName));
		Assert.Equal(900, p.GetLevelScore("LEVEL001"));
		Assert.Equal(2, p.GetInventoryQuantity(Defines.InventoryItem.WildCard));
		Assert.Equal(1, p.MyData.Player.currentMonster.AttackLevel);
		// The kill tally is saved, though the achievement unlock is not.
		Assert.Equal(1, p.MyData.Achievements.NumEnemiesDestroyed);
		// Unparsable text marks the profile as corrupt, and the next save leaves the stored text
		// untouched.
		PlayerPrefs.SetString(p.PlayerName, "{broken");
		p.LoadLocalProfile(p.PlayerName);
		Assert.True(p.CorruptData);
		p.SaveLocalProfile();
		Assert.Equal("{broken", PlayerPrefs.GetString(p.PlayerName));
	}

	[Fact]
	public void GameStateMachineFollowsOnlyItsDefinedTransitions()
	{
		TestEngine.Reset();
		GameFSM fsm = new GameObject("fsm").AddComponent<GameFSM>();
		string log = "";
		fsm.InitExit = () => log += "-init";
		fsm.IntroEnter = () => log += "+intro";
		fsm.OutroEnter = () => log += "+outro";
		// StartTravel is not defined from Init, so the state stays put and no exit hook runs.
		fsm.SetTransition(Transition.StartTravel);
		Assert.Equal(StateID.Init, fsm.CurrentState);
		// FinishLoad leads to Intro and CompleteLevel to Outro; the later StartTravel is ignored
		// in Outro as well.
		fsm.SetTransition(Transition.FinishLoad);
		fsm.SetTransition(Transition.CompleteLevel);
		fsm.SetTransition(Transition.StartTravel);
		Assert.Equal(StateID.Outro, fsm.CurrentState);
		Assert.Equal("-init+intro+outro", log);
	}

	[Fact]
	public void NumberCountsUpInRealTimeAndHoldsWhilePaused()
	{
		TestEngine.Reset();
		GameObject go = new GameObject("n");
		go.AddComponent<UILabel>();
		NumberAnimation n = go.AddComponent<NumberAnimation>();
		// A minimum of three digits pads the final 90 to "090".
		n.MinDigits = 3;
		n.SetupAnimation(0, 90, 1, null);
		TestEngine.Wait(0.5f);
		// Halfway through the one-second count, the number is between 30 and 60.
		Assert.InRange(n.CurrentNumber, 30, 60);
		n.Pause();
		float held = n.CurrentNumber;
		// While paused the number holds; after Resume it finishes at 90.
		TestEngine.Wait(1);
		Assert.Equal(held, n.CurrentNumber);
		n.Resume();
		TestEngine.Wait(1);
		Assert.Equal("090", go.GetComponent<UILabel>().text);
	}
}
