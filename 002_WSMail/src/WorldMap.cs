/*
 * Drives the world map panel, where a globe camera (CameraRotate) rotates and each city button is
 * scaled and animated by how close the camera faces it. Start sizes the per-city arrays from
 * CityButtons, names the cities and ties each button to a camera anchor; TransitionIn and Refresh
 * then reload city definitions from JSON, rescale the buttons, set their accessible state and look
 * for newly completed cities. CityButtons, CityNames and CityDefinitions are parallel arrays
 * indexed by city, and a city counts as defined only when its name is non-empty. Unlock and
 * victory sequences run as coroutines that turn off camera input and hide the header and nav bar
 * until they finish.
 */
using UnityEngine;
using System.Collections;
using LitJson;

// Attached to the Map Camera
public class WorldMap : GUIPanel
{
	// Cities
	[SerializeField] private CityMapButton[]    CityButtons;
	[SerializeField] private UIFollowTarget[]   CityButtonFollows;

    /// <summary>
    /// Alpha used at scale factor 0; SetAlphas receives DisabledAlpha + factor * (1 -
    /// DisabledAlpha), so factor 1 gives full alpha.
    /// </summary>
    [SerializeField] private float              DisabledAlpha;
    [SerializeField] private float              DisabledScaling = 0.3f; 
    [SerializeField] private float              ActiveScaling = 1.0f;

    [SerializeField] private float              ActiveRange = 0.15f;
    [SerializeField] private float              TransitionRange = 0.1f;
    [SerializeField] private float              FractionAlwaysScaled = 0.2f;

    [SerializeField] private Color              TextDisabledColor;
    [SerializeField] private Color              TextEnabledColor;

    /// <summary>
    /// Passed unchanged to each button's SetupFrameThresholds in Start.
    /// </summary>
    [SerializeField] private float              SilverBorderPercent;
    [SerializeField] private float              GoldBorderPercent;

    [SerializeField] private GameObject         _messageBox;
    [SerializeField] private UILabel            _message;

    // City lock/unlock animation values.
    [SerializeField] private float              UnlockInitDelay;
    /// <summary>
    /// This value, UnlockIconDelay and UnlockShakeRadius are handed to CityMapButton.ShakeLockIcon
    /// in ShakeAndUnlockGate.
    /// </summary>
    [SerializeField] private float              LockShakeDelay;
    [SerializeField] private float              UnlockIconDelay;
    [SerializeField] private float              UnlockShakeRadius;
    [SerializeField] private GameObject         VictoryMessage;


    /// <summary>
    /// Found in Start by FindObjectOfType; almost every method dereferences it, so Start must run
    /// before any of them.
    /// </summary>
    private CameraRotate        MainCameraObject;
    /// <summary>
    /// Allocated with null entries in Start and rebuilt by UpdateStarQuantities; code that reads
    /// LevelList, PreviousLevel or CityGate needs UpdateStarQuantities to have run first.
    /// </summary>
    private CityMapDef[]        CityDefinitions;
    /// <summary>
    /// Names double as resource file names under Levels/Cities/ and are compared with a challenge
    /// node's CityName; a null or empty entry marks that index as not defined.
    /// </summary>
    private string[]            CityNames;
    /// <summary>
    /// Set when the San Francisco lock button opens the unlock prompt, and read later by
    /// UnlockCityCallBack to find which city's gate to open.
    /// </summary>
    private string              CurrentGate = string.Empty;


    /// <summary>
    /// The coroutines set the camera's flag to false while they animate; ButtonClicked,
    /// CenterOnCurrentCity and OnBackButton do nothing while it is false.
    /// </summary>
    public bool AllowInput
    {
        get { return MainCameraObject.AllowInput; }
    }

    private int NumCities
    {
        get { return CityButtons.Length; }
    }

