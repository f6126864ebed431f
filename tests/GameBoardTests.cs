// Tests of GameBoard: chains dragged over the Game scene's board (LEVEL010), scoring, refill, power nodes, hand-off to combat, enemy attacks, boost tutorials.
using System.Linq;
using UnityEngine;
using Xunit;
using TT = Defines.TileTypes;

[Collection("engine")]
public class GameBoardTests
{
	GameBoard board;

	public GameBoardTests()
	{
		// Every test gets LEVEL010 freshly loaded up to the player's turn, since xUnit builds one
		// instance per test.
		Load("LEVEL010");
		board = GameBoard.Inst;
	}

	// The Game scene started directly on the level, until the player's turn.
	public static void Load(string level)
	{
		TestEngine.Reset();
		Application.LoadLevel("Game");
		// The game's start loads the scene again; the level is named before the new scene sets up.
		GameSystem first = GameSystem.Inst;
		// Waits at most 300 frames; a new GameSystem.Inst marks the reloaded scene.
		for (int i = 0; i < 300 && GameSystem.Inst == first; i++)
			Host.Frame();
		GameSystem.Inst._loadLevelName = level;
		// Then waits up to 3000 frames until the board accepts matches in the combat FSM's
		// PlayerTurn. The caps stop a stuck load from looping forever.
		for (int i = 0; i < 3000 && !(GameBoard.Inst.CanMatch && CombatFSM.Inst.CurrentState == StateID.PlayerTurn); i++)
			Host.Frame();
	}

	/// <summary>
	/// Forces the tile at (x, y) to a type and returns it, so a test can lay out a chain in place.
	/// </summary>
	MatchItem Tile(int x, int y, TT type)
	{
		MatchItem t = board.FindTile(new TilePoint(x, y));
		t.AssignTile(type);
		return t;
	}

	// As the Player's drag: press the first tile, hover each next one and send OnDrag to the first.
	void Drag(params MatchItem[] path)
	{
		UICamera.Notify(path[0].gameObject, "OnPress", true);
		foreach (MatchItem t in path.Skip(1))
		{
			UICamera.hoveredObject = t.gameObject;
			UICamera.Notify(path[0].gameObject, "OnDrag", Vector2.zero);
			// One frame per hover lets the board take in each tile before the next one.
			Host.Frame();
		}
	}

	void Release(MatchItem first)
	{
		UICamera.Notify(first.gameObject, "OnPress", false);
		// Waits up to 300 frames for the board to settle and accept matches again, then runs one
		// frame more.
		for (int i = 0; i < 300 && !board.CanMatch; i++)
			Host.Frame();
		Host.Frame();
	}

	[Fact]
	public void MatchOfThreeScoresRefillsAndHandsTotalsToCombat()
	{
		MatchItem a = Tile(0, 0, TT.AttackOne);
		// The expected totals are taken before the drag: three tiles at the three-tile score, and
		// the target losing three AttackOne values of health.
		int score = GameMgr.Inst.LevelScore + 3 * PlayerProfile.Inst.GetTileScore(a, 3, false);
		NpcControl target = GameSystem.Inst.TargetEnemy;
		float hp = target.HitPoints - 3 * PlayerProfile.Inst.GetTileValue(TT.AttackOne);

		// The step from (1, 0) to (2, 1) is diagonal, and the chain accepts it.
		Drag(a, Tile(1, 0, TT.AttackOne), Tile(2, 1, TT.AttackOne));
		Release(a);

		Assert.Equal(score, GameMgr.Inst.LevelScore);
		Assert.Equal(hp, target.HitPoints);
		Assert.Equal(TT.AttackOne, CombatSystem.Inst.LastMonsterAction);
		Assert.Equal(1, ObjectiveMgr.Inst.LevelMoves);
		Assert.DoesNotContain(board.tiles, t => t.cell.IsEmpty);
	}

	[Fact]
	public void MismatchedTileStopsTheChainAndAShortChainIsDropped()
	{
		MatchItem a = Tile(0, 0, TT.AttackOne);
		// The AttackTwo tile is refused, which leaves two tiles; on release this short chain is
		// thrown away.
		Drag(a, Tile(1, 0, TT.AttackOne), Tile(2, 0, TT.AttackTwo));
		Assert.Equal(2, board.curTiles.Count);
		Release(a);

		Assert.Empty(board.curTiles);
		Assert.Equal(0, ObjectiveMgr.Inst.LevelMoves);
		Assert.Equal(TT.AttackOne, a.cell.cellType);
	}

	[Fact]
	public void WildTileJoinsTheChainWithoutChangingItsType()
	{
		MatchItem a = Tile(0, 0, TT.AttackOne), wild = Tile(1, 0, TT.AttackTwo), other = Tile(2, 0, TT.AttackTwo);
		wild.SetupAdvancedTile(Defines.AdvancedTileTypes.Wild);
		// After the wild, the AttackTwo at (2, 0) is refused and the AttackOne at (2, 1) is taken,
		// so the wild left the chain's type as AttackOne.
		Drag(a, wild, other, Tile(2, 1, TT.AttackOne));
		Assert.Equal(new[] { a, wild, board.FindTile(new TilePoint(2, 1)) }, board.curTiles);
		Release(a);

		Assert.Equal(TT.AttackOne, CombatSystem.Inst.LastMonsterAction);
		// The unmatched AttackTwo fell into the hole left at (2, 1).
		Assert.Equal(TT.AttackTwo, other.cell.cellType);
		Assert.Equal(1, other.point.y);
	}

