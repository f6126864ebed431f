/*
 * Drives one level node on the city map. UIFollowTarget components place it over a 3D node
 * transform, and Update scales it by its vertical screen position. A BindTo overload sets it up as
 * a regular level, a gate or a daily challenge, showing stars, lock state, first-encounter icons
 * and up to three friend photos. The node index must be set before binding, because BindTo uses it
 * to look up transforms and textures. BindTo also stores the city map panel that
 * RefreshFriendPhotos and UpdateImage read later. Reset clears the level name, so the next bind
 * counts as a new level and refreshes the photos.
 */
using UnityEngine;
using System;

public class LevelNode : MonoBehaviour
{
    [SerializeField]
    private UIFollowTarget followTargetUI;
    [SerializeField]
    private Transform followAnchor;
    [SerializeField]
    private UIFollowTarget followTargetCollision;
    [SerializeField]
    private float NodeScaleMax = 1f;
    [SerializeField]
    private float NodeScaleBottomLimit = 1f;
    [SerializeField]
    private float NodeScaleMin = 1f;
    [SerializeField]
    private float NodeScaleTopLimit = 1f;
    [SerializeField]
    private GameObject NodeButtonOb;
    [SerializeField]
    private UILabel LevelNameLabel;
    [SerializeField]
    private UISprite[] IconSprites;
    [SerializeField]
    private int IconSpacing;
    [SerializeField]
    private int IconWidth;
    [SerializeField]
    private UISprite LockSprite;
    [SerializeField]
    private UILabel GateStarLabel;
    [SerializeField]
    private GameObject StarsAnchor;
    [SerializeField]
    private UISprite[] StarSprites;
    [SerializeField]
    private UISprite[] ColorizedBorders;
    [SerializeField]
    private Color LevelBorderColor;
    [SerializeField]
    private GameObject ChallengeGroup;
    [SerializeField]
    private TweenColor[] BorderColorTweens;
    /// <summary>
    /// Both colour arrays are indexed by the integer value of the level's ChallengeType.
    /// </summary>
    [SerializeField]
    private Color[] ChallengeColorsBase;    // in order of Defines.ChallengeType
    [SerializeField]
    private Color[] ChallengeColorsPulse;   // in order of Defines.ChallengeType
    [SerializeField]
    private UILabel ChallengeTimer;
    [SerializeField]
    private GameObject SocialFlyoutButton;
    /// <summary>
    /// Caps the friend photos per node; the first-encounter icon loop in BindTo also uses it as the
    /// icon slot count.
    /// </summary>
    private const int NumFriends = 3;
    [SerializeField]
    private UITexture[] SocialPhotos;
    [SerializeField]
    private GameObject[] SocialPhotoContainers;
    [SerializeField]
    private Vector3[] SocialClosedPositions;
    [SerializeField]
    private Vector3[] SocialOpenPositions;    
    
    private bool _flyoutIsOpen = false;

    [HideInInspector]
    public int CurrentStars = 0;
    [HideInInspector]
    public int CurrentMaxScore = 0;
    [HideInInspector]
    public Defines.CityNodeType CurrentAccessibility;

    private string myLevelName;
    private int myNodeIndex;

    private static Color LockedColor = new Color(0.328f, 0.514f, 0.557f);
    private static Color NameUnlockedColor = new Color(221f / 255f, 230f / 255f, 242f / 255f);

    private NewCityMapPanel _cityMapPanel;

    public bool FlyoutIsOpen
    {
        get { return _flyoutIsOpen; }
    }

    public string LevelName
    {
        get { return myLevelName; }
    }

    public int MyNodeIndex 
    {
        set { myNodeIndex = value; }
    }

