using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The 7 x 6 match board on the Game scene's puzzle object. Row 5 is the bottom: tiles fall toward it
/// and hard blockers that reach it drop off the board. A turn runs from a released chain (or a free
/// blast) through combat and the board's upkeep until EndDimTiles lets the player match again.
/// </summary>
public class GameBoard : MonoBehaviour
{
	public enum MatchingState { Traveling, InCombat }

	private const int WIDTH = 7, HEIGHT = 6, MIN_MATCH = 3;
	private const float TILE_SIZE = 150f, SPAWN_STAGGER = 0.1f;

	private static GameBoard _inst;
	public static GameBoard Inst { get { return _inst; } }

	public Color _tileDimColor = Color.gray;
	[SerializeField] private MatchMessaging _matchMessaging;
	// Template of the sprite that flies to and from power nodes.
	[SerializeField] private UISprite _blastFlyup;

	public List<MatchItem> tiles = new List<MatchItem>();
	public List<MatchItem> curTiles = new List<MatchItem>();
	public FixedTile[,] fixedTiles = new FixedTile[WIDTH, HEIGHT];
	private MatchItem[,] _grid = new MatchItem[WIDTH, HEIGHT];

	// CanMatch is false while a turn resolves. freeMove (set for the atomic breath) locks input until
	// the enemy's turn ends. CancelMatch drops the chain being dragged when it is released.
	public bool CanMatch, CancelMatch, freeMove, FreeBlastActive;
	public MatchingState MatchState;

	public event System.Action<int, int> PredictedDamageChanged = delegate {};
	public event System.Action<int> PredictedNukeChanged = delegate {};
	public event System.Action<int, int> PredictedHealChanged = delegate {};

	private bool _enabled = true, _resolving, _enemyDone, _inCeremony;
	private int _bossBlasts, _spawnCountdown;
	// The turn's damage, heal, nuke and cascade (splash) damage.
	private float[] _totals = new float[4];
	private List<MatchItem> _blastQueue = new List<MatchItem>();

	void Awake()
	{
		_inst = this;
	}

	void Start()
	{
		CombatFSM.Inst.OutOfCombatEnter += OnOutOfCombat;
	}

	void OnOutOfCombat()
	{
		MatchState = MatchingState.Traveling;
		freeMove = false;
	}