	[Fact]
	public void HardBlockerCannotJoinAChain()
	{
		MatchItem a = Tile(0, 0, TT.AttackOne), rubble = Tile(1, 0, TT.AttackOne);
		rubble.SetupAdvancedTile(Defines.AdvancedTileTypes.Rubble);
		// Skipping the rubble, the drag goes diagonally from (0, 0) to (1, 1), which gives a
		// three-tile chain.
		Drag(a, rubble, Tile(1, 1, TT.AttackOne), Tile(2, 1, TT.AttackOne));
		Assert.DoesNotContain(rubble, board.curTiles);
		Assert.Equal(3, board.curTiles.Count);
	}

	[Fact]
	public void GoingBackOverThePreviousTileTakesTheLastOneOff()
	{
		MatchItem a = Tile(0, 0, TT.AttackOne), b = Tile(1, 0, TT.AttackOne);
		// Hovering b again, the tile before the last, drops (2, 0) from the chain.
		Drag(a, b, Tile(2, 0, TT.AttackOne), b);
		Assert.Equal(new[] { a, b }, board.curTiles);
	}

	[Fact]
	public void PowerNodeBlastSetsOffAnotherNodeOneComboLevelHigher()
	{
		// next is a Defense tile beside the end of the AttackOne chain, so only the first node's
		// blast can set it off. The two rubble tiles show which way each blast reached.
		MatchItem a = Tile(0, 0, TT.AttackOne), node = Tile(2, 0, TT.AttackOne), next = Tile(3, 0, TT.Defense), rubble = Tile(3, 1, TT.AttackOne), under = Tile(2, 1, TT.Defense);
		node.SetPowerNode();
		next.SetPowerNode();
		rubble.SetupAdvancedTile(Defines.AdvancedTileTypes.Rubble);
		under.SetupAdvancedTile(Defines.AdvancedTileTypes.Rubble);
		int score = GameMgr.Inst.LevelScore;

		Drag(a, Tile(1, 0, TT.AttackOne), node);
		Release(a);

		// Level 1 is a horizontal line: it reaches the second node but not the rubble under the first.
		// The second node's level-2 line is vertical too and clears the rubble under it.
		Assert.False(next.IsPowerNode);
		Assert.Equal(Defines.AdvancedTileTypes.None, rubble.advancedEffect);
		Assert.Equal(Defines.AdvancedTileTypes.Rubble, under.advancedEffect);
		Assert.True(GameMgr.Inst.LevelScore >= score + PlayerProfile.Inst.GetBlastComboScore(1) + PlayerProfile.Inst.GetBlastComboScore(2));
	}

	[Fact]
	public void ChainOfPowerNodeLengthLeavesANodeAtItsLastTile()
	{
		int n = PlayerProfile.Inst.GetPowerNodeLength();
		// The chain snakes. For i below 7 it runs along row 0 to x 6, then x = 13 - i runs back
		// along row 1, so i 7 gives (6, 1) beneath (6, 0). This covers lengths up to 14.
		MatchItem[] chain = Enumerable.Range(0, n).Select(i => i < 7 ? Tile(i, 0, TT.Defense) : Tile(13 - i, 1, TT.Defense)).ToArray();
		Drag(chain);
		Release(chain[0]);

		Assert.True(chain[n - 1].IsPowerNode);
		Assert.Single(board.tiles, t => t.IsPowerNode);
	}

	[Fact]
	public void ExplosiveCountdownTurnsItselfAndItsNeighboursToRubble()
	{
		MatchItem bomb = Tile(4, 3, TT.AttackTwo);
		// Countdown 1 runs out after one match, and the asserts then expect the whole 3x3 block
		// around (4, 3) to be rubble.
		bomb.SetupAdvancedTile(new LevelDef.AdvancedTileDef { myType = Defines.AdvancedTileTypes.Explosive, advEffectCountdown = 1, chanceForRubble = 1 });
		MatchItem a = Tile(0, 0, TT.AttackOne);
		Drag(a, Tile(1, 0, TT.AttackOne), Tile(2, 1, TT.AttackOne));
		Release(a);

		for (int x = 3; x <= 5; x++)
			for (int y = 2; y <= 4; y++)
				Assert.Equal(Defines.AdvancedTileTypes.Rubble, board.FindTile(new TilePoint(x, y)).advancedEffect);
	}