    /// <summary>
    /// Clearing myLevelName makes the next BindTo see a changed name and call RefreshFriendPhotos.
    /// </summary>
    public void Reset()
    {
        myLevelName = string.Empty;
        foreach (UITexture photo in this.SocialPhotos)
        {
            photo.mainTexture = null;
        }
        this.SocialFlyoutButton.SetActive(false);
        foreach (GameObject go in this.SocialPhotoContainers)
        {
            go.SetActive(false);
        }
    }
    public void SetupFollowCameras(Camera cam_3d, Camera cam_2d, Transform uiTarget, Transform collTarget)
    {
        followTargetUI.gameCamera = cam_3d;
        followTargetUI.uiCamera = cam_2d;
        followTargetUI.target = uiTarget;

        followTargetCollision.gameCamera = cam_3d;
        followTargetCollision.uiCamera = cam_2d;
        followTargetCollision.target = collTarget;
    }

    /// <summary>
    /// Picks a scale from the node's normalized height: at or below the bottom limit it uses
    /// NodeScaleMax, at or above the top limit NodeScaleMin, and in between it interpolates
    /// linearly. With limits 0.2 and 0.8, scales 1.5 and 1.0, and height 0.5, the fraction is (0.6
    /// - 0.3) / 0.6 = 0.5, giving a scale of 1.25. If both limits are equal, the interpolation
    /// branch is never reached, so yRange is never zero there.
    /// </summary>
    void Update()
    {
        // make nodes bigger the lower they're closer to the bottom:
        float uiScale = 1.0f;
        float normHeight = 0.5f + (followTargetUI.transform.localPosition.y / Defines.AR32.y); // this should be in normalized view coordinates (0 - bottom, 0.5 middle, 1 top)
        if (normHeight <= NodeScaleBottomLimit)
            uiScale = NodeScaleMax;
        else if (normHeight >= NodeScaleTopLimit)
            uiScale = NodeScaleMin;
        else  // lerp the scale based on its fraction between the bottom and top
        {
            float yRange = NodeScaleTopLimit - NodeScaleBottomLimit;
            float scaleRange = NodeScaleMax - NodeScaleMin;
            float fraction = (yRange - (normHeight - NodeScaleBottomLimit)) / yRange;

            uiScale = NodeScaleMin + (scaleRange * fraction);
        }

        followAnchor.localScale = Vector3.one * uiScale;
    }

    /// <summary>
    /// Only subscribes when a challenge is available. The callback removes itself after one
    /// server-time reply and writes the formatted remaining time into the timer label.
    /// </summary>
    public void UpdateChallengeTimerAsync()
    {
        if (ChallengeMgr.Inst.IsChallengeAvailable())
        {
            WSApp.Inst.ServerTimeUpdatedEvent += UpdateChallengeTimerCallback;
            WSApp.Inst.GetServerTime(false);
        }
    }

    private void UpdateChallengeTimerCallback(DateTime cur_time, WSApp.StatusCode status_code)
    {
        WSApp.Inst.ServerTimeUpdatedEvent -= UpdateChallengeTimerCallback;
        ChallengeTimer.text = ChallengeMgr.Inst.GetFormattedRemainingChallengeTime(cur_time);
    }

    /// <summary>
    /// Callback for GetFriendImage. It looks up the friend list for the level bound at reply time
    /// and sets the photo only in the slot, among the first three, whose friend Id matches.
    /// </summary>
    private void UpdateImage(string id, Texture2D texture)
    {
        if (_cityMapPanel.FriendProgress.ContainsKey(myLevelName))
        {
            for (int i = 0; i < NumFriends; ++i)
            {
                if (_cityMapPanel.FriendProgress[myLevelName].Count > i && _cityMapPanel.FriendProgress[myLevelName][i].Id == id)
                {
                    this.SocialPhotos[i].mainTexture = texture;
                }
            }
        }
    }

