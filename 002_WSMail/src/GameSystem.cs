/*
 * Runs a side-scrolling level by holding the scene's UI panels, many tuning values and a pool of
 * enemy groups that it moves past the player. Each group is taken from an available pool, either
 * by weighted random draw or in the precomputed order of _nextEnemyList. It is placed a fixed
 * spacing further along x and kept in an active list ahead of the player or a destroyed list
 * behind. While traveling, the shared group container slides left; once the nearest active group
 * is within the stop distance, the level enters combat or, if that group is empty, recycles groups
 * and spawns one more. Awake builds the lists that SetupLevel and the spawn methods fill, and
 * other methods handle pausing, continue bonuses and objective completion.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class GameSystem : MonoBehaviour
{
    private static GameSystem _inst;
    /// <summary>
    /// Set in Awake to the most recent instance, and read elsewhere in this class (for example
    /// Inst.Hud) as the shared access point.
    /// </summary>
    public static GameSystem Inst {  	get { return _inst;	}}

	private HUD _hud;
	public HUD Hud 	 { 	get { return _hud;	} }

	private ResultsScreen _resultsScreen;
	public ResultsScreen ResultsPanel 	 { 	get { return _resultsScreen;	} }

	private ContinueScreen _continueScreen;
	public ContinueScreen ContinuePanel 	 { 	get { return _continueScreen;	} }

	private GamePausedScreen _pauseScreen;
	public GamePausedScreen PausePanel 	{		get { return _pauseScreen; 		}}

	private RetryPopup _retryPopup;
	public RetryPopup WarningPopup 	{		get { return _retryPopup; 		}}

	[SerializeField]
	private bool _randomizeEnemies = false;
	public bool RandomizeEnemies {	get { return _randomizeEnemies; } }

	public string _loadLevelName = string.Empty;

	[SerializeField]
	private EnemySpawnInfo[] _enemyPrefabs;
	public EnemySpawnInfo[] EnemyPrefabs {	get { return _enemyPrefabs; } }

	/// <summary>
	/// Static, so every GameSystem shares these counts: how many groups stay spawned ahead of the
	/// player, and how many emptied groups stay behind before being recycled.
	/// </summary>
	public static int _maxActiveEnemies = 4;
	public static int _maxDestroyedEnemies = 2;
	
	[SerializeField]
    private GameObject _purgatory;
	/// <summary>
	/// Parent that CycleEnemySpawns moves recycled groups under before returning them to the
	/// available pool.
	/// </summary>
	public GameObject Purgatory { get { return _purgatory; } }

	/// <summary>
	/// Active groups ahead of the player, nearest first, so index 0 is the group InCombat and
	/// combat use.
	/// </summary>
	private List<EnemyGroup> _enemyList;
	/// <summary>
	/// Groups behind the player, oldest first: index 0 is the farthest back and the last entry the
	/// most recent.
	/// </summary>
	private List<EnemyGroup> _enemyDestroyedList;
	public List<EnemyGroup> EnemyAvailableList { get { return _enemyAvailableList; } }
    /// <summary>
    /// Pool of groups not currently placed; spawning removes from it and recycling adds back.
    /// </summary>
    private List<EnemyGroup> _enemyAvailableList;
    public List<EnemyGroup> NextEnemyList { get { return _nextEnemyList; } }
    /// <summary>
    /// Planned spawn order that SpawnEnemyGroup consumes from the front when random spawning is
    /// off.
    /// </summary>
    private List<EnemyGroup> _nextEnemyList;

	[SerializeField]
	private Transform _npcHudRoot;
	[SerializeField]
	private Object _npcHudPrefab;
	[HideInInspector]
	public List<NPCHud> NPCHuds;



	public int scoreMatchBase = 200;
	public int scoreMatchBonus = 200;
	public int scoreObjective = 10000;
	public int scoreBuilding = 5000;

	public int attackOneBase = 10;
	public int attackTwoBase = 30;
	public int attackThreeBase = 50;
	public int attackFourBase = 75;
	public int attackFiveBase = 100;

	public int healthMatchBase = 3;
	public int nuclearMatchBase = 3;

	public int attackOneDropRate = 1;
	public int attackTwoDropRate = 1;
	public int attackThreeDropRate = 1;
	public int attackFourDropRate = 1;
	public int attackFiveDropRate = 1;
	public int healthDropRate = 1;
	public int nuclearDropRate = 1;

	public int nuclearLevel;
	public int defenseLevel;
	public int attackLevel;



	public AudioClip[] audioMatchClip;
	public AudioSource[] audioMatchSource ;

	[SerializeField]
	private GameObject _enemyGroups;

	[SerializeField]
	private BackgroundGroup _backgroundGroup;

	public GameObject grid;
	public GameObject puzzle;
	public GameObject panel;

	public Transform effectArea;
	public Vector3 shadowOffset = new Vector3(2f, -2f, 0);
	public Vector3 fireAddonOffset = new Vector3(0f, 0f, 0);
	public Vector3 reinforceAddonOffset = new Vector3(1f, 0, 0);

	public float scaleNodeSelected = 0.84f;
	public float scalePowerNode = 0.85f;
	public float scalePowerNodeSelected = 0.85f;
	
	public Color shadowColor = Color.gray;
	
	public float explosionScale = 2.166667f;
	public float powerNodeCreateDelay;
	public float matchItemChainDelay = 0.2f;
	public float maxTileMatchAccel = 8f;
	public float maxTileMatchSpeed = 0.03f;
	public float powerNodeDestroyDelay = 0.2f;
	public float endMatchWaitTime = 0.2f;
	public float fillInTimePerTile = 0.08f;
	public float dropOffTimePerTile = 0.1f;
	public float dropCascadeMaxDelay = 0.2f;
	public float cascadeValueFactor = 0.2f;
    public float BlastFlyDuration;
	public bool  ClearRubblePowerup = false;
	public float maxRandomCascadeJitter = 0.05f;
	public bool powerNodesJitter = true;
	public bool selectedNodesJitter = true;
	public bool ScoreBoostPowerup = false;
	public int MinScoreBoost;
	public int MaxScoreBoost;
	public float ScoreBoostChance = 0.05f;
	public int[] ScoreBoostDist;
	public bool FullAtomicPowerup = false;
	public bool LifeStealPowerup = false;
	public bool WildCardPowerup = false;
	public float LifeStealPercent = 0.1f;
	public float WildDropChance = 0.1f;
	public float TimeTileDropChance = 0.05f;
	public int TimeTileValue = 5;
	
	public Color AttackOneColor = Color.blue;
	public Color AttackTwoColor = Color.yellow;
	public Color AttackThreeColor = Color.Lerp(Color.red, Color.yellow, 0.5f);
	public Color AttackFourColor = Color.magenta;
	public Color AttackFiveColor = Color.grey;
	public Color HealingColor = Color.red;
	public Color NuclearColor = Color.cyan;

	//Ceremony blast properties
	public float CeremonyBlastMaxDelay;
	public int CeremonyMovesToBlasts;
	public int CeremonySecondsToBlasts;
	public int CeremonyTilesToBlasts;
	public int CeremonyWinBlasts;
	public int CeremonyBossBlasts;
	public int CeremonyHealthToBlasts;
	public float MatchPitchIncrement;
    public int BlockerClutterThreshold;
    public int BlockerRowClutterThreshold = 0;

    public Vector3 NukeCenterSmallScale = new Vector3(0.57f, 0.57f, 0f);
	public Vector3 NukeCenterLargeScale = new Vector3(0.86f, 0.86f, 0f);



	/// <summary>
	/// The attack speed reset
	/// </summary>
	private float _enemySpeed;
	public float InitialEnemySpeed { get { return _initialEnemySpeed; } }
	[SerializeField]
	private float _initialEnemySpeed;

	/// <summary>
	/// Distance at which the level starts, the player will take this long to walk to the first enemy
	/// </summary>
	[SerializeField]
	private float _levelIntroDistance;

	/// <summary>
	/// Separation distance between enemies
	/// </summary>
	[SerializeField]
    private float _enemySpawnDistance;

	/// <summary>
	/// Distance at which the enemies "stop", at this point, the player enters the "in combat" state
	/// </summary>
	[SerializeField]
	private float _enemyStopDistance;
	
	/// <summary>
	/// Null when no active group is placed; callers such as OnPredictedDamageChanged and
	/// InCombatEnter dereference it directly.
	/// </summary>
	public EnemyGroup ClosestEnemyGroup { get { return _enemyList.Count > 0 ? _enemyList[0] : null; } }
	public EnemyGroup ClosestDestroyedEnemyGroup { get { return _enemyDestroyedList.Count > 0 ? _enemyDestroyedList[_enemyDestroyedList.Count - 1] : null; } }
	public EnemyGroup FarthestDestroyedEnemyGroup { get { return _enemyDestroyedList.Count > 0 ? _enemyDestroyedList[0] : null; } }

    /// <summary>
    /// Null when PlayerLoader has no instance, so InCombat and the continue methods need a loaded
    /// player.
    /// </summary>
    public PcControl pcControl { get { return PlayerLoader.Inst != null ? PlayerLoader.Inst.pcControl : null; } }

	[SerializeField]
	private int _parTimeInSeconds;
	public int ParTime { get { return _parTimeInSeconds; } }

	[SerializeField]
	private bool _canWinLevel;
	public bool CanLoseLevel { get { return _canLoseLevel; } }

	[SerializeField]
	private bool _canLoseLevel;
	public bool CanWinLevel { get { return _canWinLevel; } }

	[SerializeField]
	private GameObject _creditsScreenPrefab;

	[SerializeField]
	private int _numObjectives;
	public int NumObjectives { get { return _numObjectives; } }

	public float EnemySpeed { get { return _enemySpeed; } set { _enemySpeed = value; } }


    //to be set in step 1 of combat, used in step 2
    private NpcControl _targetEnemy;
    public NpcControl TargetEnemy { get { return _targetEnemy; } set { _targetEnemy = value; } }



	private int _numEnemiesSpawned = 0;

    public bool InCombat {  get 
    {
        // True when the nearest active group's world x is at most _enemyStopDistance ahead of the
        // player, e.g. group at 12 and player at 5 with stop distance 8 gives 7 <= 8, so true.
        return ClosestEnemyGroup == null ? false : (ClosestEnemyGroup.transform.position.x - pcControl.transform.position.x <= _enemyStopDistance);    
    } }
	

	public float pauseBeforeEndLevel = 1f;

	void Awake()
	{
		// Assigned before anything else so the static accessor is valid for the rest of Awake.
		_inst = this;

		InstantiateNPCHealthBars();

		_hud = FindObjectOfType<HUD>();
		_resultsScreen = FindObjectOfType<ResultsScreen>();
		_continueScreen = FindObjectOfType<ContinueScreen>();
		_pauseScreen = FindObjectOfType<GamePausedScreen>();
		_retryPopup = FindObjectOfType<RetryPopup>();
		// The retry popup starts hidden; FindObjectOfType does not find inactive objects, so it
		// must be active in the scene when this runs.
		_retryPopup.gameObject.SetActive(false);

        _enemyList = new List<EnemyGroup>();
        _enemyDestroyedList = new List<EnemyGroup>();
        _enemyAvailableList = new List<EnemyGroup>();

        // NGUI sends input that no UI widget handles to this object, which is how OnClick below
        // gets called for taps on the world.
        UICamera.fallThrough = gameObject;
	}

    void InstantiateNPCHealthBars()
    {
        // Builds one health bar per enemy slot in a group, so the count follows
        // EnemyGroup.NUM_ENEMIES_PER_GROUP.
        NPCHuds = new List<NPCHud>();

        //spawn a bunch of healthbars
        for (int i = 0; i < EnemyGroup.NUM_ENEMIES_PER_GROUP; i++)
        {
            GameObject newHud = Instantiate(_npcHudPrefab, _npcHudRoot.transform.position, _npcHudRoot.transform.rotation) as GameObject;
            newHud.name = "NPCHealthBar" + i;

            // Parenting happens after instantiation, so scale and local position are reset
            // afterwards to sit exactly on the root.
            newHud.transform.parent = _npcHudRoot;
            newHud.transform.localScale = Vector3.one;
            newHud.transform.localPosition = Vector3.zero;

            NPCHuds.Add(newHud.GetComponent<NPCHud>());
        }
    }

    void Start()
    {
        // Hooks the level's state-machine phases and the board's damage predictions to the
        // handlers further down.
        GameFSM.Inst.IntroEnter += IntroEnter;
        GameFSM.Inst.TravelingUpdate += TravelingUpdate;
        GameFSM.Inst.InCombatEnter += InCombatEnter;

        GameBoard.Inst.PredictedDamageChanged += OnPredictedDamageChanged;
        GameBoard.Inst.PredictedNukeChanged += OnPredictedNukeChanged;
    }

    void OnPredictedNukeChanged(int predictedNuke)
    {
        _hud.UpdatePredictedNuclear(predictedNuke);
    }

    void OnPredictedDamageChanged(int predictedDamage, int predictedSplash)
    {
        // Forwards the board's predicted damage to the nearest active group only.
        ClosestEnemyGroup.OnPredictedDamageChanged(predictedDamage, predictedSplash);
    }

    void OnClick()
    {
        //check enemy hit tests
        if (!InCombat)
            return;

        if (!GameBoard.Inst.CanMatch)
            return;

        Ray rayToScreen = GameCamera.Inst.MainCamera.ScreenPointToRay(Input.mousePosition);

        RaycastHit hit = new RaycastHit();

        if (Physics.Raycast(rayToScreen, out hit))
        {
            // The hit collider is expected on a child of the enemy object, so the NpcControl is
            // read from the collider's parent.
            NpcControl enemyHit = hit.collider.gameObject.transform.parent.GetComponent<NpcControl>();

            // Only enemies in the nearest group can become the target that combat uses.
            if (enemyHit.ParentGroup == ClosestEnemyGroup)
            {
                _targetEnemy = enemyHit;

                ClosestEnemyGroup.ShowEnemyHealthBar(_targetEnemy);
            }
        }
    }

	public CitySettings GetCitySettings()
	{
		return _backgroundGroup.GetCitySettings();
	}

	public void SetupLevel()
	{
        _backgroundGroup.InitializeBackground();

        _randomizeEnemies = GameMgr.Inst.RandomizeEnemies;
        
        // Destroyed groups are placed first because the first active group positions itself after
        // the last destroyed one.
        for (int i = 0; i < _maxDestroyedEnemies; i++)
        {
            SpawnEnemyGroup(true);
        }

        if (!_randomizeEnemies)
        {
            // Without randomizing, the objective count is simply the number of enemy prefabs; with
            // randomizing it comes from GameMgr unless the shell was skipped, and otherwise keeps
            // its serialized value.
            _numObjectives = _enemyPrefabs.Length;
        }
        else if (GameMgr.Inst && !SetupController.Inst.SkippedShell)
        {
            _numObjectives = GameMgr.Inst.NumObjectives;
        }

        // The counter is reset here so that only active spawns count toward _numObjectives; groups
        // spawned past that count are placed without ResetEnemies.
        _numEnemiesSpawned = 0;
        for (int i = 0; i < _maxActiveEnemies; i++)
        {
            SpawnEnemyGroup(false);
        }

        _enemySpeed = _initialEnemySpeed;

        if (GameMgr.Inst.PlayingCredits)
        {
            SetupCreditsScreen();
        }
        else
        {
            _hud.Initialize();
        }

		_resultsScreen.TransitionOut();
        _continueScreen.TransitionOut();
		_pauseScreen.TransitionOut();

		// Screens are hidden and the state machine advanced only after all groups, speed and HUD
		// are set up.
		GameFSM.Inst.SetTransition(Transition.FinishLoad);
		GameMgr.Inst.LevelEnd = false;
	}

	public IEnumerator PreloadAudio()
	{
		yield return StartCoroutine(GameBoard.Inst.GetComponent<SoundPreloader>().PreloadSounds());
	}

	void SetupCreditsScreen()
	{
		GameObject creditsScreen = Instantiate(_creditsScreenPrefab);
		CreditsScreen screen = creditsScreen.GetComponent<CreditsScreen>();

        // The credits screen is put under the fixed 2D UI anchor and the HUD is hidden, so the
        // regular HUD is not initialized in that mode.
        screen.transform.parent = GameObject.Find("UI Root (2D)/Camera/Anchor").transform;
        screen.transform.localPosition = Vector3.zero;
        screen.transform.localScale = Vector3.one;

        _hud.gameObject.SetActive(false);

		screen.TransitionIn();
	}

    /// <summary>
    /// Called from GameLoader's LoadSceneObjectsAsync, once every group is in the available pool
    /// </summary>
	public void GenerateEnemyList()
	{
		// When the serialized random flag is set, no order is planned and SpawnEnemyGroup draws
		// randomly instead.
		if (_randomizeEnemies) return;

		_nextEnemyList = new List<EnemyGroup>();
        
        //Enemies are randomized in GameMgr
        if (GameMgr.Inst.RandomizeEnemies)
        {
            // Replays the whole level's spawning in advance using the same moves as
            // CycleEnemySpawns and records each pick in _nextEnemyList. With 2 destroyed, 4 active
            // and 10 objectives, the list gets 2 + 4 + (10 + 2 - 6) = 12 entries.
            int enemyIndex = 0;
            for (int i = 0; i < _maxDestroyedEnemies; i++)
            {
                _nextEnemyList.Add(GetRandomAvailableEnemy());
                _enemyDestroyedList.Add(_nextEnemyList[enemyIndex++]);
            }

            for (int i = 0; i < _maxActiveEnemies; i++)
            {
                _nextEnemyList.Add(GetRandomAvailableEnemy());
                _enemyList.Add(_nextEnemyList[enemyIndex++]);
            }

            for (int i = _maxDestroyedEnemies + _maxActiveEnemies; i < GameMgr.Inst.NumObjectives + _maxDestroyedEnemies; i++)
            {
                // Each simulated cycle returns the farthest destroyed group to the pool before
                // drawing, so a group can appear more than once in the planned order.
                _enemyAvailableList.Add(FarthestDestroyedEnemyGroup);
                _enemyDestroyedList.Remove(FarthestDestroyedEnemyGroup);
                _enemyDestroyedList.Add(ClosestEnemyGroup);
                _enemyList.Remove(ClosestEnemyGroup);
                _nextEnemyList.Add(GetRandomAvailableEnemy());

                _enemyList.Add(_nextEnemyList[enemyIndex++]);
            }

            // The replay only records the order; every group goes back to the pool and both lists
            // are emptied so real spawning starts from scratch.
            _enemyAvailableList.AddRange(_enemyList);
            _enemyAvailableList.AddRange(_enemyDestroyedList);

            _enemyList.Clear();
            _enemyDestroyedList.Clear();
        }
        else
        {
            //not randomized, enemies are based off of number of prefabs, starting with last N enemies to load them in the same order
            for (int i = _enemyAvailableList.Count - _maxDestroyedEnemies; i < _enemyAvailableList.Count; i++)
            {
                _nextEnemyList.Add(_enemyAvailableList[i]);
            }

            foreach (var enemy in _enemyAvailableList)
            {
                _nextEnemyList.Add(enemy);
            }
        }
	}

	private EnemyGroup GetRandomAvailableEnemy()
	{
		//random weighted enemy selection
		int totalWeight = 0;
		// Weighted draw: a roll in [0, total) lands in the group whose cumulative SpawnChance
		// range contains it. The pool needs at least one group.
		for (int i = 0; i < _enemyAvailableList.Count; i++)
		{
			totalWeight += _enemyAvailableList[i].SpawnInfo.SpawnChance;
		}

		int roll = Random.Range(0, totalWeight);
		int currentWeight = 0;
		int index;
		// The loop stops one short of the end, so any roll not matched earlier picks the last
		// group. With weights 3,1,2: rolls 0-2 give index 0, 3 gives index 1, and 4-5 give index
		// 2.
		for (index = 0; index < _enemyAvailableList.Count - 1; index++)
		{
			currentWeight += _enemyAvailableList[index].SpawnInfo.SpawnChance;
			if (roll < currentWeight)
			{
				break;
			}
		}

		EnemyGroup enemy = _enemyAvailableList[index];
		// The chosen group leaves the pool, so it cannot be drawn again until it is recycled.
		_enemyAvailableList.RemoveAt(index);

		return enemy;
	}

	private void SpawnEnemyGroup(bool start_destroyed = false)
	{
		EnemyGroup enemyGroup = null;

		if (_randomizeEnemies)
		{
			enemyGroup = GetRandomAvailableEnemy();
		}
		else if (_nextEnemyList.Count > 0)
		{
			enemyGroup = _nextEnemyList[0];
			_nextEnemyList.RemoveAt(0);
		}
		else
		{
			// Fallback when the plan is exhausted: the pool's first group is used without removing
			// it from the list here.
			enemyGroup = _enemyAvailableList[0];
		}

		// Reparenting and zeroing the local position takes y and z from the group container; only
		// x is then set below.
		enemyGroup.gameObject.transform.parent = _enemyGroups.transform;
		enemyGroup.gameObject.transform.localPosition = Vector3.zero;
		Vector3 groupPosition = enemyGroup.gameObject.transform.position;

		if (start_destroyed)
		{
			if (_enemyDestroyedList.Count == 0)
			{
				// The first destroyed group sits past the intro walk, the stop distance and one
				// spacing. With intro 10, stop 5 and spacing 8 it sits at x 23, the next at 31,
				// and active groups continue at 39, 47 and so on.
				groupPosition.x = _levelIntroDistance + _enemyStopDistance + _enemySpawnDistance; 
				enemyGroup.Vignette.DemolishTile();
			}
			else
			{
				groupPosition.x = _enemyDestroyedList[_enemyDestroyedList.Count - 1].transform.position.x + _enemySpawnDistance;
			}

			enemyGroup.ResetVignette();

			if(_randomizeEnemies || _numEnemiesSpawned < _numObjectives)
			{
				enemyGroup.ResetEnemies();
			}
			// Groups that start behind the player have their enemies hidden and do not count as
			// spawned objectives.
			enemyGroup.HideEnemies();
			_enemyDestroyedList.Add(enemyGroup);
			_enemyAvailableList.Remove(enemyGroup);
		}
		else
		{
			if (_enemyList.Count == 0)
			{
				// With no active groups yet, the first active group chains off the most recent
				// destroyed group.
				groupPosition.x = _enemyDestroyedList[_enemyDestroyedList.Count - 1].transform.position.x + _enemySpawnDistance;
			}
			else
			{
				groupPosition.x = _enemyList[_enemyList.Count - 1].transform.position.x + _enemySpawnDistance;
			}

			enemyGroup.ResetVignette();

			if (_randomizeEnemies || _numEnemiesSpawned < _numObjectives)
			{
				enemyGroup.ResetEnemies();
			}
			_enemyList.Add(enemyGroup);
			_enemyAvailableList.Remove(enemyGroup);

			_numEnemiesSpawned++;
		}

		enemyGroup.gameObject.transform.position = groupPosition;
	}

	public void CycleEnemySpawns()
	{
		// The farthest group is read through the property each time, so it is added to the pool
		// before being removed from the destroyed list; reversing the order would move a different
		// group. The same holds for the closest group below.
		FarthestDestroyedEnemyGroup.gameObject.transform.parent = _purgatory.transform;
		FarthestDestroyedEnemyGroup.gameObject.transform.localPosition = Vector3.zero;
		_enemyAvailableList.Add(FarthestDestroyedEnemyGroup);
		_enemyDestroyedList.Remove(FarthestDestroyedEnemyGroup);
        _enemyDestroyedList.Add(ClosestEnemyGroup);
        _enemyList.Remove(ClosestEnemyGroup);

		// One new active group replaces the one that moved behind, keeping the active count
		// constant.
		SpawnEnemyGroup();
	}

    /// <summary>
    /// should be called whenever (objective) enemy group is destroyed in combat, not called for buildings
    /// </summary>
	public void CompleteObjective(bool bossVignette)
	{
        ObjectiveMgr.Inst.AddCompletedObjective(bossVignette);

        // Equality means boss blasts are added once, on the call that reaches the required count.
        if (ObjectiveMgr.Inst.ObjectivesCompleted == GameMgr.Inst.NumObjectives)
		{
			GameBoard.Inst.AddBossBlasts();
		}
    }

    public void ResumeLevel(Defines.ContinueBonuses bonus)
    {
        // GivePlayerContinueStats reads GameMgr.Inst.LevelResult to pick the main stat, so it runs
        // before the result is changed to Incomplete.
        GivePlayerContinueStats(bonus);
        ObjectiveMgr.Inst.ResetObjectiveParameters();
        GameMgr.Inst.SetGameResult(Defines.LevelResultEnum.Incomplete);
        GameMgr.Inst.LevelEnd = false;
    }

    private void GivePlayerContinueStats(Defines.ContinueBonuses bonus)
    {
        GivePlayerMainContinueStat();
        GivePlayerBonusContinueStat(bonus);
    }

    private void GivePlayerMainContinueStat()
    {
        // The main continue stat answers the cause of failure: extra moves for no moves, extra
        // time for no time, and restored health in every other case.
        switch (GameMgr.Inst.LevelResult)
        {
            case Defines.LevelResultEnum.NoMoves:
                ObjectiveMgr.Inst.AddMoveBonus(PlayerProfile.Inst.MovesContMainQuantity);
                break;
            case Defines.LevelResultEnum.NoTime:
                ObjectiveMgr.Inst.AddTimeBonus(PlayerProfile.Inst.TimeContMainQuantity);
                break;
            default:
                // The profile stores a percentage, converted to a 0-1 fraction, e.g. 50 becomes
                // 0.5.
                pcControl.SetHealthAtContinue(PlayerProfile.Inst.HealthContMainPercentage / 100.0f);
                break;
        }
    }

    private void GivePlayerBonusContinueStat(Defines.ContinueBonuses bonus)
    {
        // The bonus is given on top of the main stat. The item bonuses go into inventory and
        // refresh the HUD boost buttons.
        switch (bonus)
        {
            case Defines.ContinueBonuses.Health:
                //give health
                pcControl.SetHealthAtContinue(PlayerProfile.Inst.HealthContBonusPercentage / 100.0f);
                break;
            case Defines.ContinueBonuses.AtomicPower:
                //give nukes
                GameMgr.Inst.AddNuclear(PlayerProfile.Inst.NukeContBonusQuantity);
                break;
            case Defines.ContinueBonuses.MoreTime:
                //give time
                ObjectiveMgr.Inst.AddTimeBonus(PlayerProfile.Inst.TimeContBonusQuantity);
                break;
            case Defines.ContinueBonuses.MoreMoves:
                //give moves
                ObjectiveMgr.Inst.AddMoveBonus(PlayerProfile.Inst.MovesContBonusQuantity);
                break;
            case Defines.ContinueBonuses.FreeBlast:
                PlayerProfile.Inst.AddInventory(Defines.InventoryItem.FreeBlast,1);
                Inst.Hud.UpdateBoostButtons();
                break;
            case Defines.ContinueBonuses.FullAtomic:
                PlayerProfile.Inst.AddInventory(Defines.InventoryItem.FullAtomic,1);
                Inst.Hud.UpdateBoostButtons();
                break;
            case Defines.ContinueBonuses.Stun:
                PlayerProfile.Inst.AddInventory(Defines.InventoryItem.StunRoar,1);
                Inst.Hud.UpdateBoostButtons();
                break;
        }
    }

    public void PauseGame(bool pause)
    {
        if (pause)
        {
            GameBoard.Inst.ClearEffectsAtPause();
            // Zero time scale freezes time-scaled updates while the camera's Blur component is
            // turned on.
            Time.timeScale = 0;
            (GameCamera.Inst.MainCamera.GetComponent("Blur") as Behaviour).enabled = true;

            // While the tutorial override is set, the board and HUD stay as they are during pause.
            if (!TutorialScreen.TutOverrideBoardDisable)
            {
                Hud.TransitionOut();
                panel.SetActive(false);
                puzzle.GetComponent<UIPanel>().alpha = 0;
                TutorialScreen.ShowScreen(false);
            }
        }
        else
        {
            Time.timeScale = 1;
            (GameCamera.Inst.MainCamera.GetComponent("Blur") as Behaviour).enabled = false;

            //if reading credits, things are handled in CreditsScreen, check there
            if (!GameMgr.Inst.PlayingCredits) 
            {
                if (ObjectiveMgr.Inst.CanContinue && !TutorialScreen.TutOverrideBoardDisable)
                {
                    Hud.TransitionIn();
                    panel.SetActive(true);
                    puzzle.GetComponent<UIPanel>().alpha = 1;
                    TutorialScreen.ShowScreen(true);
                }
            }  
        }
    }

    public void HideBoard(bool active)
    {
        // Passing true hides the HUD and board; false shows them again.
        if (active)
        {
            Hud.TransitionOut();
            panel.SetActive(false);
            puzzle.GetComponent<UIPanel>().alpha = 0;
        }
        else
        {
            Hud.TransitionIn();
            panel.SetActive(true);
            puzzle.GetComponent<UIPanel>().alpha = 1;
        }
    }

    #region state callbacks
    private void IntroEnter()
    {
        StartCoroutine(GameCamera.Inst.StartIntroCameraAnim());
    }

	private void TravelingUpdate()
	{
        // While the player walks, the whole enemy container moves left, e.g. speed 4 at 0.02 s per
        // frame moves it 0.08 units, and the background follows.
        if (pcControl.IsWalking)
        {
            Vector3 groupsPosition = _enemyGroups.transform.position;
            groupsPosition.x -= _enemySpeed * Time.deltaTime;
            _enemyGroups.transform.position = groupsPosition;
            _backgroundGroup.UpdatePosition();
        }

        if (InCombat)
	    {
            // A group reached with no enemies left is not fought; cycling moves it behind and the
            // next group becomes the closest.
            if (ClosestEnemyGroup.GetEnemiesRemaining() > 0)
            {
                GameFSM.Inst.SetTransition(Transition.EnterCombat);
            }
            else
            {
                CycleEnemySpawns();
            }
	    }
	}

	private void InCombatEnter()
	{
		// The nearest group starts combat before the combat machine hands the first turn to the
		// player.
		ClosestEnemyGroup.EnterCombat();
        CombatFSM.Inst.SetTransition(Transition.StartPlayerTurn);
	}
    #endregion
}