    /// <summary>
    /// Order matters: the arrays are sized before DefineCities writes into them, and the camera is
    /// found before the loop reads its WorldCam and anchors.
    /// </summary>
    public override void Start()
	{
        CityDefinitions = new CityMapDef[NumCities];
        CityNames = new string[NumCities];
        DefineCities();

        // Find the camera object
        MainCameraObject = (CameraRotate)FindObjectOfType(typeof(CameraRotate));
        // The camera stays off until TransitionIn turns it on.
        MainCameraObject.ActivateCamera(false);

        // Initialize the button to follow the camera
		int i = 0;
		foreach(CityMapButton city in CityButtons)
		{
            // The running index pairs button i with anchor i, so WorldMapButtonAnchors needs at
            // least as many entries as CityButtons.
            city.SetupFollowTarget(MainCameraObject.WorldCam, UICamera.mainCamera, MainCameraObject.WorldMapButtonAnchors[i++]);
            city.SetupColors(TextEnabledColor, TextDisabledColor);
            city.SetupFrameThresholds(SilverBorderPercent, GoldBorderPercent);
		}

        // NGUI sends events that hit no collider to this object, which is how OnDrag and OnPress
        // below receive drags on empty map space.
        UICamera.fallThrough = gameObject;

        // Without a ChallengeMgr instance the subscription is skipped and challenge markers only
        // change when TransitionIn calls the handler.
        if (ChallengeMgr.Inst != null)
        {
            ChallengeMgr.Inst.OnChallengeDataUpdate += HandleOnChallengeDataUpdate;
        }

        DisableAllCityChallengeLevelUI();
    }

    /// <summary>
    /// Writes indices 0 and 1, so CityButtons needs at least two entries; ButtonClicked and
    /// UpdateStarQuantities also rely on this name order.
    /// </summary>
    private void DefineCities()
    {
        CityNames[0] = "tokyo";
        CityNames[1] = "sanfrancisco";
    }

    /// <summary>
    /// Hides every marker first, then shows it only on defined cities whose name matches the active
    /// challenge node's city, so a city that lost the challenge is cleared.
    /// </summary>
    private void HandleOnChallengeDataUpdate()
    {
        DisableAllCityChallengeLevelUI();

        if (ChallengeMgr.Inst.IsChallengeAvailable())
        {
            ChallengeData challenge = ChallengeMgr.Inst.GetActiveChallenge();
            for (int i = 0; i < CityDefinitions.Length; i++)
            {
                if (IsDefinedCity(i) && CityContainsChallenge(i, challenge))
                {
                    CityButtons[i].ActivateChallengeUI(true);
                }
            }
        }
    }

    private bool CityContainsChallenge(int cityIndex, ChallengeData challenge)
    {
        // No active node for the challenge's location means no city shows the marker.
        ChallengeNodeData challengeNode = ChallengeMgr.Inst.GetActiveChallengeNode(challenge.LevelLocation);
        if (challengeNode != null)
        {
            return CityNames[cityIndex] == challengeNode.CityName;
        }

        return false;
    }

    private void DisableAllCityChallengeLevelUI()
    {
        foreach (CityMapButton city in CityButtons)
        {
            city.ActivateChallengeUI(false);
        }
    }


	// Called from the Camera and triggered from the NavBar mode menu.
	public void Reset()
	{
		// Reset the camera
		MainCameraObject.Reset();
		// Leaves the camera off; the next TransitionIn turns it back on.
		MainCameraObject.ActivateCamera(false); 
	}


	// Called from the Camera when it's finished transitioning back in
	public void Refresh()
    {
        // Must run first because it rebuilds CityDefinitions, which the calls after it read.
        UpdateStarQuantities();
        UpdateButtonScaling();

        ActivateCityButtons();

        // Runs last so any unlock coroutine starts from buttons that already show their current
        // state.
        CheckNewCityUnlocks();
    }


	public override void TransitionIn()
	{
		// A panel that is already active skips the whole sequence, so a repeated call does not run
		// the setup and unlock checks again.
		if(gameObject.activeSelf)
			return;
		
		foreach(CityMapButton city in CityButtons)
			city.ActivateFollowTarget(true);
		
		MainCameraObject.ActivateCamera(true);
        UpdateStarQuantities();
        UpdateButtonScaling();

        ActivateCityButtons();

        // See if there is a MOTD to display
        string motd = WSApp.Inst.GetMessageOfDay(LocalizationInit.Inst.GetSystemLanguage);
        // The message box is shown only for non-null, non-empty text and hidden otherwise.
        if (motd != null && motd != string.Empty)
        {
            _messageBox.SetActive(true);
            _message.text = motd;
        }
        else
        {
            _messageBox.SetActive(false); 
        }

        ChallengeMgr.Inst.UpdateChallenges();

        base.TransitionIn();

        CheckNewCityUnlocks();
        // Refreshes challenge markers even when no data-update event arrives.
        HandleOnChallengeDataUpdate();
    }