    /// <summary>
    /// Hides the flyout button and all photo containers first. The button reappears only when the
    /// level has more than one friend entry. For each of the first three entries it clears the old
    /// texture, shows the container at its closed position and requests a 100x100 image that
    /// UpdateImage assigns later. Needs _cityMapPanel, which BindTo sets.
    /// </summary>
    public void RefreshFriendPhotos()
    {
        this.SocialFlyoutButton.SetActive(false);
        foreach (GameObject go in this.SocialPhotoContainers)
        {
            go.SetActive(false);
        }

        if (_cityMapPanel.FriendProgress.ContainsKey(myLevelName))
        {
            if (_cityMapPanel.FriendProgress[myLevelName].Count > 1)
                this.SocialFlyoutButton.SetActive(true);

            for (int i = 0; i < NumFriends; ++i)
            {           
                this.SocialPhotos[i].mainTexture = null;
                if (_cityMapPanel.FriendProgress[myLevelName].Count > i)
                {
                    this.SocialPhotoContainers[i].SetActive(true);
                
                    this.SocialPhotoContainers[i].transform.localPosition = this.SocialClosedPositions[i];

                    WSApp.Inst.GetFriendImage(_cityMapPanel.FriendProgress[myLevelName][i].Id, UpdateImage, 100, 100);
                }
            }
        }
    }

    /// <summary>
    /// Rebinds the current level with new accessibility. The name does not change, so friend photos
    /// are not refreshed.
    /// </summary>
    public void BindTo(Defines.CityNodeType myType)
    {
        BindTo(this.myLevelName, myType);
    }

