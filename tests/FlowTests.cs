// The flows around a level through the Player's commands: losing to the continue screen, the pause menu, the upgrade screen,
// a challenge's results; and the shell's: the lives dialog's login, the world map's star counts, the header's boost tile.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class FlowTests
{
	static PlayerProfile P { get { return PlayerProfile.Inst; } }


	// A player with LEVEL001-008 on one star each and both gates open goes from the title screen to the world map.
	static void Shell()
	{
		// Each flow starts from a reset engine and a freshly loaded Shell scene.
		TestEngine.Reset();
		Application.LoadLevel("Shell");
		// TestEngine.Run takes one command per line: click a path, wait some seconds, back, or
		// drag one path onto another. wait 4 lets the title screen come up.
		TestEngine.Run("wait 4");
		P.SetupOnGameStart("DefaultUser");
		for (int i = 1; i <= 8; i++) P.MyData.Scores.LevelScores["LEVEL00" + i] = 300;
		P.SetGateUnlocked("GATE01");
		P.SetGateUnlocked("GATE02");
		// Saved so the stored profile matches memory, since later steps reload it with
		// SetupOnGameStart.
		P.SaveLocalProfile();
		TestEngine.Run("click UI/Camera/Anchor/TitleScreen/PlayBtn\nwait 8");
	}

	// The pre-game screen of the next level, the timed LEVEL009, from San Francisco's city map.
	static void PreGame()
	{
		Shell();
		TestEngine.Run("click UI/Camera/Anchor/WorldMap/SanFrancisco/Info/SanFranBtn\nwait 2\nclick UI/Camera/Anchor/CityMapScreen/CurrentLevel/CurrentLevelBtn\nwait 2");
	}

	// LEVEL009 played from its pre-game screen, past its first-play tutorial.
	static void PlayLevel9()
	{
		PreGame();
		// The pre-game and tutorial screens sit under Persistent(Clone) and not under the scene's
		// UI root, so their paths start there.
		TestEngine.Run("click Persistent(Clone)/UI/Camera/Anchor/PreGameScreen/PlayBtn\nwait 10\nclick Persistent(Clone)/UI/Camera/Anchor/TutorialScreenGame(Clone)\nwait 1");
		Assert.Equal("LEVEL009", GameMgr.Inst.CurrentLevel);
		// Health is 4 before play, and AssertBackOnTheCityMap expects the same 4 after losing or
		// quitting.
		Assert.Equal(4, P.CurrentHealth);
	}

	[Fact]
	public void TheGoalPopupClosesFromItsButtonAndTheBackKeyAndThePreGameScreenStays()
	{
		PreGame();
		// Kept as a string so the popup can be opened twice, once for each way of closing it.
		const string Goals = "click Persistent(Clone)/UI/Camera/Anchor/PreGameScreen/GoalsBtn\nwait 1\n";
		TestEngine.Run(Goals);
		Assert.True(CommonScreensMgr.Inst.IsPanelActive("GoalPopup"));
		TestEngine.Run("back\nwait 1");
		Assert.False(CommonScreensMgr.Inst.IsPanelActive("GoalPopup"));
		Assert.True(CommonScreensMgr.Inst.IsPanelActive("PreGameScreen"));
		TestEngine.Run(Goals + "click Persistent(Clone)/UI/Camera/Anchor/GoalPopup/CloseBtn\nwait 1");
		Assert.False(CommonScreensMgr.Inst.IsPanelActive("GoalPopup"));
		Assert.True(CommonScreensMgr.Inst.IsPanelActive("PreGameScreen"));
	}

	/// <summary>
	/// Checks the state after a lost or forfeited LEVEL009. The game must be back on the Shell
	/// scene's city map with the clock running, and after the profile is reloaded, health must
	/// still be 4 with no positive score on the level.
	/// </summary>
	static void AssertBackOnTheCityMap()
	{
		Assert.Equal("Shell", Application.loadedLevelName);
		Assert.True(ShellManager.Inst.getPanel("CityMapScreen").IsActive);
		Assert.Equal(1f, Time.timeScale);
		P.SetupOnGameStart("DefaultUser");
		Assert.Equal(4, P.CurrentHealth);
		Assert.True(P.GetLevelScore("LEVEL009") <= 0);
	}

	[Fact]
	public void OutOfTimeTheContinueAnswersUnpaidTheLevelStaysLostAndQuitGoesToTheCityMap()
	{
		PlayLevel9();
		// Seventy seconds must run out LEVEL009's clock, so the level ends on NoTime and offers a
		// continue.
		TestEngine.Run("wait 70");
		Assert.Equal(Defines.LevelResultEnum.NoTime, GameMgr.Inst.LevelResult);
		Assert.True(GameSystem.Inst.ContinuePanel.IsActive);
		List<WSApp.StatusCode> answers = new List<WSApp.StatusCode>();
		// Collects every purchase answer sent while the continue is tried.
		WSApp.Inst.PurchaseEvent += (sku, status) => answers.Add(status);

		// The purchase must come back cancelled. The game stays stopped on the continue panel, and
		// the player is still not marked as paying.
		TestEngine.Run("click GameUI/FailedScreen/Normal/ContinueBtn\nwait 1\nclick Persistent(Clone)/UI/Camera/Anchor/PurchaseScreen/Purchase/Btn0/PurchaseBtn_0\nwait 3");
		Assert.Contains(WSApp.StatusCode.ERROR_PURCHASE_CANCELLED, answers);
		Assert.DoesNotContain(WSApp.StatusCode.SUCCESS, answers);
		Assert.True(GameSystem.Inst.ContinuePanel.IsActive);
		Assert.True(GameMgr.Inst.LevelEnd);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(P.MyData.Player.payingUser);

		// Quitting asks for confirmation on the retry popup, and its okay button leaves for the
		// Shell.
		TestEngine.Run("click GameUI/FailedScreen/Normal/QuitBtn\nwait 1\nclick GameUI/RetryPopup/WarningOkayBtn\nwait 8");
		AssertBackOnTheCityMap();
	}

	[Fact]
	public void PauseStopsTheClockAndItsQuitForfeitsToTheCityMap()
	{
		PlayLevel9();
		TestEngine.Run("click GameUI/HUD/PauseObjects/PauseBtn\nwait 1");
		Assert.True(GameSystem.Inst.PausePanel.IsActive);
		Assert.Equal(0f, Time.timeScale);
		// With timeScale at 0, five seconds of frames must leave LevelTime unchanged.
		float time = ObjectiveMgr.Inst.LevelTime;
		TestEngine.Run("wait 5");
		Assert.Equal(time, ObjectiveMgr.Inst.LevelTime);

		TestEngine.Run("click GameUI/PauseScreen/Normal/QuitBtn\nwait 1\nclick GameUI/RetryPopup/WarningOkayBtn\nwait 8");
		Assert.Equal(Defines.LevelResultEnum.Forfeit, GameMgr.Inst.LevelResult);
		AssertBackOnTheCityMap();
	}

	[Fact]
	public void PreGameBoostsAddMovesTimeAndPowerNodesAsTheLevelStarts()
	{
		Shell();
		// Sets up levels directly, skipping the pre-game screen, and passes the boosts as the
		// pre-game choices. LEVEL013 has 8 moves of its own.
		GameMgr.Inst.SetupLevel("LEVEL013", "sanfrancisco", 0, false, new List<Defines.InventoryItem> { Defines.InventoryItem.ExtraMatches, Defines.InventoryItem.BlastTiles });
		TestEngine.Run("wait 10");
		Assert.Equal(8 + P.MatchesBoostQuantity, ObjectiveMgr.Inst.GetRemainingMoves());
		// Each blast boost must show as one power node on the board.
		Assert.Equal(P.BlastBoostQuantity, GameBoard.Inst.tiles.Count(t => t.IsPowerNode));

		GameMgr.Inst.SetupLevel("LEVEL009", "sanfrancisco", 0, false, new List<Defines.InventoryItem> { Defines.InventoryItem.ExtraTime });
		TestEngine.Run("wait 10");
		// After ten seconds, the clock must still sit between one second and the boost's amount
		// below zero.
		Assert.InRange(ObjectiveMgr.Inst.LevelTime, -P.TimeBoostQuantity, -1);
	}

	[Fact]
	public void DraggingTheGlobeBackToTokyoLetsTokyosButtonOpenItsCityMap()
	{
		Shell();
		// At first, Tokyo's button leaves the world map up without opening a city map.
		TestEngine.Run("click UI/Camera/Anchor/WorldMap/Tokyo/Info/TokyoBtn\nwait 2");
		Assert.True(ShellManager.Inst.getPanel("WorldMap").IsActive);
		float scale = GameObject.Find("/UI/Camera/Anchor/WorldMap/Tokyo").transform.localScale.x;

		// Dragging from Tokyo to San Francisco's spot must enlarge Tokyo, after which its button
		// opens the tokyo city map.
		TestEngine.Run("drag UI/Camera/Anchor/WorldMap/Tokyo UI/Camera/Anchor/WorldMap/SanFrancisco\nwait 2");
		Assert.True(GameObject.Find("/UI/Camera/Anchor/WorldMap/Tokyo").transform.localScale.x > scale);
		TestEngine.Run("click UI/Camera/Anchor/WorldMap/Tokyo/Info/TokyoBtn\nwait 2");
		Assert.Equal("tokyo", ((NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen")).CityName);
		Assert.True(ShellManager.Inst.getPanel("CityMapScreen").IsActive);
	}

	[Fact]
	public void TheLivesDialogsLoginOffersAskingFriendsOnlyOnceSignedIn()
	{
		Shell();
		const string Lives = "Persistent(Clone)/UI/Camera/Anchor/UnlockGateScreen/Lives/";
		// TestEngine.Edit swaps text in a data file. With the account key changed from me to
		// nobody, the login must fail and the dialog must keep its login button.
		TestEngine.Edit("facebook.json", "\"me\"", "\"nobody\"");
		TestEngine.Run("click UI/Camera/Anchor/PlayerHeader/Energy/PlusBtn\nwait 1\nclick " + Lives + "LoginBtn\nwait 3");
		Assert.False(WSApp.Inst.SignedIn);
		Assert.True(GameObject.Find(Lives + "LoginBtn"));
		Assert.False(GameObject.Find(Lives + "SocialBtn"));
		TestEngine.Edit("facebook.json", "\"nobody\"", "\"me\"");
		TestEngine.Run("click " + Lives + "LoginBtn\nwait 5");
		Assert.True(WSApp.Inst.SignedIn);
		Assert.True(GameObject.Find(Lives + "SocialBtn"));
	}

	// The sample's account keeps LEVEL001 online on three stars, where the guest has eight.
	[Fact]
	public void TheWorldMapCountsTheStarsOfAnAccountSignedInThereAndOfACityWithoutAGate()
	{
		Shell();
		CityMapButton tokyo = GameObject.Find("/UI/Camera/Anchor/WorldMap/Tokyo").GetComponent<CityMapButton>();
		// A city listing only LEVEL001, which has one star of three, counts 1/3. The last argument
		// compares to four decimal places.
		Assert.Equal(1f / 3, tokyo.UpdateStarLabel(LitJson.JsonMapper.ToObject<CityMapDef>("{\"LevelList\":[\"LEVEL001\"]}"), "tokyo"), 4);
		// The added user is of type FACEBOOK, and its scores are a JSON string escaped inside the
		// JSON that gives LEVEL001 5000.
		TestEngine.Edit("fuse.json", "\"users\": {", "\"users\": {\"3\": {\"type\": \"FACEBOOK\", \"account\": \"100001\", \"data\": {\"\": {\"scores\": \"{\\\"LEVEL001\\\":5000}\"}}},");
		((NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog")).FacebookConnect(null);
		TestEngine.Run("wait 5");
		// Both the profile's experience and the nav bar label must show the account's three.
		Assert.Equal(3, P.CurrentExperience);
		Assert.Equal("3", GameObject.Find("/UI/Camera/Anchor/NavBar/StarCountLabel").GetComponent<UILabel>().text);
	}

	[Fact]
	public void TheHeadersBoostTileCountsAWholeDayAsHours()
	{
		Shell();
		P.AwardBoost("Damage_med");
		// The boost expires 26.5 hours ahead. After 1.1 seconds about 26 h 29 min 58.9 s remain,
		// and the tile must show whole hours past 24 and truncated minutes, 26:29.
		P.GetTimedBoosts().Single().Expires = System.DateTime.UtcNow.AddHours(26.5);
		TestEngine.Run("wait 1.1");
		Assert.Equal("26:29", GameObject.Find("/UI/Camera/Anchor/PlayerHeader/TimedBoosts/Boost/Duration").GetComponent<UILabel>().text);
	}

	[Fact]
	public void UpgradeScreenSpendsAPointOnTheChosenTrackAndSavesIt()
	{
		Shell();
		// The profile must have a perk to spend, or the upgrade cannot go through.
		int perks = P.CurrentMonsterPerks;
		Assert.True(perks > 0);
		TestEngine.Run("click UI/Camera/Anchor/PlayerHeader/GDZSettingsAnchor/UpgradesBtn\nwait 1\nclick UI/Camera/Anchor/UpgradeScreen/UpgradeBtns/Attack/AttackUpBtn\nwait 1\n" +
			"click UI/Camera/Anchor/UpgradeScreen/UpgradeConfirmationBox/UpgradeAcceptBtn\nwait 1");
		Assert.Equal(1, P.MonsterAttackLevel);
		Assert.Equal(perks - 1, P.CurrentMonsterPerks);
		// Once the upgrade is accepted, the confirmation box must no longer be found.
		Assert.False(GameObject.Find("/UI/Camera/Anchor/UpgradeScreen/UpgradeConfirmationBox"));
		// Reloading the profile shows the upgrade was saved and not just held in memory.
		P.SetupOnGameStart("DefaultUser");
		Assert.Equal(1, P.MonsterAttackLevel);
	}

	[Fact]
	public void ATapDuringTheChallengeRewardCountUnlocksOnlyTheRewardsTheScoreReached()
	{
		// Loads the challenge on the Game scene through GameBoardTests.Load and lets the challenge
		// manager take it up.
		GameBoardTests.Load("CHALLENGE01");
		ChallengeMgr.Inst.UpdateChallenges();
		TestEngine.Wait(1);
		// Sets a win with score 7, then taps through the results panel's reward count 0.2 seconds
		// in.
		GameMgr.Inst.LevelScore = 7;
		GameMgr.Inst.SetGameResult(Defines.LevelResultEnum.Win);
		GameMgr.Inst.CalculateWinLevelRewards();
		GameSystem.Inst.ResultsPanel.TransitionIn();
		TestEngine.Run("wait 0.2\nclick GameUI/ResultsScreen/ContinueBtn");
		for (int i = 0; i < 3; i++)
			TestEngine.Run("wait 1\nclick Persistent(Clone)/UI/Camera/Anchor/BoostUnlockScreen/TimedBoost/ClaimBtn");
		// Only Reward0 may be drawn white, because the score of 7 reaches the first reward and not
		// the second or third.
		Assert.Equal(new[] { true, false, false }, new[] { 0, 1, 2 }.Select(i => GameObject.Find("GameUI/ResultsScreen/Rewards/Reward" + i).GetComponent<UISprite>().color.Equals(Color.white)));
	}
}