	public override void TransitionOut()
	{
		foreach(CityMapButton city in CityButtons)
			city.ActivateFollowTarget(false);
		
		base.TransitionOut();
	}
	
	
	public override void TransitionComplete()
	{
		// The camera is switched off only when _transitionDir is -1; for any other value it keeps
		// its state.
		if(_transitionDir == -1)
			MainCameraObject.ActivateCamera(false);
		
		base.TransitionComplete();
	}

	/// <summary>
	/// For each defined city whose last level has a score above zero, either shows the victory
	/// message (no next city) or starts UnlockNewCity for the next city if its gate is still
	/// locked. The key "finalLevelUnlocked" + i is written before the coroutine starts, so later
	/// Refresh or TransitionIn calls do not start it again. With two cities, finishing Tokyo (i =
	/// 0) unlocks index 1, and finishing San Francisco (i = 1) shows victory because index 2 is out
	/// of range.
	/// </summary>
	private void CheckNewCityUnlocks()
    {
        // Check to see if we've beaten all of the levels in a city so we can unlock a new one.
        for (int i = 0; i < CityDefinitions.Length; i++)
        {
            if (!IsDefinedCity(i)) continue;

            // A city counts as complete when the last entry of its LevelList has been scored;
            // LevelList must not be empty, or the index Length - 1 is -1.
            if (PlayerProfile.Inst.GetLevelScore(CityDefinitions[i].LevelList[CityDefinitions[i].LevelList.Length - 1]) > 0)
            {
                // See if this is the last available city.
                if (!IsDefinedCity(i + 1))
                {
                    // No more Cities! Display message saying you've beat the game,
                    // and then we're done.
                    if (!PlayerProfile.Inst.PlayerHasFTUKey("finalLevelUnlocked" + i))
                    {
                        StartCoroutine(DisplayVictoryMessage());
                        PlayerProfile.Inst.AddFTUKey("finalLevelUnlocked" + i);
                    }
                }
                else
                {
                    // See if there is another City to unlock.
                    if (IsDefinedCity(i + 1) && !PlayerProfile.Inst.IsGateUnlocked(CityDefinitions[i + 1].CityGate) && 
                        !PlayerProfile.Inst.PlayerHasFTUKey("finalLevelUnlocked" + i))
                    {
                        PlayerProfile.Inst.AddFTUKey("finalLevelUnlocked" + i);
                        StartCoroutine(UnlockNewCity(i));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Locks input and hides the header and nav bar during the wait, then shows the message; the
    /// message is closed later by VictoryOkBtn or the back button.
    /// </summary>
    private IEnumerator DisplayVictoryMessage()
    {
        MainCameraObject.AllowInput = false;

        ShellManager.Inst.getPanel("PlayerHeader").TransitionOut();
        ShellManager.Inst.getPanel("NavBar").TransitionOut();

        yield return new WaitForSeconds(UnlockInitDelay);

        VictoryMessage.SetActive(true);

        ShellManager.Inst.getPanel("PlayerHeader").TransitionIn();
        ShellManager.Inst.getPanel("NavBar").TransitionIn();

        MainCameraObject.AllowInput = true;
    }

    /// <summary>
    /// Picks the highest-index defined city whose non-empty PreviousLevel has a score above zero,
    /// falling back to 0. With Tokyo's PreviousLevel empty and San Francisco's scored, it picks 1.
    /// The buttons are rescaled because the focus changed.
    /// </summary>
    public void CenterOnCurrentCity()
    {
        if (!MainCameraObject.AllowInput)   return;

        int city = 0;
        for (int i = 0; i < CityDefinitions.Length; i++)
        {
            if (!IsDefinedCity(i)) continue;

            if (CityDefinitions[i].PreviousLevel != string.Empty &&
                    PlayerProfile.Inst.GetLevelScore(CityDefinitions[i].PreviousLevel) > 0)
            {
                city = i;
            }
        }

        MainCameraObject.FocusCity(city);
        UpdateButtonScaling();
    }

    /// <summary>
    /// Matches by reference; a button not in CityButtons leaves the camera unchanged.
    /// </summary>
    public void CenterOnCityButton(CityMapButton city)
    {
        for (int i = 0; i < NumCities; i++)
        {
            if (city == CityButtons[i])
            {
                MainCameraObject.FocusCity(i);
                break;
            }
        }    
    }
    
	/// <summary>
	/// Turns the camera's radial factor r into a scale. With the field defaults, r above 0.85 gives
	/// 1.0, r at or below 0.75 gives 0.3, and values between are interpolated; the result is then
	/// blended as 0.8 * factor + 0.2 * r. For example r = 0.8 gives 0.65, then 0.52 + 0.16 = 0.68.
	/// Activation and deactivation animations play only when a button crosses the ButtonIsActive
	/// threshold, or for every defined button when forceUpdate is true.
	/// </summary>
	public void UpdateButtonScaling(bool forceUpdate = false)
	{
		for(int i = 0; i < NumCities; i++)
		{
            // Read before the new scale is written, so comparing it with isActive detects a
            // threshold crossing.
            bool wasActive = ButtonIsActive(CityButtons[i]);

            float radialFactor = MainCameraObject.GetButtonRadialFactor(i);

            float factor = radialFactor;
		    if (factor > 1.0f - ActiveRange) 
            {
                factor = ActiveScaling;
            }
            else if (factor > 1.0f - ActiveRange - TransitionRange)
            {
                factor -= (1.0f - ActiveRange - TransitionRange);
                factor = DisabledScaling + (ActiveScaling - DisabledScaling) * (factor / TransitionRange);                
            }
            else
            {
                factor = DisabledScaling;
            }
            
            // Make it so that every button gets scaled at 
            factor *= (1.0f - FractionAlwaysScaled);
            factor += (FractionAlwaysScaled) * radialFactor;
            
            CityButtons[i].LocalScale = Vector3.one * factor;       
            // Alpha follows the blended factor, so the 0.68 example gives DisabledAlpha + 0.68 *
            // (1 - DisabledAlpha).
            CityButtons[i].SetAlphas(DisabledAlpha + factor * (1.0f - DisabledAlpha));

            bool isActive = ButtonIsActive(CityButtons[i]);

            if (!IsDefinedCity(i))
            {
                // Cities without a name get the coming-soon state on every call.
                CityButtons[i].SetComingSoon();
            }
            else
            {
                // If defined
                if (CityDefinitions[i] != null)
                {
                    // An empty gate counts as unlocked and an empty previous level counts as
                    // completed.
                    bool unlocked = CityDefinitions[i].CityGate == string.Empty || PlayerProfile.Inst.IsGateUnlocked(CityDefinitions[i].CityGate);
                    bool prevLevelCompleted = CityDefinitions[i].PreviousLevel == string.Empty || PlayerProfile.Inst.GetLevelScore(CityDefinitions[i].PreviousLevel) > 0;
                    bool levelCompleted = PlayerProfile.Inst.GetLevelScore(CityDefinitions[i].LevelList[CityDefinitions[i].LevelList.Length - 1]) > 0;

                    // If this city is now active, we want to activate it.
                    if (isActive)
                    {
                        // If it wasn't active before, or we want to force an update, then play anim.
                        if (!wasActive || forceUpdate)
                        {
                            CityButtons[i].DoActivateAnim(!unlocked, prevLevelCompleted, levelCompleted);
                        }
                    }
                    // Otherwise if it's no longer active, and it was before, or we 
                    // want to force an update, then we want to turn it off
                    else if (!isActive)
                    {
                        if (wasActive || forceUpdate)
                        {
                            CityButtons[i].DoDeactivateAnim(!unlocked);
                        }
                    }
                }
            }
		}
	}

    /// <summary>
    /// The threshold is (1 - FractionAlwaysScaled) * ActiveScaling, which is 0.8 with the defaults.
    /// The scale UpdateButtonScaling writes passes it once r goes above about 0.82; for example r =
    /// 0.9 gives 0.98, which is active, and r = 0.8 gives 0.68, which is not.
    /// </summary>
    private bool ButtonIsActive(CityMapButton city)
    {
        return (city.LocalScale.x > (1.0f - FractionAlwaysScaled) * ActiveScaling);
    }

    /// <summary>
    /// For each defined city it passes four flags: the previous level is done or there is none, the
    /// last level is done, the gate is open or there is none, and the button is currently active.
    /// </summary>
    private void ActivateCityButtons()
    {
        for (int i = 0; i < NumCities; i++)
        {
            if (IsDefinedCity(i))
            {
                CityButtons[i].SetAccessibleState(
                    CityDefinitions[i].PreviousLevel == string.Empty || 
                    PlayerProfile.Inst.GetLevelScore(CityDefinitions[i].PreviousLevel) > 0, 

                    PlayerProfile.Inst.GetLevelScore(CityDefinitions[i].LevelList[CityDefinitions[i].LevelList.Length - 1]) > 0, 

                    CityDefinitions[i].CityGate == string.Empty ||
                    PlayerProfile.Inst.IsGateUnlocked(CityDefinitions[i].CityGate), 

                    ButtonIsActive(CityButtons[i]));
            }
        }
    }

    /// <summary>
    /// Rebuilds CityDefinitions on every call by parsing the JSON text at
    /// Levels/Cities/&lt;name&gt; with LitJson; undefined slots stay null. Each defined name needs
    /// that TextAsset. The progress returned by the star label goes to the achievement for that
    /// city name, and other names report nothing.
    /// </summary>
    public void UpdateStarQuantities()
    {
        CityDefinitions = new CityMapDef[NumCities];
        for (int i = 0; i < NumCities; i++)
        {
            if (IsDefinedCity(i))
            {
                TextAsset cityJson = (TextAsset)Resources.Load("Levels/Cities/" + CityNames[i], typeof(TextAsset));
                CityDefinitions[i] = JsonMapper.ToObject<CityMapDef>(cityJson.text);
                float progress = CityButtons[i].UpdateStarLabel(CityDefinitions[i], CityNames[i]);
                switch (CityNames[i])
                {
                    case "tokyo":
                        AchievementMgr.Inst.SetAchievementProgress("OldStompingGrounds", progress);
                        break;
                    case "sanfrancisco":
                        AchievementMgr.Inst.SetAchievementProgress("SurfingUsa", progress);
                        break;
                }
            }
        }
    }

    // Code to unlock a new city!
    private IEnumerator UnlockNewCity(int prevCity)
    {
        // Locks input and hides the header and nav bar until the sequence ends.
        MainCameraObject.AllowInput = false;

        ShellManager.Inst.getPanel("PlayerHeader").TransitionOut();
        ShellManager.Inst.getPanel("NavBar").TransitionOut();

        int nextCity = prevCity + 1;

        // Starts from the completed city so the tween to the next city is visible.
        MainCameraObject.FocusCity(prevCity);
        UpdateButtonScaling();

        yield return new WaitForSeconds(UnlockInitDelay);
        // Waits for the camera tween coroutine to finish before the sound and the gate step.
        yield return StartCoroutine(MainCameraObject.TweenToCity(nextCity));

        AudioController.Play("sfx_ui_menu_dropin");

        // Now destroy the gate!
        if (PlayerProfile.Inst.CurrentExperience >= CityDefinitions[nextCity].GateLevelReqs[CityDefinitions[nextCity].CityGate])
        {
            yield return StartCoroutine(ShakeAndUnlockGate(nextCity, CityDefinitions[nextCity].CityGate));
        }
        else
        {
            // SAVE
            PlayerProfile.Inst.SaveLocalProfile();
        }

        // Refreshes the button states, whichever branch ran.
        ActivateCityButtons();

        ShellManager.Inst.getPanel("PlayerHeader").TransitionIn();
        ShellManager.Inst.getPanel("NavBar").TransitionIn();

        MainCameraObject.AllowInput = true;
    }

    /// <summary>
    /// Ignored while an overlay is open or input is locked. A back press while the victory message
    /// is showing only closes it; the next one leaves the map for the title screen, and each panel
    /// lookup is null-checked first.
    /// </summary>
    protected override void OnBackButton()
    {
        // Don't respond to the back button when an overlay is active.
        if (ShellManager.Inst.OverlayPanelActive ||
            !ShellManager.Inst.getPanel("WorldMap").GetComponent<WorldMap>().AllowInput)
        {
            return;
        }

        // Close the victory message
        if (VictoryMessage.activeSelf)
        {
            VictoryMessage.SetActive(false);
            return;
        }

        TransitionOut();

        // Turn off the NavBar
        GUIPanel navBar = ShellManager.Inst.getPanel("NavBar");
        if (navBar) navBar.TransitionOut();

        // Turn off the Player Header
        GUIPanel playerHeader = ShellManager.Inst.getPanel("PlayerHeader");
        if (playerHeader) playerHeader.TransitionOut();

        // Transition back to the title screen
        GUIPanel nextPanel = ShellManager.Inst.getPanel("TitleScreen");
        if (nextPanel) nextPanel.TransitionIn();
    }

    // A drag on the map turns the globe: from a city button, or through UICamera.fallThrough.
    public override void OnDrag(Vector2 delta)
    {
        // Every drag goes straight to the camera, which rotates the globe.
        MainCameraObject.OnDrag(delta);
    }

    public override void ButtonPressed(GUIButton button, bool isDown)
    {
        // Presses on city buttons and fall-through presses both reach the camera, so a drag can
        // start anywhere on the map.
        MainCameraObject.OnPress(isDown);
    }

    void OnPress(bool isDown)
    {
        MainCameraObject.OnPress(isDown);
    }

	/// <summary>
	/// Buttons are told apart by GameObject name. The confirm sound plays even when the action is
	/// refused. The fixed indices 0 and 1 follow the name order set in DefineCities.
	/// </summary>
	public override void ButtonClicked(GUIButton button)
	{
        if (!MainCameraObject.AllowInput) return;

        switch (button.name)
		{
			case "TokyoBtn":
                AudioController.Play("sfx_ui_button_confirm");
                if (ButtonIsActive(CityButtons[0]))
                {
                    ((NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen")).InitializeMap("tokyo", false);
                    TransitionOut();
                }
				break;
				
			case "SanFranBtn":
                AudioController.Play("sfx_ui_button_confirm");
                // San Francisco opens only when its button is active and its gate is open;
                // otherwise the lock button handles it.
                if (ButtonIsActive(CityButtons[1]) && PlayerProfile.Inst.IsGateUnlocked(CityDefinitions[1].CityGate))
                {
                    ((NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen")).InitializeMap("sanfrancisco", false);
                    TransitionOut();
                }
				break;		
				
			case "SanFranLockBtn":
                AudioController.Play("sfx_ui_button_confirm");
                // The unlock prompt is offered only after San Francisco's previous level has been
                // scored.
                if (ButtonIsActive(CityButtons[1]) && PlayerProfile.Inst.GetLevelScore(CityDefinitions[1].PreviousLevel) > 0)
                {
                    // Stored so that UnlockCityCallBack, called later by the prompt, knows which
                    // gate to open.
                    CurrentGate = CityDefinitions[1].CityGate;
                    // The gate's requirement from GateLevelReqs is turned into a count of stars
                    // still needed.
                    int remainingStars = PlayerProfile.Inst.GetRemainingStars(CityDefinitions[1].GateLevelReqs[CityDefinitions[1].CityGate]);
                    ((UnlockGateScreen)CommonScreensMgr.Inst.getPanel("UnlockGateScreen")).PromptUnlockCity("city_sanfrancisco", remainingStars, new System.Action<bool>(UnlockCityCallBack));
                }
				break;
            case "VictoryOkBtn":
                AudioController.Play("sfx_ui_button_confirm");
                VictoryMessage.SetActive(false);
			    break;
		}
	}

    /// <summary>
    /// On failure nothing changes. On success, every defined city whose gate equals CurrentGate
    /// gets its own shake-and-unlock coroutine.
    /// </summary>
    private void UnlockCityCallBack(bool success)
    {
        if (!success) return;

        // Destory Gate
        for (int i = 0; i < CityDefinitions.Length; i++)
        {
            if (!IsDefinedCity(i)) continue;
            if (CityDefinitions[i].CityGate == CurrentGate)
            {
                StartCoroutine(ShakeAndUnlockGate(i, CurrentGate)); 
            }
        }
    }

    /// <summary>
    /// Locks input and hides the bars, and persists the unlock only after the lock icon shake
    /// finishes.
    /// </summary>
    private IEnumerator ShakeAndUnlockGate(int cityIndex, string gate)
    {
        MainCameraObject.AllowInput = false;

        ShellManager.Inst.getPanel("PlayerHeader").TransitionOut();
        ShellManager.Inst.getPanel("NavBar").TransitionOut();

        yield return StartCoroutine(CityButtons[cityIndex].ShakeLockIcon(LockShakeDelay, UnlockIconDelay, UnlockShakeRadius));
        
        UnlockGate(gate);

        ShellManager.Inst.getPanel("PlayerHeader").TransitionIn();
        ShellManager.Inst.getPanel("NavBar").TransitionIn();

        MainCameraObject.AllowInput = true;
    }

    /// <summary>
    /// Marks the gate, saves the profile at once, then refreshes the buttons so the opened city
    /// becomes accessible.
    /// </summary>
    private void UnlockGate(string gate)
    {
        PlayerProfile.Inst.SetGateUnlocked(gate);

        PlayerProfile.Inst.SaveLocalProfile();

        ActivateCityButtons();
    }

    private bool IsDefinedCity(int i)
    {
        // The bounds check lets callers pass i + 1 past the end: with two cities, index 2 returns
        // false, which sends CheckNewCityUnlocks to the victory branch.
        return (i >= 0 && i < NumCities) && !string.IsNullOrEmpty(CityNames[i]);
    }
}
