/*
 * Runs one city's level map screen as a GUI panel. InitializeMap loads the city definition from a
 * JSON resource, and InitializeLevelNodes then fits the level list to the scene's node transforms
 * and finds the player's current level and next boss. It binds a small pool of LevelNode widgets
 * to a sliding window of levels, where level L always sits in slot L % MinVisibleNodes. After a
 * first win, a gate unlock or a debug button, DoLevelProgression animates the portrait and nodes,
 * saves the profile and may chain into a gate unlock or return to the world map. While any scroll
 * or animation runs, input is blocked through CityManager.AllowInput, and the coroutines set it
 * back when they finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NewCityMapPanel : GUIPanel
{
    #region Member Variables
    /// <summary>
    /// Scale of the current-level button at the bottom edge of the visible band; Update subtracts
    /// up to 1.0 from it as the button rises.
    /// </summary>
    private const float BOTTOM_SCALE_CURR_LEVEL = 1.5f;
    private const float TOP_SCALE_CURR_LEVEL = 0.5f;

    public const int CHALLENGE_NODE_MESH_INDEX = 7;


    public string CityName = string.Empty;  // the name of the city in the map manager
    /// <summary>
    /// Set only for "tokyo" and "sanfrancisco"; any other city keeps whatever key was set before.
    /// It is passed to the unlock-gate prompt.
    /// </summary>
    private string cityLocKey = string.Empty;

    /// <summary>
    /// Shown only in debug builds; see Start.
    /// </summary>
    [SerializeField]
    private GameObject LevelProgress_Debug;
    /// <summary>
    /// The prefab instance itself becomes node slot 0 in Start, and every other slot and the
    /// challenge node are cloned from it.
    /// </summary>
    [SerializeField]
    private LevelNode LevelNodePrefab;
    
	/// <summary>
	/// Parent for all level node widgets; each one gets a unit local scale after being reparented
	/// here.
	/// </summary>
	[SerializeField]
	private GameObject MapNodeAnchor;
	/// <summary>
	/// Widget that follows the current level's position; Update rescales it by height, and
	/// SetCurrentLevelButton shows or hides it.
	/// </summary>
	[SerializeField]
	private UIFollowTarget CurrentFollowTarget;

    /// <summary>
    /// Kept active exactly while UpdateChallengeNode shows the challenge node.
    /// </summary>
    [SerializeField] private GameObject ChallengeCenterButton;

    /// <summary>
    /// Tween that moves the portrait to its new node. It is completed before a new tween starts, so
    /// an interrupted move snaps to its end first.
    /// </summary>
    private Holoville.HOTween.Tweener _facebookImageTweener;

    /// <summary>
    /// Reparented under the LevelNode of the current level by UpdatePlayerPortrait, and detached
    /// again in Reset.
    /// </summary>
    [SerializeField]
    private GameObject _playerPortrait;
    [SerializeField]
    private UITexture _playerPortraitTexture;
    public GameObject PlayerPortrait { get { return _playerPortrait; } }

    /// <summary>
    /// Name of the player the map was last built for. InitializeMap rebuilds when the profile's
    /// name differs.
    /// </summary>
    public string PlayerName = string.Empty;

    /// <summary>
    /// Gate level name that UnlockGate progresses; each caller sets it before calling UnlockGate.
    /// </summary>
    private string CurrentGate = string.Empty; 
    /// <summary>
    /// Maps a level name to the friends whose next level is that one; rebuilt by
    /// PopulateFriendProgress.
    /// </summary>
    public Dictionary<string, List<WSAppUser> > FriendProgress;

    [HideInInspector]
	public CityMap3d CityManager;
    [HideInInspector]
	public CityMapDef CurrentCity;
    /// <summary>
    /// Slot i is paired with CityManager transform i, so a level's slot is its index modulo
    /// MinVisibleNodes.
    /// </summary>
    private List<LevelNode> CurrentNodes;  // the list of curently visible level nodes
    /// <summary>
    /// Created once by InitializeLevelNodes and kept across Reset; before the first build it is
    /// null.
    /// </summary>
    private LevelNode ChallengeNode;
    /// <summary>
    /// Cleared by the first InitializeLevelNodes that runs while GameMgr.Inst.Level is set.
    /// </summary>
    private bool CenterLastLevel = true; // we want to center only the first time

	/// <summary>
	/// Can be -1 when the last played level isn't found, or LevelList.Length once the city is
	/// finished (see LocateCurrentLevel).
	/// </summary>
	private int currentLevelIndex;  		// the absolute position of the current level in the city
    /// <summary>
    /// Stays -1 until LEVEL003 has a score, or when no boss lies at or after the current level.
    /// </summary>
    private int nextBossLevelIndex;         // the absolute position of the next boss level in the city


    /// <summary>
    /// Seconds to wait after the city's last level is scored before leaving for the world map.
    /// </summary>
    [SerializeField] private float VictorySequenceDelay;
    #endregion

    public override void Start()
    {
        // Shows the debug progress object in debug builds and hides it otherwise.
        if (Debug.isDebugBuild)
        {
            LevelProgress_Debug.SetActive(true);
        }
        else
        {
            LevelProgress_Debug.SetActive(false);
        }

        FriendProgress = new Dictionary<string, List<WSAppUser> >();
        
        // CityMap3d is found through the object named "CityMapCamera"; every map, camera and input
        // call in this panel goes through it.
        CityManager = GameObject.Find("CityMapCamera").GetComponent<CityMap3d>();
        CurrentNodes = new List<LevelNode>();
        // The prefab instance is reused as slot 0, and InitializeLevelNodes grows the list from
        // here up to MinVisibleNodes.
        CurrentNodes.Add(LevelNodePrefab);
		
		LevelNodePrefab.transform.parent = MapNodeAnchor.transform;
		LevelNodePrefab.transform.localScale = Vector3.one;
		LevelNodePrefab.MyNodeIndex = 0;

        // The 3D map stays inactive until TransitionIn.
        CityManager.ActivateSelf(false);

        CurrentFollowTarget.gameCamera = CityManager.camera;

        if (ChallengeMgr.Inst != null)
        {
            // Removed again in OnDestroy.
            ChallengeMgr.Inst.OnChallengeDataUpdate += UpdateChallengeNode;
        }
		
		base.Start();
    }

    void OnDestroy()
    {
        if (ChallengeMgr.Inst != null)
        {
            ChallengeMgr.Inst.OnChallengeDataUpdate -= UpdateChallengeNode;
        }
    }

    /// <summary>
    /// Shows the challenge node only when a challenge is available and the active challenge node
    /// belongs to this city; otherwise hides it.
    /// </summary>
    public void UpdateChallengeNode()
    {
        ChallengeNodeData data = ChallengeMgr.Inst.GetActiveChallengeNode();

        if (ChallengeMgr.Inst.IsChallengeAvailable()
            && data != null
            && data.CityName == CityName)
        {
            ChallengeNode.gameObject.SetActive(true);
            ChallengeNode.BindTo(ChallengeMgr.Inst.GetActiveChallenge());
            ChallengeCenterButton.SetActive(true);
        }
        else
        {
            DisableChallengeNode();
        }
    }

    /// <summary>
    /// The center button is hidden even before the challenge node has been created.
    /// </summary>
    private void DisableChallengeNode()
    {
        ChallengeCenterButton.SetActive(false);
        if (ChallengeNode != null)
        {
            CityManager.ActivateChallengeNode(false, Vector3.zero);
            ChallengeNode.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Clearing CityName makes the next InitializeMap reload the city whatever name it gets. Called
	/// from TransitionOut.
	/// </summary>
	public void Reset()
	{
		CityName = string.Empty;
        CityManager.Reset();
        _playerPortraitTexture.mainTexture = null;
        _playerPortrait.transform.parent = null;
        PlayerPortrait.SetActive(false);
        FriendProgress.Clear();
        foreach (LevelNode Node in CurrentNodes)
        {
            Node.Reset();
        }

        if (ChallengeNode != null)
        {
            ChallengeNode.Reset();
        }
	}

	/// <summary>
	/// Rebuilds the map only when forced, when the city changes or when the profile's player
	/// changes. It always ends with TransitionIn, so calling it again for the same city just
	/// re-enters the panel.
	/// </summary>
	public void InitializeMap(string cityName, bool forceLoad = false)
	{
        if (forceLoad || CityName != cityName || PlayerName != PlayerProfile.Inst.PlayerName)
		{
			
			// Reads the city definition from Resources at "Levels/Cities/<cityName>" and
			// deserializes it with LitJson.
			TextAsset _mapDef = (TextAsset)Resources.Load("Levels/Cities/" + cityName, typeof(TextAsset));
			
			CurrentCity = LitJson.JsonMapper.ToObject<CityMapDef>(_mapDef.text);
			CityName = cityName;
            switch (CityName)
            {
                case "tokyo":
                    cityLocKey = "city_tokyo";
                    break;
                case "sanfrancisco":
                    cityLocKey = "city_sanfrancisco";
                    break;
                default:
                    break;
            }
            PlayerName = PlayerProfile.Inst.PlayerName;
            InitializeLevelNodes();
		}

        // Show upgrade menu tutorial if appropriate
        if (PlayerProfile.Inst.CurrentMonsterPerks > 0 && !PlayerProfile.Inst.PlayerHasFTUKey("upgdBtn"))
        {
            // The "upgdBtn" key makes this tutorial show only once per profile.
            TutorialScreen.ActivateTutorial("UpgradeMenu");
            PlayerProfile.Inst.AddFTUKey("upgdBtn");
        }

		TransitionIn();
	}

	/// <summary>
	/// Subscribes to friend data (TransitionOut unsubscribes), turns on the map and node follow
	/// widgets, and then decides on the muto reveal, a gate unlock and the challenge node.
	/// </summary>
	public override void TransitionIn()
	{
        WSApp.Inst.GetFriendDataEvent += GetFriendDataCallback;
        CityManager.ActivateSelf(true);

        foreach (LevelNode Node in CurrentNodes)
        {
            Node.ActivateUIFollow(true);
        }

        ChallengeNode.ActivateUIFollow(true);
		base.TransitionIn();

        
        // Entering any city other than tokyo at its first level plays the muto reveal.
        if (CityName != "tokyo" && currentLevelIndex == 0)
        {
            StartCoroutine(PerformNewMutoReveal());
        }

        // Unlock the gate
        if (GameMgr.Inst.LevelResult != Defines.LevelResultEnum.Win || GameMgr.Inst.PreviousScore > 0)
        {
            // A win on a level with no earlier score is skipped here, because GameLevelHasEnded
            // starts DoLevelProgression for that case and that coroutine ends by calling
            // CheckForGateProgression.
            CheckForGateProgression();
        }

        UpdateChallengeNode();
	}

    /// <summary>
    /// Blocks map input for the length of the muto animation from the current level to the next
    /// boss, passing -1 as the third argument.
    /// </summary>
    private IEnumerator PerformNewMutoReveal()
    {
        CityManager.AllowInput = false;
        yield return StartCoroutine(CityManager.DoMutoAnimation(currentLevelIndex, nextBossLevelIndex, -1));
        CityManager.AllowInput = true;
    }

	public override void TransitionOut()
	{
		// Reset runs before base.TransitionOut, so the map state is cleared while the panel
		// leaves.
		Reset();

        WSApp.Inst.GetFriendDataEvent -= GetFriendDataCallback;
		base.TransitionOut();
	}

	public override void TransitionComplete()
	{
		// On the -1 direction, follow widgets and the 3D map are turned off once the transition
		// has finished.
		if(_transitionDir == -1)
		{
			foreach(LevelNode Node in CurrentNodes)
			{
                Node.ActivateUIFollow(false);
			}

            if (ChallengeNode != null)
            {
                ChallengeNode.ActivateUIFollow(false);
            }

            CityManager.ActivateSelf(false);
        }
		
		base.TransitionComplete();
	}

    protected override void OnBackButton()
    {
        // An open overlay or a running tutorial keeps the panel in place.
        if (ShellManager.Inst.OverlayPanelActive || TutorialScreen.TutorialActive)
        {
            // Don't back out if an overlay screen is displayed
            // Or if the tutorial is running
            return;
        }

        TransitionOut();
        // Back always leads to the WorldMap panel.
        ShellManager.Inst.getPanel("WorldMap").TransitionIn();
    }

    void Update()
    {
        // Rescales the current-level button by its height inside a band of Defines.AR32.y centered
        // on zero. distance runs from 0 at the bottom to 1 at the top, and scale = 1.5 - distance.
        // At y = -range the scale is 1.5, at y = 0 it is 1.0 and near +range it nears 0.5. Outside
        // the band the last scale is kept.
        if (CurrentFollowTarget.gameObject.activeSelf)
        {
            float range = Defines.AR32.y / 2;
            
            if (Mathf.Abs(CurrentFollowTarget.transform.localPosition.y) < range)
            {
                float distance = CurrentFollowTarget.transform.localPosition.y + range;
                distance /= Defines.AR32.y;
                
                float scale = BOTTOM_SCALE_CURR_LEVEL + distance * -1.0f;
                CurrentFollowTarget.transform.localScale = Vector3.one * scale;
            }    
        }

        if (ChallengeMgr.Inst != null && ChallengeMgr.Inst.IsChallengeAvailable() && ChallengeNode != null)
        {
            // Refreshes the challenge timer every frame while a challenge is available.
            ChallengeNode.UpdateChallengeTimerAsync();
        }
    }

	public override void ButtonClicked(GUIButton button)
	{

        // Every button is ignored while a scroll or progression animation holds input.
        if (!CityManager.AllowInput)
        {
            return;
        }

		switch (button.name)
		{
		case "LevelBtn":
            AudioController.Play ("sfx_ui_button_confirm");
            // The level button sits four transforms below its LevelNode.
            LevelNode LevelNode = button.transform.parent.parent.parent.parent.GetComponent<LevelNode>();
            if (LevelNode.IsGate())
            {
                // Check for gate
                if (LevelNode.CurrentAccessibility == Defines.CityNodeType.CurrentLevel)
                {
                    CurrentGate = LevelNode.LevelName;
                    // Gate names carry their number after the 4-char "GATE" prefix. "GATE05" gives
                    // zone 6. If CityGate is "GATE02", 6 - (1 + 2) leaves zone 3. A non-numeric
                    // suffix makes int.Parse throw.
                    int zoneNumber = int.Parse(LevelNode.LevelName.Substring(4)) + 1;
                    // The gate must have an entry in GateLevelReqs, or the dictionary indexer
                    // throws KeyNotFoundException.
                    int neededStars = PlayerProfile.Inst.GetRemainingStars(CurrentCity.GateLevelReqs[LevelNode.LevelName]);
                    
                    if (CurrentCity.CityGate != string.Empty && LevelIsGate(CurrentCity.CityGate))
                    {
                        // Only the two characters after "GATE" are read from CityGate.
                        zoneNumber -= 1 + int.Parse(CurrentCity.CityGate.Substring(4,2));
                    }

                    ((UnlockGateScreen)CommonScreensMgr.Inst.getPanel("UnlockGateScreen")).PromptUnlockLevels(cityLocKey, zoneNumber, neededStars, UnlockGateCallback);
                }
            }
            else if (LevelNode.CurrentAccessibility == Defines.CityNodeType.Beaten
                || LevelNode.CurrentAccessibility == Defines.CityNodeType.CurrentLevel)
            {
                // Level can be selected
                ((PreGameScreen)CommonScreensMgr.Inst.getPanel("PreGameScreen")).Setup(LevelNode.LevelName, LevelNode.CurrentStars,CityName);
            }
			break;
		case "CurrentLevelBtn": // Just like you'd press any button in any other page >.>
            AudioController.Play ("sfx_ui_button_confirm");
            // Requires currentLevelIndex to lie within LevelList; the same gate and zone rules as
            // LevelBtn apply.
            string CurrentLevelName = CurrentCity.LevelList[currentLevelIndex];
            if (LevelIsGate(CurrentLevelName))
            {
                // Check for gate
                CurrentGate = CurrentLevelName;
                int zoneNumber = int.Parse(CurrentLevelName.Substring(4)) + 1;
                int neededStars = PlayerProfile.Inst.GetRemainingStars(CurrentCity.GateLevelReqs[CurrentLevelName]);

                if (CurrentCity.CityGate != string.Empty && LevelIsGate(CurrentCity.CityGate))
                {
                    zoneNumber -= 1 + int.Parse(CurrentCity.CityGate.Substring(4, 2));
                }

                ((UnlockGateScreen)CommonScreensMgr.Inst.getPanel("UnlockGateScreen")).PromptUnlockLevels(cityLocKey, zoneNumber, neededStars, UnlockGateCallback);
            }
            else
            {
                // Go straight to pregame for level
                ((PreGameScreen)CommonScreensMgr.Inst.getPanel("PreGameScreen")).Setup(CurrentLevelName, 0, CityName);
            }
			break;

        case "ToggleFlyoutBtn":
            AudioController.Play ("sfx_ui_button_confirm");
            // The flyout toggle sits two transforms below its LevelNode.
            LevelNode toggledLevelNode = button.transform.parent.parent.GetComponent<LevelNode>();
            toggledLevelNode.SetFlyoutState(!toggledLevelNode.FlyoutIsOpen);
			break;

        case "ChallengeCenterBtn":
            StartCoroutine(CenterOnChallengeLevel());
            break;

        // Debug shortcut that completes the current entry. A gate is unlocked; a level gets its
        // third-star goal score as max score and then runs on-map progression.
        case "DebugLvlBtn":
            if (currentLevelIndex >= 0)
            {
                if (CurrentCity.LevelList[currentLevelIndex].Contains("GATE"))
                {
                    CurrentGate = CurrentCity.LevelList[currentLevelIndex];
                    UnlockGate();
                }
                else
                {
                    PlayerProfile.Inst.SetLevelMaxScore(CurrentCity.LevelList[currentLevelIndex], GameMgr.Inst.LoadLevelDef(CurrentCity.LevelList[currentLevelIndex]).ThirdStarGoalScore);
                    StartCoroutine(DoLevelProgression(CurrentCity.LevelList[currentLevelIndex], true));
                }
            }
            break;
        // Debug step back. If the previous entry is a gate, the gate is removed and the score of
        // the level before it is cleared as well. Example: at index 5 with LevelList[4] =
        // "GATE01", GATE01 is removed and the score of index 3 is cleared. The forced reload then
        // works out the current level again from the profile.
        case "DebugLvlBackBtn":
            if (currentLevelIndex > 0)
            {
                currentLevelIndex--;
                if (CurrentCity.LevelList[currentLevelIndex].Contains("GATE"))
                {
                    PlayerProfile.Inst.RemoveGate(CurrentCity.LevelList[currentLevelIndex]);
                    currentLevelIndex--;
                    PlayerProfile.Inst.RemoveLevelScore(CurrentCity.LevelList[currentLevelIndex]);
                }
                else
                {
                    PlayerProfile.Inst.RemoveLevelScore(CurrentCity.LevelList[currentLevelIndex]);
                }

                InitializeMap(CityName, true);
                PlayerProfile.Inst.SaveLocalProfile();
            }
            break;
		}
	}

    #region Move & Center

    /// <summary>
    /// Scrolls the map by amount indicated by the Unity drag event.
    /// </summary>
    /// <param name="delta">The Unity drag event delta amount.  Inverted internally.</param>
	public override void OnDrag(Vector2 delta)
	{
        // Dragging is passed straight to CityManager.
        CityManager.OnDrag(delta);
	}

	public override void ButtonPressed(GUIButton button, bool isDown)
	{
		// Press state is passed to CityManager for every button, whatever its name.
		CityManager.OnPress(isDown);
	}

	/// <summary>
	/// Called when the GUISystem recognizes two consecutive clicks on the touch pad at the same
	/// location within a certain time period.
	/// </summary>
	public void OnDoubleClick()
	{
        // Centering needs free input and a current level inside the list, so a finished city
        // (index == Length) or -1 is ignored.
        if (!CityManager.AllowInput)
        {
            return;
        }

		if (currentLevelIndex >= 0 && currentLevelIndex < CurrentCity.LevelList.Length)
		{
			StartCoroutine(CenterOnCurrentLevel());
		}
	}

	/// <summary>
	/// Fast-scrolls the map to the current level.
	/// </summary>
	/// <returns></returns>
	private IEnumerator CenterOnCurrentLevel()
	{
        // Input stays blocked until the fast scroll has finished.
        CityManager.AllowInput = false;

        // Fast-scroll the map
		yield return StartCoroutine(CityManager.MoveToLevel(currentLevelIndex, true));

        CityManager.AllowInput = true;
	}

	/// <summary>
	/// Fast-scrolls the map to the challenge level.
	/// </summary>
	/// <returns></returns>
    private IEnumerator CenterOnChallengeLevel()
    {
        // Same locking as CenterOnCurrentLevel, but scrolls to the challenge level.
        CityManager.AllowInput = false;

        // Fast-scroll the map
        yield return StartCoroutine(CityManager.MoveToChallengeLevel(true));

        CityManager.AllowInput = true;
    }
    #endregion

    /// <summary>
	/// Find the boss level that comes after or is the current level index
	/// </summary>
	public void LocateNextBossLevel()
	{
        // Boss tracking starts only once LEVEL003 has a score. The scan starts at the current
        // level, so a current boss level counts, and the first boss found is bound at once if
        // visible.
        if (PlayerProfile.Inst.GetLevelScore("LEVEL003") > 0)
        {
			for(int i = currentLevelIndex; i < CurrentCity.LevelList.Length; i++)
			{
				if(IsBossLevel(CurrentCity.LevelList[i]))
				{
					nextBossLevelIndex = i;
					UpdateBossNode();
					return;
				}
			}
        }

        nextBossLevelIndex = -1;
	}

    private void UpdateBossNode()
    {
		// Rebinds only when the boss is inside the visible window [FirstVisibleLevel,
		// FirstVisibleLevel + MinVisibleNodes). Its slot is index % MinVisibleNodes: with 6 slots,
		// boss 14 goes to slot 2.
		if(CityManager.FirstVisibleLevel <= nextBossLevelIndex 
		   && CityManager.FirstVisibleLevel + CityManager.MinVisibleNodes > nextBossLevelIndex)
		{
			CityManager.BindNodeToTransform(nextBossLevelIndex % CityManager.MinVisibleNodes, 
				nextBossLevelIndex, CurrentCity.BossLvlIndex, true);
		}	
    }

    public void UnlockGate()
    {
        // Runs as an on-map completion, so currentLevelIndex advances past the gate.
        StartCoroutine(DoLevelProgression(CurrentGate, true));
    }

    public void UnlockGateCallback(bool success)
    {
        // A declined or failed unlock prompt changes nothing.
        if (!success)
        {
            return;
        }

        UnlockGate();        
    }

    /// <summary>
    /// Starts level progression if the level just completed was on the listed level
    /// </summary>
    /// <param name="levelName"></param>
    /// <param name="levelResult"></param>
	public void GameLevelHasEnded(string levelName, Defines.LevelResultEnum levelResult, int oldLevelScore)
    { 
		// Only a win on a level with no earlier score moves the map. It runs as an off-map
		// completion, so the current index itself is not advanced.
		if(GameMgr.Inst.LevelResult == Defines.LevelResultEnum.Win && oldLevelScore <= 0)
		{
            StartCoroutine(DoLevelProgression(levelName, false));
		}

    }

    /// <summary>
    /// Sets up level nodes with correct Zone formation
    /// </summary>
    public void InitializeLevelNodes()
    {
        // Nothing is built until a city definition is loaded.
        if (CurrentCity == null)
        {
            return;
        }

        CityManager.LoadLevelBackdrop(CityName);

        // Format first node properly
        CurrentNodes[0].SetupFollowCameras(CityManager.camera, UICamera.mainCamera, CityManager.GetNodeTransform(0), CityManager.GetCollisionTransform(0));

        // Build Node List
        for (int i = CurrentNodes.Count; i < CityManager.MinVisibleNodes; ++i)
        {
            // Grows the pool only from its current size, so on later rebuilds the existing nodes
            // are kept and only missing slots are cloned.
            CurrentNodes.Add(Instantiate(LevelNodePrefab));
            CurrentNodes[i].SetupFollowCameras(CityManager.camera, UICamera.mainCamera, CityManager.GetNodeTransform(i), CityManager.GetCollisionTransform(i));

            // Add to map anchor and reset for correct setup
            CurrentNodes[i].transform.parent = MapNodeAnchor.transform;
            CurrentNodes[i].transform.localScale = Vector3.one;
            CurrentNodes[i].MyNodeIndex = i;
        }

        // The challenge node follows its own challenge transforms rather than a level slot.
        if (ChallengeNode == null)
        {
            ChallengeNode = Instantiate(LevelNodePrefab);
            ChallengeNode.SetupFollowCameras(CityManager.camera, UICamera.mainCamera, CityManager.GetChallengeUITransform(), CityManager.GetChallengeCollisionTransform());
            ChallengeNode.transform.parent = MapNodeAnchor.transform;
            ChallengeNode.transform.localScale = Vector3.one;
            ChallengeNode.name = "ChallengeNode";
        }
        
        // Runs before any index lookup so that LevelList length matches CityManager.NumTransforms.
        VerifyFileIntegrity();

        // finds the level node to start on
        currentLevelIndex = LocateCurrentLevel(PlayerProfile.Inst.MyData.Scores.GetPreviousLevelName(), PlayerProfile.Inst.MyData.Scores.UnlockedGates.Count);
		// Uses the currentLevelIndex just computed from the profile's previous level and unlocked
		// gate count.
		LocateNextBossLevel();

        if (WSApp.Inst.Me != null)
        {
            // The portrait texture arrives asynchronously in PlayerImageCallback.
            WSApp.Inst.GetFriendImage(WSApp.Inst.Me.Id, PlayerImageCallback);
        }

        PopulateFriendProgress();

        // On the first build after a game, the view centers on the level just played if it is in
        // this city; later builds center on the current level.
        int centerOnIndex = currentLevelIndex;
        if (CenterLastLevel && GameMgr.Inst.Level != null)
        {
            int newIndex = FindLevelInCity(GameMgr.Inst.CurrentLevel);
            if (newIndex != -1)
            {
                centerOnIndex = newIndex;
            }
            CenterLastLevel = false;
        }

		CenterOnTarget(centerOnIndex);

        // Effects are tied to the current level, not to the centered one.
        CityManager.ActivateCurrentEffects(true, currentLevelIndex);
    }

    /// <summary>
    /// For each friend with scores, takes the highest-sorting "LEVEL" key with a nonzero score and
    /// files the friend under the level that follows it, using the friend's "GATES" count (0 if
    /// absent). Each friend is filed at most once. A result outside this city's list skips the
    /// friend.
    /// </summary>
    private void PopulateFriendProgress()
    {
        // Friend data is used only after a successful friend request.
        if (!WSApp.Inst.WasSuccessful("GetFriendDataEvent") || WSApp.Inst.Friends == null)
        {
            return;
        }

        FriendProgress.Clear();
        for (int i = 0; i < WSApp.Inst.Friends.Count; ++i)
        {
            WSAppUser Friend = WSApp.Inst.Friends[i];

            if (Friend.scores.Count == 0)
            {
                continue;
            }

            List<string> LevelNames = Friend.scores.Keys.ToList().FindAll(x => x.Contains("LEVEL"));
            // A descending string sort; it follows numeric order only for equal-width names such
            // as "LEVEL003".
            LevelNames.Sort();
            LevelNames.Reverse();
            for (int l = 0; l < LevelNames.Count; ++l)
            {
                if (Friend.scores.GetScore(LevelNames[l]) != 0)
                {

                    int levelIndex = LocateCurrentLevel(LevelNames[l], Friend.scores.ContainsKey("GATES") ? Friend.scores.GetScore("GATES") : 0);
                    if (levelIndex >= 0 && levelIndex < CurrentCity.LevelList.Length)
                    {
                        string name = CurrentCity.LevelList[levelIndex];

                        if (!FriendProgress.ContainsKey(name))
                        {
                            FriendProgress[name] = new List<WSAppUser>();
                        }

                        FriendProgress[name].Add(Friend);
                    }
                    else
                    {
                        break;
                    }

                    break;
                }

            }
        }
    }

    /// <summary>
    /// Only the texture is stored; the portrait object is placed by UpdatePlayerPortrait.
    /// </summary>
    private void PlayerImageCallback(string id, Texture2D texture)
    {
        _playerPortraitTexture.mainTexture = texture;
    }

    /// <summary>
    /// Moves the portrait under the visible node showing the given level and tweens it to local
    /// zero over travel_time seconds (EaseOutQuart). If it is already active on that node, nothing
    /// changes. An index outside the list, or a level not in the visible window, hides it.
    /// </summary>
    public void UpdatePlayerPortrait(int level_index, float travel_time = 0.0f)
    {
        if (level_index >= 0 && level_index < CurrentCity.LevelList.Length)
        {

            foreach (LevelNode node in CurrentNodes)
            {
                if (node.LevelName == CurrentCity.LevelList[level_index])
                {
                    if (!PlayerPortrait.activeSelf || PlayerPortrait.transform.parent != node.transform)
                    {
                        PlayerPortrait.SetActive(true);
                        if (_facebookImageTweener != null && !_facebookImageTweener.isComplete)
                        {
                            _facebookImageTweener.Complete();
                        }

                        PlayerPortrait.transform.parent = node.transform;
                        _facebookImageTweener = Holoville.HOTween.HOTween.To(PlayerPortrait.transform, travel_time,
                            new Holoville.HOTween.TweenParms()
                            .Prop("localPosition", Vector3.zero)
                            .Ease(Holoville.HOTween.EaseType.EaseOutQuart)
                            );
                    }

                    return;
                }
            }
        }

        PlayerPortrait.SetActive(false);
    }

	/// <summary>
	/// Jumps all the node elements by reassigning them based on the destination level index.
	/// </summary>
	/// <param name="centerOnIndex">The level index to move TO.</param>
	public void CenterOnTarget(int centerOnIndex)
	{
		// Stays 0 when centerOnIndex is not in the window, for example -1.
		int ctrNode = 0;
		int firstLevel = 0;

		// do not wrap level at beginning
		if(centerOnIndex > CityManager.MinVisibleNodes / 2)
		{
			firstLevel = centerOnIndex - (CityManager.MinVisibleNodes / 2);
		}

		// do not wrap level at end
		if(firstLevel > CurrentCity.LevelList.Length - CityManager.MinVisibleNodes)
		{
			firstLevel = CurrentCity.LevelList.Length - CityManager.MinVisibleNodes;
		}

		// set 'one level past the last one that will be displayed'
		int lastLevel = firstLevel + CityManager.MinVisibleNodes;

        // Starting at firstLevel % MinVisibleNodes and wrapping keeps each level in slot index %
        // MinVisibleNodes.
        int transformIndex = firstLevel % CityManager.MinVisibleNodes;
		for(int i = firstLevel; i < lastLevel; i++)
		{
            Defines.CityNodeType accessibility = GetLevelAccessibility(i);

            // The next boss uses the city's boss mesh index in place of its own NodeList entry.
            if (i == nextBossLevelIndex)
            {
                CityManager.BindNodeToTransform(transformIndex, i, CurrentCity.BossLvlIndex, true);
            }
            else
            {
                CityManager.BindNodeToTransform(transformIndex, i, CurrentCity.NodeList[i], false);
            }

            CurrentNodes[transformIndex].BindTo(CurrentCity.LevelList[i], accessibility);
			
			if(i == centerOnIndex)
			{
				ctrNode = transformIndex;
			}

            transformIndex++;
            if (transformIndex >= CityManager.MinVisibleNodes)
            {
                transformIndex = 0;
            }
		}

        // The portrait snaps to the current level, which may lie outside the window and then gets
        // hidden.
        UpdatePlayerPortrait(currentLevelIndex, 0.0f);
        CityManager.CenterOnNode(ctrNode > 0 ? ctrNode : 0);
	}

    /// <summary>
    /// Accessibility depends only on position relative to currentLevelIndex: before it is Beaten,
    /// at it is CurrentLevel, after it is Unaccessible.
    /// </summary>
    private Defines.CityNodeType GetLevelAccessibility(int index)
    {
        if (index < currentLevelIndex)
        {
            return Defines.CityNodeType.Beaten;
        }
        else if (index == currentLevelIndex)
        {
            return Defines.CityNodeType.CurrentLevel;
        }
        else
        {
            return Defines.CityNodeType.Unaccessible;
        }
    }

    /// <summary>
    /// Returns the index after the last played level. Level numbers are parsed from character 5 on,
    /// as in "LEVEL012", and a failed int.TryParse leaves 0. lastGate is "GATE" plus a two-digit
    /// count, so 3 gives "GATE03". It returns 0 when entering through CityGate, LevelList.Length
    /// when the city is finished, otherwise the found index + 1 (skipping the newest gate), or -1
    /// when not found.
    /// </summary>
    private int LocateCurrentLevel(string prev_level_name, int num_gates_unlocked)
    {
        string lastGate = string.Empty;
        if (num_gates_unlocked > 0)
        {
            lastGate = "GATE" + num_gates_unlocked.ToString("D2");
        }

        int level = -1;
        int prevlvlindex = 0;
        int firstIndex = 0;
        int lastIndex = 10000;

        // Names shorter than 8 characters keep prevlvlindex at 0.
        if (prev_level_name.Length >= 8)
        {
            int.TryParse(prev_level_name.Substring(5), out prevlvlindex);
        }
        int.TryParse(CurrentCity.LevelList[0].Substring(5), out firstIndex);
        // If the list ends in a non-level entry such as a gate, the last level number comes from
        // the entry before it.
        if (CurrentCity.LevelList[CurrentCity.LevelList.Length - 1].Contains("LEVEL"))
        {
            int.TryParse(CurrentCity.LevelList[CurrentCity.LevelList.Length - 1].Substring(5), out lastIndex);
        }
        else
        {
            int.TryParse(CurrentCity.LevelList[CurrentCity.LevelList.Length - 2].Substring(5), out lastIndex);
        }

        if (CurrentCity.CityGate == prev_level_name 
            || (lastGate != string.Empty && CurrentCity.CityGate == lastGate && prevlvlindex < firstIndex))
        {
            level = 0;
        }
        else if (CurrentCity.LevelList[CurrentCity.LevelList.Length - 1] == prev_level_name
            || CurrentCity.LevelList[CurrentCity.LevelList.Length - 1] == lastGate
            || prevlvlindex > lastIndex)
        {
            level = CurrentCity.LevelList.Length;
        }
        else
        {
            for (int i = 0; i < CurrentCity.LevelList.Length; ++i)
            {
                if (prev_level_name == CurrentCity.LevelList[i])
                {
                    level = i + 1;

                    // Example: [LEVEL010, LEVEL011, GATE02, LEVEL012] with prev LEVEL011 gives 2;
                    // with 2 gates unlocked GATE02 matches, so the result is 3. With 1 gate the
                    // gate itself stays current.
                    if (level < CurrentCity.LevelList.Length
                        && CurrentCity.LevelList[level] == lastGate)
                    {
                        // skipped the gate node - go to level after gate
                        ++level;
                    }
                    break;
                }
            }
        }

        return level;
    }

    /// <summary>
    /// Deactivating leaves the old target in place; only activation replaces it.
    /// </summary>
    public void SetCurrentLevelButton (bool active, Transform target = null)
    {
        if (active)
        {
            CurrentFollowTarget.target = target;
        }
        CurrentFollowTarget.gameObject.SetActive (active);
    }

	/// <summary>
	/// A gate counts as unlocked through the profile's gate flag, and a level through a positive
	/// saved score.
	/// </summary>
	private bool IsLevelUnlocked(int index)
	{
		if(CurrentCity.LevelList[index].Contains("GATE"))
		{
            return PlayerProfile.Inst.IsGateUnlocked(CurrentCity.LevelList[index]);
		}
		else
		{
            return PlayerProfile.Inst.GetLevelScore(CurrentCity.LevelList[index]) > 0;
		}
	}

    /// <summary>
    /// Position of the first matching entry in LevelList, or -1.
    /// </summary>
    private int FindLevelInCity(string levelName)
    {
        int index = 0;
        foreach(string l in CurrentCity.LevelList)
        {
            if (l == levelName)
            {
                return index;
            }
            index++;
        }

        return -1;
    }

    /// <summary>
    /// Slot index of a visible node showing the level, or -1 when it is outside the window.
    /// </summary>
    private int FindLevelInCurrentNodes(string levelName)
    {
        int index = 0;
        foreach (LevelNode l in CurrentNodes)
        {
            if (l.LevelName == levelName)
            {
                return index;
            }
            index++;
        }

        return -1;
    }

    /// <summary>
    /// Update the city map based on which level progressed to
    /// Jumps to reveal the next level.
    /// </summary>
	private IEnumerator DoLevelProgression(string levelName, bool completedLevelOnMap = false)
    {
        CityManager.AllowInput = false;

        // See if level is already visible
        int nodeIndex = FindLevelInCurrentNodes(levelName);
        int levelIndex = FindLevelInCity(levelName);

        // If the level is off screen it is scrolled to (not fast), and the coroutine gives up when
        // the level is unknown or still not visible.
        if (nodeIndex < 0)
        {
            // Not visible, focus on that node
            if (levelIndex < 0)
            {
                // Can't find node, not enough data?
                CityManager.AllowInput = true;
                yield break;
            }

            yield return StartCoroutine(CityManager.MoveToLevel(levelIndex, false));

            nodeIndex = FindLevelInCurrentNodes(levelName);
            if (nodeIndex < 0)
            {
                // Unable to find it still
                CityManager.AllowInput = true;
                yield break;
            }
        }

        if (CurrentNodes[nodeIndex].LevelName.Contains("GATE"))
        {
            PlayerProfile.Inst.SetGateUnlocked(CurrentNodes[nodeIndex].LevelName);
        }

		// Example with current 5 and 20 levels: on-map completion moves current to 6 and the
		// portrait goes from 5 to 6. An off-map win moves the portrait from 4 to 5 and leaves
		// current at 5. At the last index nothing advances, so prev equals next.
		int prevLevel = currentLevelIndex;
		int nextLevel = currentLevelIndex;

        // Move player icon
        if (!completedLevelOnMap)
        {
            // If not completing a map level, clear the previous bookmark since you have no idea where to go
            prevLevel--;
            nextLevel--;
        }

		if (currentLevelIndex < CurrentCity.LevelList.Length-1 && completedLevelOnMap) 
		{
			currentLevelIndex++;
		}

		if(nextLevel < CurrentCity.LevelList.Length-1)
		{
			nextLevel++;
		}

		// Reveal new level
		UpdatePlayerPortrait(prevLevel, 0.0f);

        // Waits one frame between placing the portrait at prevLevel and starting its 3-second move
        // to nextLevel.
        yield return null;

        UpdatePlayerPortrait(nextLevel, 3.0f);

        // Runs on its own, marking the completed slot Beaten after 0.5 s while the rest continues.
        StartCoroutine(BindNodeToType(nodeIndex, Defines.CityNodeType.Beaten, 0.5f));
		
		// if prev level is not hte same as the next level, then we are progressing the city okay
        if (prevLevel != nextLevel)
        {
            // nodeIndex is a slot, so +1 wraps: with 6 slots, slot 5 is followed by slot 0. The
            // next slot stays Unaccessible during the animation and becomes CurrentLevel
            // afterwards.
            CurrentNodes[(nodeIndex + 1) % CityManager.MinVisibleNodes].BindTo(Defines.CityNodeType.Unaccessible);
        }

		// Find the next boss if required
		LocateNextBossLevel();

        if (IsBossLevel(levelName))
        {
			
			// Rebinds the completed boss with the boss mesh. The last level in the list plays the
			// destruction sequence; any other boss animates toward the next boss, which
			// LocateNextBossLevel has already found.
			CityManager.BindNodeToTransform(nodeIndex,
			                                levelIndex, 
			                                CurrentCity.BossLvlIndex, true);
			                              
			
			if(levelIndex == CurrentCity.LevelList.Length - 1)
			{
				yield return StartCoroutine(CityManager.DoMutoDestruction(CurrentCity.BossLvlIndex));
			}
			else
			{
				yield return StartCoroutine(CityManager.DoMutoAnimation(prevLevel, nextBossLevelIndex, CurrentCity.BossLvlIndex));
			}   
		}
		else
		{
	        yield return StartCoroutine(CityManager.AnimateLevelProgress(prevLevel, nextLevel));
		}

		// if prev level is not hte same as the next level, then we are progressing the city okay
		if(prevLevel != nextLevel)
		{
			// change the level indeces for the node up top
			CurrentNodes[nodeIndex % CityManager.MinVisibleNodes].BindTo(Defines.CityNodeType.Beaten);
			CurrentNodes[(nodeIndex + 1) % CityManager.MinVisibleNodes].BindTo(Defines.CityNodeType.CurrentLevel);
		}
		
        yield return new WaitForSeconds(0.5f);

		// Do the second muto animation before the announcer appears
		if(CityName == "tokyo" && currentLevelIndex == 3)
		{
			yield return StartCoroutine(CityManager.DoMutoAnimation(currentLevelIndex, nextBossLevelIndex, -1));
		}

        // Gate will have been saved already for map progression (so this is mostly for debug purposes)
        // Save to profile
        // Then End City
        PlayerProfile.Inst.SaveLocalProfile();

        // A score on the final list entry means the city is complete. After VictorySequenceDelay
        // and once all overlays have closed, the panel goes back to the world map and skips the
        // gate and challenge updates.
        if (PlayerProfile.Inst.GetLevelScore(CurrentCity.LevelList.Last()) > 0)
        {
            yield return new WaitForSeconds(VictorySequenceDelay);

            // Kind of hacky, but otherwise we get the announcements for finished app, and they get delayed until the end
            while (ShellManager.Inst.OverlayPanelActive)
            {
                yield return null;
            }

            OnBackButton();
            CityManager.AllowInput = true;
            yield break;
        }
        else if (GameMgr.Inst.UnlockedBoost != Defines.InventoryItem.NoItem)
        {
            // Runs on its own; OpenBoostUnlock waits for an already open boost screen to close
            // first.
            StartCoroutine(OpenBoostUnlock());
        }
        
        CityManager.AllowInput = true;
        // Can start another progression at once if the new current entry is a gate whose
        // requirement is already met.
        CheckForGateProgression();
        UpdateChallengeNode();

        ((WorldMap)ShellManager.Inst.getPanel("WorldMap")).UpdateStarQuantities();
    }

    /// <summary>
    /// Waits until no boost unlock screen is showing, then opens it only if CurrentExperience is
    /// positive.
    /// </summary>
    private IEnumerator OpenBoostUnlock()
    {
        while(CommonScreensMgr.Inst.IsPanelActive("BoostUnlockScreen"))
        {
            yield return null;
        }

        if(PlayerProfile.Inst.CurrentExperience > 0)
        {
            ((BoostUnlockScreen)CommonScreensMgr.Inst.getPanel("BoostUnlockScreen")).SetupBoostUnlockScreen();
        }
    }

    /// <summary>
    /// Unlocks the current entry automatically when it is a gate listed in GateLevelReqs and
    /// CurrentExperience reaches its requirement. Example: GATE01 needing 30 with 32 experience
    /// unlocks.
    /// </summary>
    private void CheckForGateProgression()
    {
        if (currentLevelIndex >= 0 && currentLevelIndex < CurrentCity.LevelList.Count()
           && LevelIsGate(CurrentCity.LevelList[currentLevelIndex])
           && CurrentCity.GateLevelReqs.ContainsKey(CurrentCity.LevelList[currentLevelIndex])
           && PlayerProfile.Inst.CurrentExperience >= CurrentCity.GateLevelReqs[CurrentCity.LevelList[currentLevelIndex]])
        {
            CurrentGate = CurrentCity.LevelList[currentLevelIndex];
            UnlockGate();
        }
    }

    /// <summary>
    /// After the wait, the index is reduced modulo MinVisibleNodes, so a slot index or an absolute
    /// level index both select the right slot.
    /// </summary>
    public IEnumerator BindNodeToType(int absoluteIndex, Defines.CityNodeType newType, float waitTime = 0.0f)
    {
        yield return new WaitForSeconds(waitTime);
        CurrentNodes[absoluteIndex % CityManager.MinVisibleNodes].BindTo(newType);
    }

    /// <summary>
    /// Scrolls the map down or up until the next level.
    /// </summary>
    /// <param name="firstLevel">The city map level index of the first visible level before the move (not a node slot).</param>
    /// <param name="goUp">True if going up (deliniates nodes different in some ways).</param>
    public void CycleNodes(int firstLevel, bool goUp)
    {
        int currNode;
        int levelIndex;
        
        if (goUp)
        {
            currNode = firstLevel % CityManager.MinVisibleNodes;
            levelIndex = firstLevel + CityManager.MinVisibleNodes;
        }
        else
        {
            currNode = (firstLevel - 1) % CityManager.MinVisibleNodes;
            levelIndex = firstLevel - 1;
        }

        if (levelIndex == nextBossLevelIndex)
        {
            CityManager.BindNodeToTransform(currNode, 
				levelIndex, CurrentCity.BossLvlIndex, true);
        }
		else
		{
			CityManager.BindNodeToTransform(currNode, 
				levelIndex, 
				CurrentCity.NodeList[levelIndex]);
		}
        CurrentNodes[currNode].BindTo(CurrentCity.LevelList[levelIndex], GetLevelAccessibility(levelIndex));

        UpdatePlayerPortrait(currentLevelIndex);
    }

    /// <summary>
    /// Adds with no bounds check; the range rules of currentLevelIndex are left to the caller.
    /// </summary>
    public void ModifyCurrentLevel(int modify)
    {
        currentLevelIndex += modify;
    }


    /// <summary>
    /// Sees if the referenced node is a gate node (final node of sector).
    /// </summary>
    /// <returns>True if the node is a gate node.</returns>
    /// <param name="levelName">The name of the level.</param>
    private bool LevelIsGate(string levelName)
    {
        // Matches "GATE" anywhere in the name, the same test used elsewhere through Contains.
        return levelName.Contains("GATE");
    }

    /// <summary>
    /// A level is a boss when it is the last entry or the next entry is a gate. In [LEVEL009,
    /// GATE01, LEVEL010], LEVEL009 is a boss; unknown names are not.
    /// </summary>
    private bool IsBossLevel(string levelName)
    {
        int index = FindLevelInCity(levelName);

        // -1 means the level name was not found
        if (index > -1 && index < CurrentCity.LevelList.Length)
        {
            // Level is boss level if it is the last level or is followed by a gate
            if (index == CurrentCity.LevelList.Length - 1
                || (index < CurrentCity.LevelList.Length - 1 && LevelIsGate(CurrentCity.LevelList[index + 1])))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Makes LevelList exactly NumTransforms long, either by cutting it short or by padding it with
    /// "DefaultLevel" (40 transforms and 36 levels adds 4). It then drops surplus node slots from
    /// the end, destroying their objects, and lowers MinVisibleNodes to the new pool size.
    /// </summary>
    private void VerifyFileIntegrity()
    {
		int numTransforms = CityManager.NumTransforms;
		int numLevels = CurrentCity.LevelList.Length;
        int numNodes = CurrentNodes.Count;

		if(numTransforms < numLevels)
		{
			// map is too big for number of level transforms
			// make the city list shorter
			string[] newLevelList = new string[numTransforms];
			for(int i = 0; i < numTransforms; i++)
			{
				newLevelList[i] = CurrentCity.LevelList[i];
			}
			CurrentCity.LevelList = newLevelList;	
		}
		else if(numLevels < numTransforms)
		{
			// map is too small for level transforms
			string[] newLevelList = new string[numTransforms];
			// fill in the first half of the list
			for(int i = 0; i < numLevels; i++)
			{
				newLevelList[i] = CurrentCity.LevelList[i];
			}
			// complete the rest as default level
			for(int i = numLevels; i < numTransforms; i++)
			{
				newLevelList[i] = "DefaultLevel";
			}
			CurrentCity.LevelList = newLevelList;
		}

        if (numTransforms < numNodes)
        {
            while (CurrentNodes.Count > numTransforms)
            {
                Destroy(CurrentNodes[CurrentNodes.Count - 1].gameObject);
                CurrentNodes.RemoveAt(CurrentNodes.Count - 1);
            }

            CityManager.MinVisibleNodes = CurrentNodes.Count;
        }
    }

    /// <summary>
    /// Positive status codes are ignored. Only a zero result rebuilds friend progress and refreshes
    /// each node's friend photos.
    /// </summary>
    private void GetFriendDataCallback(WSApp.StatusCode result)
    {
        if (result > 0)
        {
            return;
        }

        if (result == 0)
        {
            PopulateFriendProgress();
            foreach (LevelNode Node in CurrentNodes)
            {
                Node.RefreshFriendPhotos();
            }
        }
    }
}
