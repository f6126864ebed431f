// The program's start through SetupController, and a level played with the Player's commands.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class StartTests
{

	[Fact]
	public void ShellStartsThroughSetupControllerToTheTitleScreen()
	{
		// Reset gives a fresh engine at time 0 on a new temporary data folder with seed 1, so each
		// test starts with no saved prefs or objects.
		TestEngine.Reset();
		Application.LoadLevel("Shell");
		// At 1/30 s a frame, this runs 120 frames.
		TestEngine.Wait(4);
		Assert.False(SetupController.Inst.SkippedShell);
		Assert.True(ShellManager.Inst.getPanel("TitleScreen").IsActive);
		Assert.False(LoadingScreen.Inst.IsLoading);
	}

	[Fact]
	public void AFailedSignInOnTheTitleScreenPlaysOnAndSavesTheGuestProfile()
	{
		TestEngine.Reset();
		// This rewrites facebook.json in the fresh data folder before the Shell loads, so the
		// sign-in click reads the changed file.
		TestEngine.Edit("facebook.json", "\"me\"", "\"nobody\"");
		Application.LoadLevel("Shell");
		TestEngine.Run("wait 4\nclick UI/Camera/Anchor/TitleScreen/FacebookBtn\nwait 8");
		Assert.False(WSApp.Inst.SignedIn);
		Assert.Equal("DefaultUser", PlayerProfile.Inst.PlayerName);
		Assert.Equal("LEVEL001", GameMgr.Inst.CurrentLevel);
		Assert.True(PlayerPrefs.HasKey("DefaultUser"));
	}

	// From the title screen, the first level played by the longest chains; shown gets the tutorial's message title before each turn.
	static void PlayFirstLevel(List<string> shown = null)
	{
		TestEngine.Run("click UI/Camera/Anchor/TitleScreen/PlayBtn\nwait 8");
		// At most 10 turns are played, and play stops early once the level ends.
		for (int turn = 0; turn < 10 && !GameMgr.Inst.LevelEnd; turn++)
		{
			// The longest chain of one tile type, grown greedily from each tile.
			List<MatchItem> best = new List<MatchItem>();
			foreach (MatchItem start in GameBoard.Inst.tiles)
			{
				List<MatchItem> chain = new List<MatchItem> { start };
				// Each step appends the first board tile that is not yet in the chain, not
				// tutorial-deactivated, of the start's cell type, and at most one step away on
				// each axis from the last tile, diagonals included. For example, (0,0), (1,1) and
				// (2,1) give a chain of 3. The loop stops when no such tile is found.
				for (MatchItem next = start; next != null; )
				{
					MatchItem last = chain[chain.Count - 1];
					next = GameBoard.Inst.tiles.FirstOrDefault(t => !chain.Contains(t) && !t.TutorialDeactivation && t.cell.cellType == start.cell.cellType
						&& Mathf.Abs(t.point.x - last.point.x) <= 1 && Mathf.Abs(t.point.y - last.point.y) <= 1);
					if (next != null) chain.Add(next);
				}
				// Deactivated tiles may still start a chain, so they are rejected here.
				if (!start.TutorialDeactivation && chain.Count > best.Count) best = chain;
			}
			GameObject title = GameObject.Find("Persistent(Clone)/UI/Camera/Anchor/TutorialScreenGame(Clone)/Message/Header");
			// The header is missing when no tutorial message is up, and Unity's null check then
			// skips it.
			if (title && shown != null) shown.Add(title.GetComponent<UILabel>().text);
			// The drag goes through the tiles' board names in chain order.
			TestEngine.Run("drag " + string.Join(" ", best.Select(t => "Board/" + t.name)) + "\nwait 4");
		}
		TestEngine.Run("wait 8");
	}

	[Fact]
	public void FirstLevelIsPlayedToItsResultAndSaved()
	{
		TestEngine.Reset();
		Application.LoadLevel("Shell");
		TestEngine.Run("wait 4");
		PlayFirstLevel();
		Assert.Equal(Defines.LevelResultEnum.Win, GameMgr.Inst.LevelResult);
		Assert.True(GameSystem.Inst.ResultsPanel.IsActive);

		TestEngine.Run("click GameUI/ResultsScreen/ContinueBtn\nwait 8");
		Assert.Equal("Shell", Application.loadedLevelName);
		Assert.True(ShellManager.Inst.getPanel("CityMapScreen").IsActive);
		// The saved profile string for DefaultUser must mention the level played.
		Assert.Contains("LEVEL001", PlayerPrefs.GetString("DefaultUser"));
	}

	[Fact]
	public void TheFirstLevelsTutorialShowsTheEnemyAttackMessageWhenOneEnemyIsLeft()
	{
		TestEngine.Reset();
		Application.LoadLevel("Shell");
		TestEngine.Run("wait 4");
		// The level definition is changed before play, so the level uses 2 objectives.
		GameMgr.Inst.LoadLevelDef("LEVEL001").NumObjectives = 2;
		List<string> shown = new List<string>();
		PlayFirstLevel(shown);
		Assert.Contains("tutorial_title_enemyattacks", shown);
	}
}