	/// <summary>
	/// Builds the grid from the tile prefabs, fills it and places the level's starting advanced tiles.
	/// </summary>
	public void SetupBoard()
	{
		Object tilePrefab = Resources.Load("Prefabs/Game/MatchItem"), fixedPrefab = Resources.Load("Prefabs/Game/FixedTile");
		CanMatch = true;
		for (int y = 0; y < HEIGHT; y++)
		{
			for (int x = 0; x < WIDTH; x++)
			{
				FixedTile f = ((GameObject)Instantiate(fixedPrefab)).GetComponent<FixedTile>();
				f.name = "Fixed_" + x + "_" + y;
				f.transform.parent = GameSystem.Inst.Hud.FixedGridObject.transform;
				f.transform.localScale = Vector3.one;
				f.transform.localPosition = new Vector3(x * TILE_SIZE, -y * TILE_SIZE, 0f);
				fixedTiles[x, y] = f;

				MatchItem t = ((GameObject)Instantiate(tilePrefab)).GetComponent<MatchItem>();
				t.transform.parent = GameSystem.Inst.grid.transform;
				t.transform.localScale = Vector3.one;
				t.cell = new Cell();
				t.cell.matchItem = t;
				tiles.Add(t);
				Place(t, x, y);
				t.AssignRandomTile();
			}
		}
		foreach (LevelDef.AdvancedTileDef def in GameMgr.Inst.AdvTileDefs)
		{
			for (int i = 0; i < def.numStartAdvancedTiles; i++)
				SpawnAdvancedTile(def);
		}
		_spawnCountdown = GameMgr.Inst.AdvancedTileSpawnDelay;
		// The Blast Tiles boost starts the level with power nodes.
		if (GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.BlastTiles))
			foreach (MatchItem t in GetAllCleanTiles().OrderBy(t => Random.value).Take(PlayerProfile.Inst.BlastBoostQuantity))
				t.SetPowerNode();
	}

	void Place(MatchItem t, int x, int y)
	{
		_grid[x, y] = t;
		t.point = new TilePoint(x, y);
		t.name = "Tile_" + x + "_" + y;
		t.transform.localPosition = new Vector3(x * TILE_SIZE, -y * TILE_SIZE, 0f);
	}

	public MatchItem FindTile(TilePoint p)
	{
		return (p.x >= 0 && p.x < WIDTH && p.y >= 0 && p.y < HEIGHT) ? _grid[p.x, p.y] : null;
	}

	// A tile a ceremony blast is flying to is taken already.
	public List<MatchItem> GetAllCleanTiles()
	{
		return tiles.FindAll(t => t.IsClean() && !_blastQueue.Contains(t));
	}

	public void EnableGameBoard(bool enable)
	{
		_enabled = enable;
		if (!enable)
			ClearCurrentMatch();
	}

	public void ActivatePanelClipping(bool active)
	{
		GetComponent<UIPanel>().clipping = active ? UIDrawCall.Clipping.SoftClip : UIDrawCall.Clipping.None;
	}

	public void SetMatchTypeToDamage()
	{
		MatchState = MatchingState.InCombat;
	}

	#region Input
	public void OnPressAction(MatchItem item, bool isDown)
	{
		if (isDown)
		{
			CancelMatch = false;
			if (curTiles.Count > 0)
				ClearCurrentMatch();
			StateID state = CombatFSM.Inst.CurrentState;
			if (!CanMatch || freeMove || !_enabled || item.TutorialDeactivation || item.cell.IsEmpty ||
				(state != StateID.PlayerTurn && state != StateID.OutOfCombat))
				return;

			if (FreeBlastActive || TutorialScreen.TutOverrideFreeBlast)
				StartCoroutine(DoFreeBlast(item));
			else if (item.IsFreeToMatch())
				AddTile(item);
		}
		else if (curTiles.Count >= MIN_MATCH && !CancelMatch && TutorialScreen.VerifyMatch(curTiles.Count))
			StartCoroutine(DoMatch());
		else if (curTiles.Count > 0)
			ClearCurrentMatch();
	}

	/// <summary>
	/// The tile under the finger joins the chain when it touches the last tile (diagonals too) and
	/// has the chain's type or is wild. Going back over the previous tile takes the last one off.
	/// </summary>
	public void OnDragAction(Vector2 delta)
	{
		MatchItem t = UICamera.hoveredObject ? UICamera.hoveredObject.GetComponent<MatchItem>() : null;
		if (!t || curTiles.Count == 0 || !CanMatch)
			return;

		MatchItem last = curTiles[curTiles.Count - 1];
		Defines.TileTypes type = ChainType(curTiles);
		if (curTiles.Count > 1 && t == curTiles[curTiles.Count - 2])
		{
			Select(last, false);
			curTiles.Remove(last);
			Predict();
		}
		else if (!curTiles.Contains(t) && Mathf.Abs(t.point.x - last.point.x) <= 1 && Mathf.Abs(t.point.y - last.point.y) <= 1 &&
				 t.IsFreeToMatch() && !t.TutorialDeactivation && !t.cell.IsEmpty &&
				 (type == Defines.TileTypes.WildTile || t.cell.cellType == Defines.TileTypes.WildTile || t.cell.cellType == type))
			AddTile(t);
	}

	void AddTile(MatchItem t)
	{
		curTiles.Add(t);
		Select(t, true);
		Predict();
	}

	void Select(MatchItem t, bool on)
	{
		t.SetTileSelected(on);
		if (on && GameSystem.Inst.selectedNodesJitter)
			t.SetupSelectedEffects();
		else if (!on)
			t.doJitter = t.IsPowerNode && GameSystem.Inst.powerNodesJitter;
	}

	/// <summary>
	/// The first type in the chain that is not wild; WildTile when every tile is wild.
	/// </summary>
	static Defines.TileTypes ChainType(List<MatchItem> chain)
	{
		MatchItem first = chain.Find(t => t.cell.cellType != Defines.TileTypes.WildTile);
		return first ? first.cell.cellType : Defines.TileTypes.WildTile;
	}

	public void ClearCurrentMatch()
	{
		foreach (MatchItem t in curTiles)
			Select(t, false);
		curTiles.Clear();
		Predict();
	}

	/// <summary>
	/// Tells the HUD, the enemies and the match messages what the chain would do if released now.
	/// </summary>
	void Predict()
	{
		float[] v = new float[4];
		int score = 0;
		foreach (MatchItem t in curTiles)
		{
			AddValue(v, t, false);
			score += PlayerProfile.Inst.GetTileScore(t, curTiles.Count, false);
			if (t.IsPowerNode)
			{
				foreach (MatchItem b in BlastTargets(t, 1))
				{
					if (!curTiles.Contains(b))
						AddValue(v, b, true);
				}
			}
		}

		PcControl pc = GameSystem.Inst.pcControl;
		int heal = (int)v[1];
		int overHeal = (PlayerProfile.Inst.MonsterOverHealPerTile > 0 && pc.CurrentHealth + heal >= pc.MaxHealth + PlayerProfile.Inst.HealthValue) ?
			Mathf.FloorToInt((pc.CurrentHealth + heal - pc.MaxHealth) / PlayerProfile.Inst.GetTileValue(Defines.TileTypes.Defense)) * PlayerProfile.Inst.MonsterOverHealPerTile : 0;

		// GameSystem hands the damage to the nearest enemy group, which exists only in combat.
		if (GameSystem.Inst.InCombat)
			PredictedDamageChanged((int)v[0], (int)v[3]);
		PredictedHealChanged(heal, overHeal);
		PredictedNukeChanged((int)v[2]);

		if (curTiles.Count == 0)
		{
			_matchMessaging.FadeAndReset();
			return;
		}
		if (GameSystem.Inst.InCombat && v[0] > 0)
			_matchMessaging.UpdateDamageDisplay((int)v[0], false);
		else if (!GameSystem.Inst.InCombat)
			_matchMessaging.UpdateScoreDisplay(score, false);
		if (heal > 0)
			_matchMessaging.UpdateHealthDisplay(heal, overHeal, false);
		if (v[2] > 0)
			_matchMessaging.UpdateNuclearDisplay((int)v[2], false);
	}

	/// <summary>
	/// Adds the tile's value to damage, heal or nuke by its type. A cascaded tile counts at
	/// CascadeValueFactor, and its attack value goes to the splash damage.
	/// </summary>
	static void AddValue(float[] v, MatchItem t, bool cascade)
	{
		Defines.TileTypes c = t.cell.cellType;
		int i = MatchItem.TypeIsAttack(c) ? (cascade ? 3 : 0) : c == Defines.TileTypes.Defense ? 1 : c == Defines.TileTypes.Nuclear ? 2 : -1;
		if (i >= 0)
			v[i] += t.TileEffectValue() * (cascade ? PlayerProfile.Inst.CascadeValueFactor : 1f);
	}
	#endregion

	#region Turn
	void BeginTurn()
	{
		CanMatch = false;
		_resolving = true;
		_enemyDone = false;
		_totals = new float[4];
		foreach (MatchItem t in tiles)
			t.SetTileDimmer(true, false);
	}

	IEnumerator DoMatch()
	{
		List<MatchItem> chain = new List<MatchItem>(curTiles);
		Defines.TileTypes type = ChainType(chain);
		curTiles.Clear();
		BeginTurn();
		ObjectiveMgr.Inst.LevelMoves++;

		// Nodes already in the chain blast after it; every power node length of chain makes a new one.
		List<MatchItem> nodes = chain.FindAll(t => t.IsPowerNode);
		int nodeLength = PlayerProfile.Inst.GetPowerNodeLength();
		for (int i = 0; i < chain.Count; i++)
		{
			MatchItem t = chain[i];
			AddValue(_totals, t, false);
			ScoreTile(t, chain.Count, false);
			t.ExplodeTile();
			if ((i + 1) % nodeLength == 0 && !t.IsPowerNode && !GameMgr.Inst.DisablePowerNodes)
				t.SetPowerNode();
			t.TileWasMatched();
			yield return new WaitForSeconds(GameSystem.Inst.matchItemChainDelay);
		}
		StartCoroutine(_matchMessaging.DisplayMatchEndMessage(chain.Count));

		int combo = 0;
		foreach (MatchItem n in nodes)
			yield return StartCoroutine(Blast(n, ++combo));

		yield return StartCoroutine(EndTurn(type, false));
	}

	IEnumerator DoFreeBlast(MatchItem t)
	{
		BeginTurn();
		if (!TutorialScreen.TutOverrideFreeBlast)
		{
			FreeBlastActive = false;
			PlayerProfile.Inst.RemoveInventory(Defines.InventoryItem.FreeBlast);
			GameSystem.Inst.Hud.UpdatePowerupButton(Defines.InventoryItem.FreeBlast);
			GameSystem.Inst.Hud.ActivateFreeBlastVignette(false);
		}
		t.SetupFreeBlast();
		yield return StartCoroutine(Blast(t, 1));
		yield return StartCoroutine(EndTurn(Defines.TileTypes.FreeMove, true));
	}

	void ScoreTile(MatchItem t, int matchLength, bool combo)
	{
		int score = PlayerProfile.Inst.GetTileScore(t, matchLength, combo);
		fixedTiles[t.point.x, t.point.y].DisplayTileScore(score);
		GameMgr.Inst.AddScore(score, Defines.ScoreType.Points);
	}

	static PlayerProfile.CascadeLevel CascadeFor(int level)
	{
		PlayerProfile.CascadeLevel[] effects = PlayerProfile.Inst.CascadeEffects;
		return effects[Mathf.Min(level, effects.Length) - 1];
	}

	/// <summary>
	/// Tiles a power node's blast reaches, nearest first, by the pattern of its combo level.
	/// </summary>
	List<MatchItem> BlastTargets(MatchItem node, int level)
	{
		PlayerProfile.CascadeLevel c = CascadeFor(level);
		return tiles.Where(t =>
		{
			int dx = Mathf.Abs(t.point.x - node.point.x), dy = Mathf.Abs(t.point.y - node.point.y);
			if (t == node || t.cell.IsEmpty)
				return false;
			switch (c.SplashPattern)
			{
				case PlayerProfile.CascadeLevel.SplashPatternEnum.Line:
					return (c.Horizontal && dy == 0 && dx <= c.Radius) || (c.Vertical && dx == 0 && dy <= c.Radius);
				case PlayerProfile.CascadeLevel.SplashPatternEnum.Circular:
					return Mathf.Max(dx, dy) <= c.Radius;
				default:
					return true;
			}
		}).OrderBy(t => Mathf.Max(Mathf.Abs(t.point.x - node.point.x), Mathf.Abs(t.point.y - node.point.y))).Take(c.QuantityDestroyed).ToList();
	}

	/// <summary>
	/// Blasts a power node: it scores its combo, clears the tiles it reaches (at cascade value) and
	/// sets off any power node among them one combo level higher.
	/// </summary>
	IEnumerator Blast(MatchItem node, int level)
	{
		if (node.cell.IsEmpty)
			yield break;
		FixedTile f = fixedTiles[node.point.x, node.point.y];
		f.ActivatePowerNode(true, node.cell.cellType);
		yield return new WaitForSeconds(GameSystem.Inst.powerNodeDestroyDelay);
		f.TriggerPowerNodeAnimation();
		GameMgr.Inst.AddScore(PlayerProfile.Inst.GetBlastComboScore(level), Defines.ScoreType.Points);
		if (level > 1)
			_matchMessaging.DisplayComboMessage(level);

		List<MatchItem> hits = BlastTargets(node, level);
		node.IsPowerNode = false;
		node.ExplodeTile();
		node.SetTileEmpty();
		foreach (MatchItem t in hits)
		{
			yield return new WaitForSeconds(CascadeFor(level).DelayPerExplosion);
			if (t.cell.IsEmpty)
				continue;
			bool isNode = t.IsPowerNode;
			AddValue(_totals, t, true);
			ScoreTile(t, 1, true);
			t.ExplodeTile();
			t.TileWasMatched();
			if (isNode)
				yield return StartCoroutine(Blast(t, level + 1));
		}
	}

	/// <summary>
	/// Hands the totals to combat, then runs the board's upkeep. Matching comes back when the
	/// enemy's turn has ended (EndDimTiles) or at once out of combat.
	/// </summary>
	IEnumerator EndTurn(Defines.TileTypes type, bool free)
	{
		yield return StartCoroutine(CombatSystem.Inst.StartMonsterActionAsync(type, (int)_totals[0], (int)_totals[3], (int)_totals[1], (int)_totals[2]));
		_matchMessaging.FadeAndReset();

		float wait = 0f;
		if (!free)
		{
			foreach (MatchItem t in tiles)
				wait = Mathf.Max(wait, t.ProgressTimeOneStep());
		}
		yield return new WaitForSeconds(wait);
		yield return StartCoroutine(FillEmpty(GameSystem.Inst.endMatchWaitTime, !free));

		while (CombatFSM.Inst.CurrentState == StateID.MonsterAction)
			yield return null;
		_resolving = false;
		if (!GameMgr.Inst.LevelEnd)
			ObjectiveMgr.Inst.CheckFailLevel();
		if (_enemyDone || CombatFSM.Inst.CurrentState != StateID.EnemyAction)
			EndDimTiles();
	}

	public void EndDimTiles()
	{
		_enemyDone = true;
		if (_resolving)
			return;
		freeMove = false;
		foreach (MatchItem t in tiles)
		{
			t.droppedInThisTurn = false;
			t.SetTileDimmer(false, false);
		}
		CanMatch = !_inCeremony;
	}

	/// <summary>
	/// Tiles fall to the bottom, empty cells refill from the top, and hard blockers in the bottom
	/// row drop off the board (scored and tallied) until none is left there. With spawnAdvanced the
	/// level's advanced tiles arrive every AdvancedTileSpawnDelay turns.
	/// </summary>
	public IEnumerator FillEmpty(float delay, bool spawnAdvanced)
	{
		yield return new WaitForSeconds(delay);
		bool dropped = true;
		while (dropped)
		{
			dropped = false;
			for (int x = 0; x < WIDTH; x++)
			{
				MatchItem[] column = Enumerable.Range(0, HEIGHT).Select(i => _grid[x, HEIGHT - 1 - i]).OrderBy(t => t.cell.IsEmpty).ToArray();
				for (int i = 0; i < HEIGHT; i++)
				{
					MatchItem t = column[i];
					Place(t, x, HEIGHT - 1 - i);
					if (t.cell.IsEmpty)
					{
						t.AssignRandomTile();
						t.tileSprite.enabled = true;
						t.glowEffectSprite.enabled = true;
					}
				}
			}
			yield return new WaitForSeconds(GameSystem.Inst.fillInTimePerTile * HEIGHT);

			for (int x = 0; x < WIDTH; x++)
			{
				MatchItem t = _grid[x, HEIGHT - 1];
				if (!t.CanDropOffBoard())
					continue;
				int score = PlayerProfile.Inst.GetTileScore(t, 1, false);
				GameMgr.Inst.AddScore(score, Defines.ScoreType.Points);
				fixedTiles[x, HEIGHT - 1].EnableDropOffSprite(t.advancedEffect);
				fixedTiles[x, HEIGHT - 1].DropAdvancedTileFromBoard(t.advancedEffect, score);
				t.TileWasMatched();
				dropped = true;
			}
			if (dropped)
				yield return new WaitForSeconds(GameSystem.Inst.dropOffTimePerTile);
		}

		if (spawnAdvanced && --_spawnCountdown <= 0)
		{
			_spawnCountdown = GameMgr.Inst.AdvancedTileSpawnDelay;
			for (int i = 0; i < GameMgr.Inst.NumberOfAdvancedSpawns; i++)
				SpawnAdvancedTile(null);
		}
	}

	/// <summary>
	/// Puts an advanced tile (the def's, or a random one of the level's) on a clean tile above the
	/// bottom row.
	/// </summary>
	void SpawnAdvancedTile(LevelDef.AdvancedTileDef def)
	{
		List<MatchItem> clean = GetAllCleanTiles().FindAll(t => t.point.y < HEIGHT - 1);
		if (clean.Count == 0)
			return;
		MatchItem tile = clean[Random.Range(0, clean.Count)];
		if (def != null)
			tile.SetupAdvancedTile(def, true);
		else
			tile.SetRandomAdvancedEffect();
		fixedTiles[tile.point.x, tile.point.y].PlaySpawnParticles(tile);
	}

	public IEnumerator AddAdvancedTilesNow(List<LevelDef.AdvancedTileDef> defs)
	{
		foreach (LevelDef.AdvancedTileDef def in defs)
		{
			for (int i = 0; i < def.numStartAdvancedTiles; i++)
			{
				SpawnAdvancedTile(def);
				yield return new WaitForSeconds(SPAWN_STAGGER);
			}
		}
	}

	/// <summary>
	/// The atomic breath clears up to count blockers: hard ones leave a hole, soft ones lose the blocker.
	/// </summary>
	public bool RemoveBlockers(int count)
	{
		List<MatchItem> blockers = tiles.FindAll(t => t.CanDropOffBoard() || t.BlockedByBlocker());
		int removed = Mathf.Min(count, blockers.Count);
		for (int i = 0; i < removed; i++)
		{
			MatchItem t = blockers[Random.Range(0, blockers.Count)];
			blockers.Remove(t);
			t.ExplodeTile();
			t.TileWasMatched();
		}
		return removed > 0;
	}
	#endregion

	#region Ceremony and effects
	public void AddBossBlasts()
	{
		_bossBlasts += ObjectiveMgr.Inst.GetNumBossBlasts();
	}

	/// <summary>
	/// The end-of-level blasts: win and boss blasts, then the objectives' victory blasts, land on
	/// clean tiles and all blast together for score; then the bonuses and the results.
	/// </summary>
	public IEnumerator DoCeremony()
	{
		if (_inCeremony)
			yield break;
		_inCeremony = true;
		CanMatch = false;
		ClearCurrentMatch();
		while (_resolving)
			yield return null;

		StartCoroutine(GameCamera.Inst.StartWinCameraAnim());
		yield return StartCoroutine(_matchMessaging.PlayLevelCompleteAnim());
		yield return StartCoroutine(_matchMessaging.PlayCeremonyPrimer());

		List<MatchItem> clean = GetAllCleanTiles();
		int blasts = Mathf.Min(GameSystem.Inst.CeremonyWinBlasts + _bossBlasts, clean.Count);
		for (int i = 0; i < blasts; i++)
		{
			MatchItem t = clean[Random.Range(0, clean.Count)];
			clean.Remove(t);
			StartCoroutine(CreateSingleBlastFlyup(GameSystem.Inst.effectArea.position, t));
			yield return new WaitForSeconds(GameSystem.Inst.CeremonyBlastMaxDelay / (i + 1));
		}
		yield return StartCoroutine(ObjectiveMgr.Inst.AddVictoryBlastTiles(blasts));
		yield return new WaitForSeconds(GameSystem.Inst.BlastFlyDuration);

		for (int i = 0; i < _blastQueue.Count; i++)
			yield return StartCoroutine(Blast(_blastQueue[i], 1));

		GameMgr.Inst.AddScore(ObjectiveMgr.Inst.GetObjectiveBonusScores() + GameMgr.Inst.ComputeBonusScore(), Defines.ScoreType.Points);
		StartCoroutine(GameMgr.Inst.DelayedResult());
	}

	/// <summary>
	/// A blast flies from start (a world position) to the tile, which becomes a power node that the
	/// ceremony sets off.
	/// </summary>
	public IEnumerator CreateSingleBlastFlyup(Vector3 start, MatchItem tile)
	{
		_blastQueue.Add(tile);
		yield return StartCoroutine(Fly(start, tile.transform.position, Color.white));
		tile.SetPowerNode();
	}

	/// <summary>
	/// A blasted power node's flyup, from its place on the fixed grid to the effect area.
	/// </summary>
	public void AddBlastTileFlyup(Vector3 localPosition, Color color)
	{
		StartCoroutine(Fly(GameSystem.Inst.Hud.FixedGridObject.transform.TransformPoint(localPosition.x, localPosition.y, localPosition.z),
						   GameSystem.Inst.effectArea.position, color));
	}

	IEnumerator Fly(Vector3 from, Vector3 to, Color color)
	{
		UISprite fly = Instantiate(_blastFlyup);
		fly.transform.parent = _blastFlyup.transform.parent;
		fly.color = color;
		fly.gameObject.SetActive(true);
		for (float f = 0f; f < 1f; f += Time.deltaTime / GameSystem.Inst.BlastFlyDuration)
		{
			fly.transform.position = Vector3.Lerp(from, to, f);
			yield return null;
		}
		Destroy(fly.gameObject);
	}

	public void ClearEffectsAtPause()
	{
		ClearCurrentMatch();
		_matchMessaging.ClearAllText();
	}

	public void DisableMatchMessages()
	{
		_matchMessaging.DisableMatchMessages();
	}

	public void DisableWaveAnimation()
	{
		_matchMessaging.DisableWaveAnimation();
	}
	#endregion
}
