/*
 * Tracks a level's objectives and decides when the level is won or failed. SetupLevelObjectives
 * fills two lists from the level type and level data: win objectives that must all trigger, and
 * limit objectives such as move or time caps; InitializeObjectiveHud then builds their HUD parts.
 * During play Update advances the level clock, callers report matches, scores and bonuses, and
 * CheckWinLevel, CheckFailLevel and AddCompletedObjective end the level through WinLevel or
 * FailLevel. After a win the same lists supply the ceremony's bonus score and blast tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveMgr : MonoBehaviour
{
	// ----------------------------------------------------------------------
	// Attributes and properties
	// ----------------------------------------------------------------------
	
	// variables
	private int			_objectivesCompleted = 0;
	/// <summary>
	/// Counts only completions flagged as boss vignettes; it scales the ceremony's boss blasts.
	/// </summary>
	private int			_bossesDefeated = 0;
	private float		_levelTime = 0.0f;
	private int			_levelMoves = 0;

	private bool		_haveTimerObjective = false;
	/// <summary>
	/// When true, reaching GameMgr.NumObjectives completions wins the level; InitializeData clears
	/// it and SetupLevelObjectives sets it again per level type.
	/// </summary>
	private bool		_haveTargetsObjective = true;
	private bool 		_canContinue = true;

	private List<Objective>	_winObjectiveList;
	private List<Objective> _limitObjectiveList;

	// singleton instance
	private static ObjectiveMgr _inst;
	
	// singleton accessor
	public static ObjectiveMgr Inst
	{
		get
		{
			return _inst;			
		}
	}

	/// <summary>
	/// Reads the same counter as ObjectivesCompleted.
	/// </summary>
	public int GroupsDestroyed
	{ 
		get { return _objectivesCompleted; } 
	}
	// Property for the amount of time that has passed during play.
	public float LevelTime 
	{ 
		get { return _levelTime; } 
		set { _levelTime = value;} 
	}
	public int LevelMoves 
	{ 
		get { return _levelMoves; } 
		set { _levelMoves = value; } 
	}
	public int ObjectivesCompleted
	{
		get { return _objectivesCompleted; }
		set { _objectivesCompleted = value; }
	}
	public List<Objective> LevelWinObjectives { get { return _winObjectiveList; } }
	public List<Objective> LevelLimitObjectives { get { return _limitObjectiveList; } }


	// Property for whether or not the level can continue or not.
	public bool CanContinue { get { return _canContinue; } set { _canContinue = value; } }

	// ----------------------------------------------------------------------
	// Methods
	// ----------------------------------------------------------------------
	
	// Called at the creation of the object
	private void Awake()
	{
		// The singleton is whichever instance woke last; the lists are created here so they are
		// never null after Awake.
		_inst = this;
		
		_winObjectiveList = new List<Objective>();
		_limitObjectiveList = new List<Objective>();
		
		DontDestroyOnLoad(this); 
	}
	
	// Called every game loop
	private void Update()
	{
		// The clock runs only in the scene named "Game", and only while a level is loaded and has
		// not ended.
		if(Application.loadedLevelName != "Game") 
			return;

		if(GameMgr.Inst.Level != null)
		{
			if(!GameMgr.Inst.LevelEnd)
			{
				// In a Timed level the clock stops once it reaches ParTime; other level types
				// count up without limit.
				if(_levelTime < GameMgr.Inst.ParTime || GameMgr.Inst.LevelType != Defines.LevelType.Timed)
             	{
					_levelTime += Time.deltaTime;
				}
			}
		}

		if(_haveTimerObjective)
		{
			foreach(Objective o in _limitObjectiveList)
			{
				if(o.myType == Objective.ObjectiveType.MaxTime)
				{
					(o as TimeObjective).UpdateTimer();
				}
			}
		}
	}

	/// <summary>
	/// Checks limit objectives in order and stops at the first that has triggered; only MaxMoves
	/// maps to a failure here, so a triggered objective of another type returns without failing and
	/// also skips the health check. If nothing has triggered, health at or below zero fails the
	/// level as NoHealth.
	/// </summary>
	public void CheckFailLevel()
	{
		foreach(Objective o in _limitObjectiveList)
		{
			if(o.CheckTriggered())
			{
				switch(o.myType)
				{
					case Objective.ObjectiveType.MaxMoves:
						FailLevel(Defines.LevelResultEnum.NoMoves);
						break;
				}

				return;
			}
		}

		if(GameSystem.Inst.pcControl.CurrentHealth <= 0)
		{
			FailLevel(Defines.LevelResultEnum.NoHealth);
		}
	}

	private void InitializeData()
	{
	// Setup all the data and objectives.
		_levelTime = 0.0f;
		_levelMoves = 0;
		_objectivesCompleted = 0;
		_bossesDefeated = 0;
		
		_haveTimerObjective = false;
		// Cleared here, unlike its initializer, so SetupLevelObjectives must set it for each level
		// type that wins by completion count.
		_haveTargetsObjective = false;
		
		_limitObjectiveList.Clear();
		_winObjectiveList.Clear();

		CanContinue = true;
	}

	// Setup the objective for the current level. 
	public void SetupLevelObjectives()
	{
		// InitializeObjectiveHud initializes only what the lists hold when it runs, so it follows
		// this call.
		InitializeData();

		switch(GameMgr.Inst.LevelType)
		{
			case Defines.LevelType.Normal:
				_haveTargetsObjective = true;
				break;
			case Defines.LevelType.Timed:
				_haveTargetsObjective = true;
				_haveTimerObjective = true;
				_limitObjectiveList.Add(new TimeObjective(GameMgr.Inst.ParTime));
				break;
			case Defines.LevelType.MoveLimit:
				_haveTargetsObjective = true;
				_limitObjectiveList.Add(new MovesObjective(GameMgr.Inst.ParMoves));
				break;
			case Defines.LevelType.Objective:
				// Objective levels turn off the completion-count win and rely on the custom
				// objectives, all of which CheckWinLevel needs triggered.
				SetupObjectives(false, true);
				_winObjectiveList.AddRange(GetCustomObjectives());
				break;
			case Defines.LevelType.Boss:
				_haveTargetsObjective = true;
				break;
			// Endless levels get no objectives, so CheckWinLevel returns false and
			// AddCompletedObjective cannot win.
			case Defines.LevelType.Endless:
				break;
		}
	}

	public void InitializeObjectiveHud()
	{
	// Call to initialize the hud components associated with the objectives.
		foreach(Objective o in _winObjectiveList)
		{
			o.Initialize();
		}
		foreach(Objective o in _limitObjectiveList)
		{
			o.Initialize();
		}
		GameSystem.Inst.Hud.CenterObjectives();
	}

	private List<Objective> GetCustomObjectives()
	{
	// Setup any objectives defined in the level tool.
		List<Objective> custom = new List<Objective>();

		// Only the five match types and MinScore are built; any other type in the level data is
		// skipped.
		foreach(LevelDef.ObjectiveElement obj in GameMgr.Inst.MiscObjectives)
		{
			switch(obj.type)
			{
				case Objective.ObjectiveType.QuickMatches:
				case Objective.ObjectiveType.SavageMatches:
				case Objective.ObjectiveType.HeavyMatches:
				case Objective.ObjectiveType.HealthMatches:
				case Objective.ObjectiveType.NuclearMatches:
					custom.Add(MatchQuantityObjective.Deserialize(obj.serializedData));
					break;
				case Objective.ObjectiveType.MinScore:
					custom.Add(MinScoreObjective.Deserialize(obj.serializedData));
					break;
			}
		}
		return custom;
	}

	public void UpdateMatchObjective(Defines.TileTypes type, int numTiles)
	{
		// MinScore doubles as "no mapping", so unlisted tile types leave it and nothing is
		// updated; only the first win objective of the mapped type receives the tiles.
		Objective.ObjectiveType check = Objective.ObjectiveType.MinScore;

		switch(type)
		{
			case Defines.TileTypes.AttackOne:
				check = Objective.ObjectiveType.QuickMatches;
				break;
			case Defines.TileTypes.AttackTwo:
				check = Objective.ObjectiveType.SavageMatches;
				break;
			case Defines.TileTypes.AttackThree:
				check = Objective.ObjectiveType.HeavyMatches;
				break;
			case Defines.TileTypes.Defense:
				check = Objective.ObjectiveType.HealthMatches;
				break;
			case Defines.TileTypes.Nuclear:
				check = Objective.ObjectiveType.NuclearMatches;
				break;
			case Defines.TileTypes.Rubble:
				check = Objective.ObjectiveType.RubbleDrops;
				break;
			case Defines.TileTypes.Explosive:
				check = Objective.ObjectiveType.ExplosiveDrops;
				break;
			case Defines.TileTypes.Spiky:
				check = Objective.ObjectiveType.SpikyDrops;
				break;
			case Defines.TileTypes.Reinforced:
				check = Objective.ObjectiveType.ReinforcedTiles;
				break;
			case Defines.TileTypes.Fire:
				check = Objective.ObjectiveType.FireDrops;
				break;
		}

		if(check != Objective.ObjectiveType.MinScore)
		{
			foreach(Objective o in _winObjectiveList)
			{
				if(o.myType == check)
				{
					(o as MatchQuantityObjective).AddMatch(numTiles);
					break;
				}
			}
		}
	}

	public void AddTimeBonus(int bonus)
	{
	// Called when there is a time bonus to add.
		_levelTime -= bonus;

		foreach(Objective o in _limitObjectiveList)
		{
			if(o.myType == Objective.ObjectiveType.MaxTime)
			{
				(o as TimeObjective).Pulse();
			}
		}
	}

	public void AddMoveBonus(int bonus)
	{
	// Called when there is a move bonus to add.
		_levelMoves -= bonus;

		foreach(Objective o in _limitObjectiveList)
		{
			if(o.myType == Objective.ObjectiveType.MaxMoves)
			{
				(o as MovesObjective).SetMovesDisplay();
			}
		}
	}
	
	public void UpdateScoreObjective()
	{
		foreach(Objective o in _winObjectiveList)
		{
			if(o.myType == Objective.ObjectiveType.MinScore)
			{
				(o as MinScoreObjective).UpdateScore();
				break;
			}
		}
	}

	public bool CheckWinLevel()
	{
	// Check if all the objectives for the level have been completed. 
		bool check = (_winObjectiveList.Count > 0 ? true : false);

		foreach(Objective o in _winObjectiveList)
		{
			if(!o.CheckTriggered())
			{
				check = false;
			}
		}

		// Result and level end are set only the first time; CompleteLevel fires only while enemies
		// remain or combat is over, and not during Outro or Traveling. WinLevel then sets the
		// result again and starts the ceremony.
		if((check) && GameMgr.Inst.LevelResult != Defines.LevelResultEnum.Win)
		{
			GameMgr.Inst.SetGameResult(Defines.LevelResultEnum.Win);
			GameMgr.Inst.LevelEnd = true;

			if(!GameSystem.Inst.ClosestEnemyGroup.AllEnemiesDestroyed() || CombatFSM.Inst.CurrentState == StateID.OutOfCombat)
			{
				if(GameFSM.Inst.CurrentState != StateID.Outro && GameFSM.Inst.CurrentState != StateID.Traveling)
					GameFSM.Inst.SetTransition(Transition.CompleteLevel);
			}
			WinLevel();
		}

		return check;
	}

	public void SetupObjectives(bool active, bool reset)
	{
		// The flag controls whether AddCompletedObjective can win the level; reset also zeroes the
		// completion count.
		_haveTargetsObjective = active;
		
		if(reset)
		{
			_objectivesCompleted = 0;
		}
	}

	public void AddCompletedObjective(bool bossVignette)
	{
	// Called when an objective has been completed.
		_objectivesCompleted++;
		
		if(bossVignette)
		{
			_bossesDefeated++;
		}
	
		// With NumObjectives 3, the third completion wins, provided target objectives are active.
		if(_objectivesCompleted >= GameMgr.Inst.NumObjectives  && _haveTargetsObjective)
		{
			WinLevel();
		}
	}
	public int GetNumBossBlasts()
	{
		// For example, 2 blasts per boss and 3 bosses defeated give 6.
		return GameSystem.Inst.CeremonyBossBlasts * _bossesDefeated;
	}

	public void CheckObjectivesComplete()
	{
		// Same all-triggered test as CheckWinLevel, but it only marks the level ended, without
		// setting a result or starting the ceremony.
		bool check = (_winObjectiveList.Count > 0 ? true : false);

		foreach(Objective o in _winObjectiveList)
		{
			if(!o.CheckTriggered())
			{
				check = false;
			}
		}

		if(check)
		{
			GameMgr.Inst.LevelEnd = true;
		}
	}
	
	public void FailLevel(Defines.LevelResultEnum lossType)
	{
		GameBoard.Inst.CancelMatch = true; // Reset the game without making a move.
		GameBoard.Inst.ClearCurrentMatch();
		GameBoard.Inst.DisableMatchMessages();
		GameSystem.Inst.ClosestEnemyGroup.OnPredictedDamageChanged(0, 0);

		// The board cleanup above runs on every call; the result, achievements, analytics and
		// delayed result run only if the level had not already ended, so a later failure records
		// nothing new.
		if(!GameMgr.Inst.LevelEnd)
		{
			GameMgr.Inst.LevelEnd = true;

			GameMgr.Inst.SetGameResult(lossType);

			// Hard coded achievements
			if (GameSystem.Inst.ClosestEnemyGroup.Vignette.VignetteType == Defines.VignetteTypes.Building)
			{
				AchievementMgr.Inst.UnlockAchievement("FallingPropertyValues");
			}
			AchievementMgr.Inst.UnlockAchievement("IsThisTheEnd");
			AnalyticsMgr.Inst.LevelFailed();
			if (lossType == Defines.LevelResultEnum.NoHealth)
			{
				AnalyticsMgr.Inst.LevelFailedHealth();
			}
			else if (lossType == Defines.LevelResultEnum.NoMoves)
			{
				AnalyticsMgr.Inst.LevelFailedMoves();
			}
			else if (lossType == Defines.LevelResultEnum.NoTime)
			{
				AnalyticsMgr.Inst.LevelFailedTime();
			}

			StartCoroutine(GameMgr.Inst.DelayedResult());
		}
	}
	
	public void WinLevel()
	{
		// The result is set only when the shell was not skipped or the game system allows winning,
		// yet the achievements, analytics and ceremony below run in both cases.
		if(!SetupController.Inst.SkippedShell || GameSystem.Inst.CanWinLevel)
		{
			if (GameMgr.Inst)
			{
				GameMgr.Inst.SetGameResult(Defines.LevelResultEnum.Win);
				GameMgr.Inst.LevelEnd = true;
			}
		}

		// Hard coded achievements
		if (GameMgr.Inst.Level.LevelType == Defines.LevelType.Boss) {
			AchievementMgr.Inst.UnlockAchievement("Mutony");
		}
		if (GameMgr.Inst.CurrentLevel == "LEVEL080") {
			AchievementMgr.Inst.UnlockAchievement("DoubleJeopardy");
		}
		if (GameSystem.Inst.pcControl.CurrentHealth == GameSystem.Inst.pcControl.MaxHealth) {
			AchievementMgr.Inst.UnlockAchievement("ImmovableObject");
		}
		// Below 10% health means, for a maximum of 200, anything under 20.
		if (GameMgr.Inst.LevelType != Defines.LevelType.Endless && GameSystem.Inst.pcControl.CurrentHealth < GameSystem.Inst.pcControl.MaxHealth * 0.1f) {
			AchievementMgr.Inst.UnlockAchievement("UnstoppableForce");
		}
		AnalyticsMgr.Inst.LevelCompleted();

		StartCoroutine(GameBoard.Inst.DoCeremony());
	}

	public void ResetObjectiveParameters()
	{
		foreach(Objective o in _limitObjectiveList)
		{
			o.ResetParameters();
		}
	}
	
	public int GetObjectiveBonusScores()
	{
		int score = 0;

		foreach(Objective o in _limitObjectiveList)
		{
			score += o.GetFinalBonusScore();
		}
		foreach(Objective o in _winObjectiveList)
		{
			score += o.GetFinalBonusScore();
		}
		
		return score;
	}

	public int GetNumObjectiveBlasts()
	{
		int blasts = 0;
		
		foreach(Objective o in _limitObjectiveList)
		{
			blasts += o.GetNumVictoryBlastTiles();
		}
		foreach(Objective o in _winObjectiveList)
		{
			blasts += o.GetNumVictoryBlastTiles();
		}
		
		return blasts;
	}
	
	/// <summary>
	/// Victory ceremony coroutine: each objective, limit list first, is asked for increments until
	/// AddBonusIncrement returns false, and each increment sends a blast to a random clean tile
	/// that is then removed so no tile is hit twice. Once the clean tiles run out, the remaining
	/// increments are still consumed but launch nothing.
	/// </summary>
	public IEnumerator AddVictoryBlastTiles(int startDelayIndex)
	{
		int numBlasts = GetNumObjectiveBlasts();
		List<MatchItem> cleanTiles = GameBoard.Inst.GetAllCleanTiles();
		int tally = 0;

		foreach(Objective ob in _limitObjectiveList)
		{
			while(ob.AddBonusIncrement())
			{
				if(cleanTiles.Count > 0)
				{
					MatchItem randTile = cleanTiles[UnityEngine.Random.Range(0, cleanTiles.Count)];
					cleanTiles.Remove(randTile);
					tally ++;
					
					// The last blast, by count or because no clean tile is left, is awaited so the
					// coroutine ends when it lands; earlier ones run in parallel, separated by a
					// shrinking delay: with a maximum delay of 1 and startDelayIndex 1, the waits
					// are 1/2, 1/3, 1/4.
					if(tally == numBlasts || cleanTiles.Count == 0)
					{
						yield return StartCoroutine(GameBoard.Inst.CreateSingleBlastFlyup(ob.GetBlastTilePos(), randTile));
					}
					else
					{
						StartCoroutine(GameBoard.Inst.CreateSingleBlastFlyup(ob.GetBlastTilePos(), randTile));
						yield return new WaitForSeconds(GameSystem.Inst.CeremonyBlastMaxDelay / (tally+startDelayIndex));
					}
				}
			}
		}

		foreach(Objective ob in _winObjectiveList)
		{
			while(ob.AddBonusIncrement())
			{
				if(cleanTiles.Count > 0)
				{
					MatchItem randTile = cleanTiles[UnityEngine.Random.Range(0, cleanTiles.Count)];
					cleanTiles.Remove(randTile);
					tally ++;
					
					// Same rule as for the limit list; tally carries over, so the delays keep
					// shrinking.
					if(tally == numBlasts || cleanTiles.Count == 0)
					{
						yield return StartCoroutine(GameBoard.Inst.CreateSingleBlastFlyup(ob.GetBlastTilePos(), randTile));
					}
					else
					{
						StartCoroutine(GameBoard.Inst.CreateSingleBlastFlyup(ob.GetBlastTilePos(), randTile));
						yield return new WaitForSeconds(GameSystem.Inst.CeremonyBlastMaxDelay / (tally+startDelayIndex));
					}
				}
			}
		}
	}

	// ----------------------------------------------------------------------
	// UI Methods
	// ----------------------------------------------------------------------
	// Get the amount of time left in the current timed level.
	public float GetRemainingTime()
	{
		// Clamped to the range 0 to ParTime, so a bonus taken early cannot show more than the par
		// time; non-timed levels report 0.
		return (GameMgr.Inst.LevelType == Defines.LevelType.Timed ? Mathf.Clamp(GameMgr.Inst.ParTime - _levelTime, 0.0f, GameMgr.Inst.ParTime) : 0.0f);
	}
	
	// Get the remaining time in a string format for the UI.
	public string GetTimeString()
	{
		// The cast truncates: 75.9 seconds becomes 75 and formats as "01:15", with single digits
		// padded by a leading zero.
		int remainTime = (int)GetRemainingTime();
		
		if(remainTime <= 0) 
		{
			return "00:00";
		}
		else
		{
			string minutes = (remainTime / 60).ToString();
			string seconds = (remainTime % 60).ToString(); 
	
			return (minutes.Length == 1?"0":string.Empty) + minutes + ":" + (seconds.Length == 1?"0":string.Empty) + seconds;
		}
	}
	
	// Return the remaining moves in a move limit level.
	public int GetRemainingMoves()
	{
		// Goes negative once used moves pass ParMoves; GetMovesString shows that as "0".
		return (GameMgr.Inst.LevelType == Defines.LevelType.MoveLimit ? GameMgr.Inst.ParMoves - _levelMoves : 0);
	}
	
	// Get the remaining moves in a string format for the UI.
	public string GetMovesString()
	{
		int remainMoves = GetRemainingMoves();
		
		return remainMoves > 0 ? remainMoves.ToString() : "0";
	}
}