    public void BindTo(string lvl, Defines.CityNodeType myType)
    {
        // Computed before myLevelName is overwritten, so photos refresh only when the bound level
        // actually changes.
        bool isNewLevel = myLevelName != lvl;
        myLevelName = lvl;
        this.CurrentAccessibility = myType;

		_cityMapPanel = (NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen");
        // The node texture is left untouched when the accessibility is the enum's default value.
        if(this.CurrentAccessibility != default(Defines.CityNodeType))
            _cityMapPanel.CityManager.SetNodeTexture(this.myNodeIndex, this.CurrentAccessibility);
		followTargetUI.target = _cityMapPanel.CityManager.GetNodeTransform(myNodeIndex);
        followTargetCollision.target = _cityMapPanel.CityManager.GetCollisionTransform(myNodeIndex);
        
        // Stops any challenge colour pulse and restores the plain border colour, since the same
        // node may previously have been bound to a challenge.
        foreach(TweenColor tween in this.BorderColorTweens)
            tween.enabled = false;

        foreach(UISprite border in this.ColorizedBorders)
            border.color = LevelBorderColor;

        if (isNewLevel)
            this.RefreshFriendPhotos();

        ChallengeGroup.SetActive(false);
        // An unbeaten gate shows a lock and the gate's star requirement, falling back to "000"
        // when the city has no entry. A beaten gate hides the node button entirely.
        if (IsGate())
        {
            // gate
            if(myType != Defines.CityNodeType.Beaten)
            {
                NodeButtonOb.SetActive(true);
                LevelNameLabel.gameObject.SetActive(false);
                LockSprite.gameObject.SetActive(true);

                if (_cityMapPanel.CurrentCity.GateLevelReqs.ContainsKey(this.myLevelName))
                    GateStarLabel.text = _cityMapPanel.CurrentCity.GateLevelReqs[this.myLevelName].ToString();
                else
                    GateStarLabel.text = "000";

                for(int i=0; i<this.IconSprites.Length; ++i)
                    this.IconSprites[i].gameObject.SetActive(false);

                // This branch excludes Beaten, so the name gets the unlocked colour only for
                // CurrentLevel.
                if(this.CurrentAccessibility == Defines.CityNodeType.Beaten || this.CurrentAccessibility == Defines.CityNodeType.CurrentLevel)
                    this.LevelNameLabel.color = NameUnlockedColor;
                else
                    this.LevelNameLabel.color = LockedColor;

                StarsAnchor.SetActive(false);
            }
            else
            {
                NodeButtonOb.SetActive(false);
            }
        }
        else
        {
            // node
            NodeButtonOb.SetActive(true);
            
            LevelDef def = GameMgr.Inst.LoadLevelDef(myLevelName);
            
            this.CurrentMaxScore = PlayerProfile.Inst.GetLevelScore(myLevelName);
            // Stars come from the best stored score against the level's thresholds. With
            // thresholds 10000, 15000 and 20000, a score of 16000 gives 2 stars.
            if(CurrentMaxScore >= def.ThirdStarGoalScore)
                this.CurrentStars = 3;
            else if(CurrentMaxScore >= def.SecondStarGoalScore)
                this.CurrentStars = 2;
            else if(CurrentMaxScore >= def.FirstStarGoalScore)
                this.CurrentStars = 1;
            else
                this.CurrentStars = 0;

            LevelNameLabel.gameObject.SetActive(true);
            LockSprite.gameObject.SetActive(false);
            // Drops the first five characters and any leading zeros, e.g. "ABCDE012" shows "12". A
            // name shorter than five characters makes Substring throw, and an all-zero suffix
            // leaves an empty label.
            LevelNameLabel.text = LevelName.Substring(5).TrimStart(new char[] { '0' });

            // Locked levels show three empty stars tinted with LockedColor. Beaten levels fill one
            // star per earned star. Other accessible levels show three empty white stars.
            if (this.CurrentAccessibility == Defines.CityNodeType.Unaccessible)
            {
                LevelNameLabel.color = LockedColor;
                StarsAnchor.SetActive(true);

                StarSprites[0].spriteName = "star_empty_small";
                StarSprites[1].spriteName = "star_empty_small";
                StarSprites[2].spriteName = "star_empty_small";

                StarSprites[0].color = LockedColor;
                StarSprites[1].color = LockedColor;
                StarSprites[2].color = LockedColor;
            }
            else
            {
                StarsAnchor.SetActive(true);
                if (this.CurrentAccessibility == Defines.CityNodeType.Beaten)
                {
                    StarSprites[0].spriteName = CurrentStars > 0 ? "star_filled" : "star_empty_small";
                    StarSprites[1].spriteName = CurrentStars > 1 ? "star_filled" : "star_empty_small";
                    StarSprites[2].spriteName = CurrentStars > 2 ? "star_filled" : "star_empty_small";

                    StarSprites[0].color = Color.white;
                    StarSprites[1].color = Color.white;
                    StarSprites[2].color = Color.white;
                }
                else
                {
                    StarSprites[0].spriteName = "star_empty_small";
                    StarSprites[1].spriteName = "star_empty_small";
                    StarSprites[2].spriteName = "star_empty_small";

                    StarSprites[0].color = Color.white;
                    StarSprites[1].color = Color.white;
                    StarSprites[2].color = Color.white;
                }

                LevelNameLabel.color = NameUnlockedColor;
            }

            // Levels with no score yet show first-encounter icons from a comma-separated list; the
            // list must not have more entries than IconSprites.
            if (PlayerProfile.Inst.GetLevelScore(def.LevelID) <= 0) // unbeaten level
            {
                string[] spriteNames = GameMgr.Inst.FirstEncounterIconForLevel(def.LevelID).Split(new Char[] { ',' });
                for (int i = 0; i < spriteNames.Length; ++i)
                {
                    if (spriteNames[i] != string.Empty)
                    {
                        IconSprites[i].gameObject.SetActive(true);
                        IconSprites[i].spriteName = spriteNames[i];
                        IconSprites[i].MakePixelPerfect();
                        // keep a consistent width while keeping the aspect ratio
                        float ratio = (float)IconWidth / (float)IconSprites[i].width;
                        IconSprites[i].width = IconWidth;
                        IconSprites[i].height = Mathf.RoundToInt(ratio * IconSprites[i].height);
                        // Centres the row on zero: with three names and spacing 40, x is -40, 0
                        // and 40. Empty names still take a slot, which leaves a gap.
                        IconSprites[i].transform.localPosition = new Vector3(IconSpacing * (i - 0.5f * (spriteNames.Length - 1)), 0f, 0f);
                    }
                    else
                    {
                        IconSprites[i].gameObject.SetActive(false);
                    }
                }
                // Hides unused slots from the list length up to index 2.
                for (int i = spriteNames.Length; i < NumFriends; ++i)
                {
                    IconSprites[i].gameObject.SetActive(false);
                }
            }
            else
            {
                foreach (UISprite icon in IconSprites)
                    icon.gameObject.SetActive(false);
            }
        }

        // update description text
        this.CurrentMaxScore = PlayerProfile.Inst.GetLevelScore(LevelName); // could be a challenge
    }

    /// <summary>
    /// Binds the node to a challenge. It returns early without changes when the challenge's
    /// location has no node data. It also returns after the name is set but before any display
    /// change when the level definition fails to load. Otherwise it activates the challenge node at
    /// today's position and plays the border pulse.
    /// </summary>
    public void BindTo(ChallengeData challenge)
    {
        bool isNewLevel = myLevelName != challenge.LevelID;
        ChallengeNodeData nodeData = ChallengeMgr.Inst.GetActiveChallengeNode(challenge.LevelLocation);
        if (nodeData == null)
            return;  // no node data found

        // set the active challenge node
        myLevelName = challenge.LevelID;

        LevelDef level = GameMgr.Inst.LoadLevelDef(myLevelName);
        if (level == null)
            return;  // No level data

        _cityMapPanel = (NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen");

        _cityMapPanel.CityManager.ActivateChallengeNode(true, nodeData.TodaysPos);

        this.ChallengeGroup.SetActive(true);

        // Bounds checking uses only ChallengeColorsBase, so ChallengeColorsPulse must be at least
        // as long.
        if ((int)level.ChallengeType < this.ChallengeColorsBase.Length)
        {
            // 'tween' the colors so they pulse
            foreach (TweenColor tween in this.BorderColorTweens)
            {
                tween.from = this.ChallengeColorsBase[(int)level.ChallengeType];
                tween.to = this.ChallengeColorsPulse[(int)level.ChallengeType];
                tween.Reset();
                tween.PlayForward();
            }
        }

        // set availability status
        if (PlayerProfile.Inst.GetLevelScore(nodeData.TodaysLevelReq) > 0)
            this.CurrentAccessibility = Defines.CityNodeType.CurrentLevel;
        else
            this.CurrentAccessibility = Defines.CityNodeType.Unaccessible;

        _cityMapPanel.CityManager.SetChallengeNodeTexture(this.CurrentAccessibility);

        if (isNewLevel)
            this.RefreshFriendPhotos();

        NodeButtonOb.SetActive(true);
        foreach (UISprite icon in IconSprites)
            icon.gameObject.SetActive(false);
        LevelNameLabel.gameObject.SetActive(false);
        LockSprite.gameObject.SetActive(false);
        StarsAnchor.SetActive(false);

        // update description text
        this.CurrentMaxScore = PlayerProfile.Inst.GetLevelScore(LevelName); // could be a challenge

        if (this.CurrentMaxScore >= level.ThirdStarGoalScore)
            this.CurrentStars = 3;
        else if (this.CurrentMaxScore >= level.SecondStarGoalScore)
            this.CurrentStars = 2;
        else if (this.CurrentMaxScore >= level.FirstStarGoalScore)
            this.CurrentStars = 1;
        else
            this.CurrentStars = 0;
    }

    /// <summary>
    /// Moves only containers that RefreshFriendPhotos activated. The state flag is recorded even if
    /// none are active.
    /// </summary>
    public void SetFlyoutState(bool open)
    {
        for (int i = 0; i < NumFriends; ++i)
        {
            if (this.SocialPhotoContainers[i].activeSelf)
            {
                this.SocialPhotoContainers[i].transform.localPosition = open ? this.SocialOpenPositions[i] : this.SocialClosedPositions[i];
            }
        }

        _flyoutIsOpen = open;
    }
    public void ActivateUIFollow(bool active)
    {
        followTargetUI.enabled = active;
        followTargetCollision.enabled = active;
    }

    /// <summary>
    /// Case-sensitive substring test on the bound level name.
    /// </summary>
    public bool IsGate()
    {
        return myLevelName.Contains("GATE");
    }
}