	[Fact]
	public void StunRoarPushesBackEveryEnemysAttack()
	{
		PlayerProfile.Inst.AddInventory(Defines.InventoryItem.StunRoar, 1);
		// Only enemies that perform attacks have countdowns for the roar to push back.
		NpcControl[] enemies = GameSystem.Inst.ClosestEnemyGroup.GetComponentsInChildren<NpcControl>().Where(e => e.PerformAttacks).ToArray();
		int[] countdowns = enemies.Select(e => e.AttackCountdown).ToArray();
		// A LEVEL019 score is set before UpdateBoostButtons rebuilds the HUD buttons that the
		// script clicks.
		PlayerProfile.Inst.MyData.Scores.LevelScores["LEVEL019"] = 1;
		GameSystem.Inst.Hud.UpdateBoostButtons();
		TestEngine.Run("click GameUI/HUD/StunRoar/StunRoarBtn\nclick GameUI/HUD/_stunRoarAnchor/Fader/Skreeonk/SkreeonkBtn\nwait 2");

		Assert.NotEmpty(enemies);
		// Every countdown must grow by exactly StunRoarBoostDuration, and the single roar must be
		// spent.
		Assert.Equal(countdowns.Select(c => c + PlayerProfile.Inst.StunRoarBoostDuration), enemies.Select(e => e.AttackCountdown));
		Assert.Equal(0, PlayerProfile.Inst.GetInventoryQuantity(Defines.InventoryItem.StunRoar));
	}

	[Fact]
	public void RefillFollowsTheLevelsTileDistribution()
	{
		// Indexed by cellType; types 1 to 7 are checked.
		int[] counts = new int[8];
		for (int round = 0; round < 20; round++)
		{
			foreach (MatchItem t in board.tiles)
				t.SetTileEmpty();
			// Refills the emptied board with no delay, and a second of frames lets the coroutine
			// finish.
			board.StartCoroutine(board.FillEmpty(0f, false));
			TestEngine.Wait(1f);
			foreach (MatchItem t in board.tiles)
				counts[(int)t.cell.cellType]++;
		}

		float[] cumulative = GameMgr.Inst.GetTileDistribution();
		// The distribution is read as cumulative, so type i's share is entry i-1 minus entry i-2;
		// for example 0.5 - 0.2 = 0.3. 840 is 20 rounds of 42 tiles, and each observed share must
		// land within 0.05 of its expected one.
		for (int i = 1; i <= 7; i++)
			Assert.InRange(counts[i] / 840f, cumulative[i - 1] - (i > 1 ? cumulative[i - 2] : 0f) - 0.05f, cumulative[i - 1] - (i > 1 ? cumulative[i - 2] : 0f) + 0.05f);
	}

	[Fact]
	public void AnEnemysLaterAttackFiresItsWeaponThoughTheFirstHasNone()
	{
		NpcControl enemy = GameSystem.Inst.TargetEnemy;
		Weapon shell = new GameObject("shell").AddComponent<Weapon>();
		// Replaces the enemy's private attack patterns with one pattern whose first attack has no
		// weapon and whose second fires the shell prefab.
		TestEngine.SetField(enemy, "_attackPatterns", new[] { new AttackPattern { AttackInfo = new[] {
			new AttackInformation { AttackDamage = 1, AttackAnim = new Defines.AnimationInfo() },
			new AttackInformation { AttackDamage = 9, AttackAnim = new Defines.AnimationInfo(), WeaponPrefab = shell, LaunchTransform = enemy.transform } } } });
		enemy.ResetObject();
		PcControl monster = GameSystem.Inst.pcControl;
		enemy.StartCoroutine(enemy.TakeTurn());
		TestEngine.Wait(1);
		// This is the health after the weaponless first attack, and the second turn's weapon
		// attack must lower it.
		int health = monster.CurrentHealth;
		enemy.StartCoroutine(enemy.TakeTurn());
		TestEngine.Wait(1);
		Assert.True(monster.CurrentHealth < health);
		// A NextAttackDamage of 1 means the pattern has come back round to its first attack.
		Assert.Equal(1f, enemy.NextAttackDamage);
	}

	[Fact]
	public void GameDataPulledFromTheGameSystemTakesTheMonstersPowerNodeUpgradeOnce()
	{
		GameSystem.Inst.nuclearLevel = 7;
		PlayerProfile.Inst.UpdateGameData(true);
		PlayerProfile.Inst.UpdateGameData(true);
		// Even when called twice, the nuclearLevel upgrade must take only one off the length.
		Assert.Equal(PlayerProfile.Inst.AttackOnePowerNode - 1, PlayerProfile.Inst.GetPowerNodeLength());
	}

	[Fact]
	public void TheStunRoarTutorialDeletedMidwayLeavesTheRoarPaidForAgain()
	{
		TutorialScreen.ActivateBoostTutorial(Defines.InventoryItem.StunRoar);
		TestEngine.Wait(1);
		// The tutorial sets the override flag, and deleting tutorials must clear it.
		Assert.True(TutorialScreen.TutOverrideAtomicRoar);
		TutorialScreen.DeleteGameTutorials();
		Assert.False(TutorialScreen.TutOverrideAtomicRoar);
	}
}
