/*
 * Drives a scrollable 3D city map whose root (TransRoot) slides along Z to show a long column of
 * level locations taken from a loaded backdrop prefab. A fixed pool of MinVisibleNodes node
 * objects is rebound to level locations by CityPanel as the view scrolls, while Update turns press
 * and drag input into an eased target and then a decaying glide, clamps it to the backdrop's
 * scroll limits, and writes CurrentZ into TransRoot each frame. LoadLevelBackdrop must run before
 * most other members, because City, CityPanel, the node pool and the UI bind transforms all come
 * from it. Coroutines animate level progress, a boss node hopping between levels, and its fading
 * destruction. HOTween drives the public fields CurrentZ and x/y/zPosition by name, so renaming
 * them breaks those tweens.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections;
using System.Collections.Generic;

public class CityMap3d : MonoBehaviour
{
    /// <summary>
    /// Distance in Z within which CenterOnLevelTransform with skipIfClose treats the view as
    /// already centered and skips the tween.
    /// </summary>
    private const int LEVEL_APPROX_CENTERED = 320;
    [SerializeField]
    private GameObject CityMap3dRoot;
    [SerializeField]
    private Transform TransRoot;
    [SerializeField]
    private GameObject Node;
    [SerializeField]
    private GameObject BossNode;
    [SerializeField]
    private Material OpaqueMaterial;
    [SerializeField]
    private Material TransparentMaterial;
    [SerializeField]
    private GameObject LevelBeatenPrefab;
    [SerializeField]
    private GameObject CurrentLevelPrefab;
    [SerializeField]
    private Vector2 TexOffsetBeaten = new Vector2(.37f, 0);
    [SerializeField]
    private Vector2 TexOffsetCurrent = new Vector2(.43f, 0);
    [SerializeField]
    private Vector2 TexOffsetLocked = new Vector2(.5f, 0);
    [SerializeField]
    private Mesh[] NodeMeshes = new Mesh[4];
    #region Editor Settings
    [SerializeField]
    private float lowCamOffset = 100.0f;
    [SerializeField]
    private float midCamOffset = 100.0f;
    [SerializeField]
    private float UINodeOffset = 100.0f;
    [SerializeField]
    private float UICollisionOffset = 50.0f;
    #endregion

    /// <summary>
    /// Size of the reusable node pool; pool slots are reached elsewhere as levelIndex %
    /// MinVisibleNodes.
    /// </summary>
    public int MinVisibleNodes = 8;
    // Dragging Sliding
    public bool AllowInput = true;
    [SerializeField]
    private float SpeedFactor = .5f;
    [SerializeField]
    private float ScrollDuration = .2f;
    [SerializeField]
    private float SlideGraphTrim = .2f;
    [SerializeField]
    private float SlideGraphHeight = 5.0f;
    [SerializeField]
    private float SlideGraphVelocity = 1.0f;
    /// <summary>
    /// Time left in the current drag ease; a negative value means the ease has finished and
    /// CurrentZ snaps to Destination.
    /// </summary>
    private float slideTime = -1.0f;

    [SerializeField]
    private float UnlockMoveDuration = 1.0f;
    [SerializeField]
    private float IntroInitialWait = .3f;
    [SerializeField]
    private float ZoomDistance = 40.0f;
    [SerializeField]
    private float IntroZoomDuration = .5f;
    [SerializeField]
    private float IntroAnimPause = 1.25f;
    [SerializeField]
    private float CameraShakeMagnitude = 10.0f;


    // Variables to keep track
    private NewCityMapPanel CityPanel;
    /// <summary>
    /// Levels whose nodes must stay hidden even when BindNodeToTransform rebinds a pool slot to
    /// them during scrolling.
    /// </summary>
    private List<int> DisabledLevels = new List<int>();

    private float BottomScrollLimit;
    private float TopScrollLimit;

    private CityBackdrop City;
    private Transform BossTravelNode;
    /// <summary>
    /// Maps each pool slot to the level index it currently shows; filled by BindNodeToTransform.
    /// </summary>
    private int[] NodeLevelIndex;
    private Transform[] LevelNodes;
    /// <summary>
    /// Indexed by level index, not pool slot; one empty transform per level location for UI
    /// anchoring and one for collision.
    /// </summary>
    private List<Transform> UIBindTransforms;
    private List<Transform> UIBindCollisions;
    private Transform ChallengeNode;
    private Transform ChallengeUIBind;
    private Transform ChallengeCollisionBind;
    /// <summary>
    /// Lowest level index whose node is in the visible window; Update moves it one step at a time
    /// and calls CityPanel.CycleNodes for each step.
    /// </summary>
    private int currentStartIndex;

    private Transform CurrentLevelEffects;

    public int NumTransforms
    {
        get
        {
            return City.LevelLocations.Length;
        }
    }
    public int FirstVisibleLevel
    {
        get
        {
            return currentStartIndex;
        }
    }

    #region Scroll Variables
    private float MoveStart;
    private float Destination;
    private float LastPosition;
    private float slideVelocity;
    public float CurrentZ;
    private bool mouseDown;
    #endregion
    #region Mutoroid Values
    [SerializeField]
    private float MutoChaseHeight;
    [SerializeField]
    private float MutoDieDuration;
    [SerializeField]
    private float MutoExpMeanDuration;
    [SerializeField]
    private float MutoExpDurationVariance;
    #endregion
    #region HideInInspectors
    [HideInInspector]
    public float xPosition;
    [HideInInspector]
    public float yPosition;
    [HideInInspector]
    public float zPosition;
    private Vector3 _initialPosition;
    #endregion
    #region Tween Callbacks
    private void Awake()
    {
        _initialPosition = transform.localPosition;
    }

    /// <summary>
    /// Restores the start position and zeroes all scroll state; Update clamps CurrentZ back into
    /// the scroll limits on its next frame if zero lies outside them.
    /// </summary>
    public void Reset()
    {
        AllowInput = true;
        transform.localPosition = _initialPosition;
        DisabledLevels.Clear();

        slideTime = 0;
        slideVelocity = 0;
        CurrentZ = 0;
        MoveStart = CurrentZ;
        Destination = CurrentZ;
        LastPosition = CurrentZ;
    }
    #endregion

    #region Unity Callbacks
    void Update()
    {
        // slideTime counts down every frame, even while input is off, so a pending ease ends on
        // its own.
        slideTime -= Time.deltaTime;
        if (AllowInput)
        {
            if (mouseDown)
            {
                if (slideTime >= 0)
                {
                    // Reduces to t = 1 - (slideTime/ScrollDuration)^2, an ease-out from MoveStart
                    // to Destination. With ScrollDuration 0.2 and slideTime 0.1: 0.5 squared is
                    // 0.25, so t = 0.75 and CurrentZ sits 75% of the way there.
                    float t = 1-((ScrollDuration - slideTime) / ScrollDuration);
                    t *= t;
                    t = 1 - t;
                    CurrentZ = MoveStart + (t * (Destination - MoveStart));
                    // Per-frame movement is kept so that releasing the press can carry it on as
                    // glide momentum.
                    slideVelocity = CurrentZ - LastPosition;
                }
                else
                {
                    CurrentZ = Destination;
                    slideVelocity = 0.0f;
                }
                LastPosition = CurrentZ;
            }
            else
            {
                // Move down the graph
                float sign = Mathf.Sign(slideVelocity);

                // Move along the curve of 1/x
                float distTraveled = SlideGraphHeight / Mathf.Abs(slideVelocity);
                distTraveled += Time.deltaTime * SlideGraphVelocity;
                slideVelocity = SlideGraphHeight / distTraveled;
                float travelVelocity = slideVelocity - SlideGraphTrim;
                if (travelVelocity > 0)
                {
                    CurrentZ += travelVelocity * sign;
                }
                slideVelocity *= sign;
            }

            // Restricts wrapping past the end points
            if (CurrentZ > BottomScrollLimit)
            {
                CurrentZ = BottomScrollLimit;
                Destination = BottomScrollLimit;
                slideTime = -1.0f;
            }
            if (CurrentZ < TopScrollLimit)
            {
                CurrentZ = TopScrollLimit;
                Destination = TopScrollLimit;
                slideTime = -1.0f;
            }
        }

        // Position the main object
        Vector3 currPos = TransRoot.localPosition;
        currPos.z = CurrentZ;
        TransRoot.localPosition = currPos;

        // Update Nodes - Approach node index will change
        // In case the camera goes "down" past the approach node
        while (currentStartIndex != 0 && City.LevelLocations[currentStartIndex - 1].localPosition.z > -GetLowerCamLimit())
        {
            CityPanel.CycleNodes(currentStartIndex--, false);
        }
        // In cse the camera goes "up" past the approach node
        while (currentStartIndex < City.LevelLocations.Length - MinVisibleNodes && City.LevelLocations[currentStartIndex].localPosition.z < -GetLowerCamLimit())
        {
            CityPanel.CycleNodes(currentStartIndex++, true);
        }
    }

    public void OnDoubleClick()
    {
        CityPanel.OnDoubleClick();
    }

    public void OnPress(bool isDown)
    {
        // The press state is recorded even while input is off, so a release during an animation is
        // not missed.
        mouseDown = isDown;
        if (!AllowInput)
        {
            return;
        }
        if (isDown)
        {
            // A new press stops any glide: the ease target is pinned to the current position and
            // the easing timer is refilled.
            MoveStart = CurrentZ;
            Destination = CurrentZ;
            slideTime = ScrollDuration;
            LastPosition = CurrentZ;
        }
        else
        {
            // On release only MoveStart is moved; the glide then starts from slideVelocity left by
            // the last drag frame.
            MoveStart = CurrentZ;
        }
    }

    public void OnDrag(Vector2 delta)
    {
        if (!AllowInput)
        {
            return;
        }
        MoveStart = CurrentZ;
        // Destination builds up across drag events. The vertical delta is scaled by screen height,
        // Defines.AR32.y and SpeedFactor, and each event restarts the ease from the current
        // position.
        Destination += (SpeedFactor * delta.y / Screen.height) * Defines.AR32.y;
        slideTime = ScrollDuration;
    }
    #endregion

    public void ActivateSelf(bool active)
    {
        // Only calls SetActive when the state actually changes.
        if (CityMap3dRoot.activeSelf != active)
        {
            CityMap3dRoot.SetActive(active);
        }
    }
    #region UI Bouding Functions
    /// <summary>
    /// Resolves a pool slot to the UI anchor of the level it is bound to; an index at or past the
    /// pool size gives null.
    /// </summary>
    public Transform GetNodeTransform(int nodeIndex)
    {
        if (nodeIndex < LevelNodes.Length)
        {
            return UIBindTransforms[NodeLevelIndex[nodeIndex]];
        }
        return null;
    }
    public Transform GetCollisionTransform(int nodeIndex)
    {
        if (nodeIndex < LevelNodes.Length)
        {
            return UIBindCollisions[NodeLevelIndex[nodeIndex]];
        }
        return null;
    }
    // We currently don't need to support having many challenge nodes; we should only be at a challenge one at a time
    public Transform GetChallengeUITransform()
    {
        return ChallengeUIBind;
    }
    public Transform GetChallengeCollisionTransform()
    {
        return ChallengeCollisionBind;
    }
    #endregion
    #region Update Map Functions
    public void BindNodeToTransform(int nodeIndex, int levelIndex, int meshIndex, bool boss = false)
    {
        // Records which level the slot now shows, moves the node onto that level location, and
        // takes the level's yaw. Boss nodes get yaw zero instead.
        NodeLevelIndex[nodeIndex] = levelIndex;
        LevelNodes[nodeIndex].localPosition = City.LevelLocations[levelIndex].localPosition;
        Vector3 eulerAngles = LevelNodes[nodeIndex].eulerAngles;
        if (!boss)
        {
            eulerAngles.y = City.LevelLocations[levelIndex].eulerAngles.y;
        }
        else
        {
            eulerAngles.y = 0;
        }
        LevelNodes[nodeIndex].eulerAngles = eulerAngles;
        LevelNodes[nodeIndex].GetComponent<MeshFilter>().mesh = NodeMeshes[meshIndex];
        // If needed disable here
        LevelNodes[nodeIndex].gameObject.SetActive(!DisabledLevels.Contains(levelIndex));
    }
    public void ActivateChallengeNode(bool active, Vector3 pos)
    {
        ChallengeNode.gameObject.SetActive(active);
        if (active)
        {
            // The position is only applied when showing; hiding leaves the node where it was.
            ChallengeNode.localPosition = pos;
        }
    }
    public void SetChallengeNodeTexture(Defines.CityNodeType type)
    {
        SetNodeTexture(ChallengeNode, type);
    }
    public void SetNodeTexture(int nodeIndex, Defines.CityNodeType type)
    {
        SetNodeTexture(LevelNodes[nodeIndex], type);
    }
    private void SetNodeTexture(Transform node, Defines.CityNodeType type)
    {
        // Node types that are not listed keep a zero offset.
        Vector2 texOffset = Vector2.zero;
        switch (type)
        {
            case Defines.CityNodeType.Unaccessible:
                texOffset = TexOffsetLocked;
                break;
            case Defines.CityNodeType.CurrentLevel:
                texOffset = TexOffsetCurrent;
                break;
            case Defines.CityNodeType.Beaten:
                texOffset = TexOffsetBeaten;
                break;
        }
        // Unity's renderer.material gives each renderer its own material instance, so the offset
        // changes only this node.
        node.renderer.material.SetTextureOffset("_MainTex", texOffset);
    }
    #endregion
    #region Level Loading
    public void LoadLevelBackdrop(string cityName)
    {
        if (CityPanel == null)
        {
            // CityPanel is fetched once and kept; the effects, animation and Update code rely on
            // it.
            CityPanel = (NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen");
        }

        if (City != null)
        {
            // Only one backdrop exists at a time; the old one is destroyed before the new one is
            // loaded.
            Destroy(City.gameObject);
        }

        // The backdrop prefab is found by its resource path built from the city name.
        Object backdrop = Resources.Load("Prefabs/Backgrounds/City Map Screen/" + cityName + "_city_backdrop");
        City = ((GameObject)Instantiate(backdrop)).GetComponent<CityBackdrop>();
        // Parenting under TransRoot makes the backdrop scroll together with the nodes.
        City.transform.parent = TransRoot;
        City.transform.localScale = Vector3.one;
        City.transform.localPosition = Vector3.zero;

        BottomScrollLimit = City.minScroll;
        TopScrollLimit = City.maxScroll;

        Initialize();

        // Sharing the level locations' parent puts the effect's localPosition in the same space as
        // LevelLocations[i].localPosition, which ActivateCurrentEffects relies on.
        CurrentLevelEffects.parent = City.LevelLocations[0].parent;
        CurrentLevelEffects.localScale = Vector3.one;
        CurrentLevelEffects.eulerAngles = new Vector3(90, 0, 0);
        ActivateCurrentEffects(false);

        // Frees assets that are no longer referenced, such as those of the destroyed backdrop.
        Resources.UnloadUnusedAssets();
    }
    private void Initialize()
    {
        // The pool, the boss travel node and the challenge node are created only on the first load
        // and reused for later cities. The challenge node is also built from the BossNode prefab.
        if (LevelNodes == null)
        {
            LevelNodes = new Transform[MinVisibleNodes];
            NodeLevelIndex = new int[MinVisibleNodes];
            for (int i = 0; i < MinVisibleNodes; i++)
            {
                LevelNodes[i] = Instantiate(Node).transform;
                LevelNodes[i].parent = TransRoot;
            }
            BossTravelNode = Instantiate(BossNode).transform;
            BossTravelNode.parent = TransRoot;
            ChallengeNode = Instantiate(BossNode).transform;
            ChallengeNode.parent = TransRoot;
            ChallengeNode.name = "ChallengeNode";
        }
        // On every load the pool gets the new city's node texture.
        for (int i = 0; i < MinVisibleNodes; i++)
        {
            LevelNodes[i].parent = TransRoot;
            LevelNodes[i].renderer.material.mainTexture = City.MapNodeTexture;
        }
        BossTravelNode.renderer.material = OpaqueMaterial;
        BossTravelNode.renderer.material.mainTexture = City.MapNodeTexture;
        BossTravelNode.gameObject.SetActive(false);

        ChallengeNode.renderer.material = OpaqueMaterial;
        ChallengeNode.renderer.material.mainTexture = City.MapNodeTexture;
        ChallengeNode.GetComponent<MeshFilter>().mesh = NodeMeshes[NewCityMapPanel.CHALLENGE_NODE_MESH_INDEX];
        ChallengeNode.gameObject.SetActive(false);

        // The current-level effect is created again here on every call and starts hidden.
        CurrentLevelEffects = Instantiate(CurrentLevelPrefab).transform;
        ActivateCurrentEffects(false);

        if (UIBindTransforms == null)
        {
            UIBindTransforms = new List<Transform>();
            UIBindCollisions = new List<Transform>();
            Vector3 pos;
            // For each level, two empty transforms are placed at the level's X/Z, one at height
            // UINodeOffset and one at UICollisionOffset, with zero rotation.
            foreach (Transform level in City.LevelLocations)
            {
                Transform copy = (new GameObject()).transform;
                copy.parent = TransRoot;
                pos = level.localPosition;
                pos.y = UINodeOffset;
                copy.localPosition = pos;
                copy.eulerAngles = Vector3.zero;
                UIBindTransforms.Add(copy);

                copy = (new GameObject()).transform;
                copy.parent = TransRoot;
                pos.y = UICollisionOffset;
                copy.localPosition = pos;
                copy.eulerAngles = Vector3.zero;
                UIBindCollisions.Add(copy);
            }
            ChallengeUIBind = (new GameObject()).transform;
            pos = Vector3.zero;
            pos.y = UINodeOffset;
            // The challenge anchors are children of the challenge node, so they follow it wherever
            // it is placed.
            ChallengeUIBind.parent = ChallengeNode;
            ChallengeUIBind.localPosition = pos;

            ChallengeCollisionBind = (new GameObject()).transform;
            pos = Vector3.zero;
            pos.y = UICollisionOffset;
            ChallengeCollisionBind.parent = ChallengeNode;
            ChallengeCollisionBind.localPosition = pos;
        }
        // Reuses the existing transforms and only adds more when a level needs them
        else
        {
            // Grows the lists to the new city's level count; spare entries from a larger earlier
            // city are left untouched.
            while (UIBindTransforms.Count < City.LevelLocations.Length)
            {
                Transform copy = (new GameObject()).transform;
                UIBindTransforms.Add(copy);

                copy = (new GameObject()).transform;
                UIBindCollisions.Add(copy);
            }
            for (int i = 0; i < City.LevelLocations.Length; ++i)
            {
                Transform copy = UIBindTransforms[i];
                copy.parent = TransRoot;
                Vector3 pos = City.LevelLocations[i].localPosition;
                pos.y = UINodeOffset;
                copy.localPosition = pos;
                copy.eulerAngles = Vector3.zero;

                copy = UIBindCollisions[i];
                copy.parent = TransRoot;
                pos = City.LevelLocations[i].localPosition;
                pos.y = UICollisionOffset;
                copy.localPosition = pos;
                copy.eulerAngles = Vector3.zero;
            }
        }
    }
    #endregion

    #region Animation Functions
    public int GetCurrentStartIndex()
    {
        // Among the levels bound to pool slots, finds the one with the lowest Z. The last level is
        // the starting candidate, and the result is a level index, not a slot.
        int min = City.LevelLocations.Length - 1;
        for (int i = 0; i < NodeLevelIndex.Length; i++)
        {
            if (City.LevelLocations[NodeLevelIndex[i]].localPosition.z < City.LevelLocations[min].localPosition.z)
            {
                min = NodeLevelIndex[i];
            }
        }
        return min;
    }

    public void CenterOnNode(int nodeIndex)
    {
        Transform levelRoot = GetNodeTransform(nodeIndex);
        // Target Z is the negation of the anchor's depth plus UINodeOffset minus midCamOffset.
        // With Z 500 and both offsets at 100, that gives -500, which is then clamped into the
        // scroll limits.
        float centerOn = -(levelRoot.localPosition.z + UINodeOffset - midCamOffset);
        if (centerOn > BottomScrollLimit)
        {
            centerOn = BottomScrollLimit;
        }
        if (centerOn < TopScrollLimit)
        {
            centerOn = TopScrollLimit;
        }
        Vector3 center = Vector3.zero;
        center.z = centerOn;
        // Snaps without tweening; Destination and CurrentZ are set too, so Update does not pull
        // the view back.
        TransRoot.localPosition = center;
        Destination = centerOn;
        CurrentZ = centerOn;

        currentStartIndex = GetCurrentStartIndex();
    }

    private float GetLowerCamLimit()
    {
        // Node cycling in Update measures against this: the root's Z plus lowCamOffset.
        return TransRoot.localPosition.z + lowCamOffset;
    }

    private IEnumerator MoveBossNode(Vector3 dest)
    {
        // The position is copied into public fields because HOTween tweens members of this object
        // by name; the loops below copy them back onto the node.
        xPosition = BossTravelNode.localPosition.x;
        yPosition = BossTravelNode.localPosition.y;
        zPosition = BossTravelNode.localPosition.z;
        TweenParms parms = new TweenParms().Prop("xPosition", dest.x).Ease(EaseType.EaseInOutSine);
        HOTween.To(this, UnlockMoveDuration, parms);
        parms = new TweenParms().Prop("zPosition", dest.z).Ease(EaseType.EaseInOutSine);
        HOTween.To(this, UnlockMoveDuration, parms);
        // The rise to MutoChaseHeight above the target takes the first half of the move and the
        // fall takes the second half, so together with X/Z the node hops in an arc.
        parms = new TweenParms().Prop("yPosition", dest.y + MutoChaseHeight).Ease(EaseType.EaseOutCirc);
        Tweener tween = HOTween.To(this, UnlockMoveDuration / 2, parms);
        Vector3 pos = Vector3.zero;
        while (!tween.isComplete)
        {
            pos.x = xPosition;
            pos.y = yPosition;
            pos.z = zPosition;
            BossTravelNode.localPosition = pos;
            yield return null;
        }
        parms = new TweenParms().Prop("yPosition", dest.y).Ease(EaseType.EaseInCirc);
        tween = HOTween.To(this, UnlockMoveDuration / 2, parms);
        while (!tween.isComplete)
        {
            pos.x = xPosition;
            pos.y = yPosition;
            pos.z = zPosition;
            BossTravelNode.localPosition = pos;
            yield return null;
        }
        // Snaps exactly onto the target once the tweens end.
        BossTravelNode.localPosition = dest;
        AudioController.Play("sfx_Godzilla_footstep_random");
    }

    public IEnumerator AnimateLevelProgress(int beatenLevel, int currentLevel)
    {
        // The beaten effect is started without waiting, so it plays while the view scrolls to the
        // new level.
        StartCoroutine(PerformLevelBeaten(beatenLevel));
        if (beatenLevel != currentLevel)
        {
            ActivateCurrentEffects(false);
            yield return StartCoroutine(MoveToLevel(currentLevel));
            yield return StartCoroutine(PerformUnlockLevel(currentLevel));
        }
    }

    public IEnumerator MoveToLevel(int levelIndex, bool skipIfClose = false)
    {
        yield return StartCoroutine(CenterOnLevelTransform(City.LevelLocations[levelIndex], skipIfClose));
    }
    public IEnumerator MoveToChallengeLevel(bool skipIfClose = false)
    {
        yield return StartCoroutine(CenterOnLevelTransform(ChallengeNode, skipIfClose));
    }

    public IEnumerator CenterOnLevelTransform(Transform target, bool skipIfClose = false)
    {
        // Same centering formula and clamping as CenterOnNode, but CurrentZ is tweened over
        // UnlockMoveDuration instead of set at once.
        float offset = -(target.localPosition.z + UINodeOffset - midCamOffset);

        if (offset > BottomScrollLimit)
        {
            offset = BottomScrollLimit;
        }
        if (offset < TopScrollLimit)
        {
            offset = TopScrollLimit;
        }

        if (!skipIfClose || Mathf.Abs(CurrentZ - offset) >= LEVEL_APPROX_CENTERED)
        {
            TweenParms parms = new TweenParms().Prop("CurrentZ", offset).Ease(EaseType.EaseInOutSine);
            Tweener dropTween = HOTween.To(this, UnlockMoveDuration, parms);

            while (!dropTween.isComplete)
            {
                yield return null;
            }
        }

        // Pinning the drag state to the result stops a later release or ease from pulling the view
        // back toward an old target.
        MoveStart = CurrentZ;
        Destination = CurrentZ;
        LastPosition = CurrentZ;
    }

    private IEnumerator PerformLevelBeaten(int absoluteIndex)
    {
        ParticleSystem LevelBeatenParts = Instantiate(LevelBeatenPrefab).GetComponent<ParticleSystem>();
        // Placed under the level locations' parent so the level's localPosition can be used
        // directly.
        LevelBeatenParts.transform.parent = City.LevelLocations[0].parent;
        LevelBeatenParts.transform.localScale = Vector3.one;
        LevelBeatenParts.transform.localPosition = City.LevelLocations[absoluteIndex].localPosition;
        LevelBeatenParts.Play();

        // Waits until the particles stop playing or the object is destroyed elsewhere, then
        // removes it.
        while (LevelBeatenParts != null && LevelBeatenParts.isPlaying)
        {
            yield return null;
        }

        if (LevelBeatenParts != null)
        {
            Destroy(LevelBeatenParts.gameObject);
        }
    }
    private IEnumerator PerformUnlockLevel(int absoluteIndex)
    {
        ActivateCurrentEffects(true, absoluteIndex);
        yield break;
    }

    public void ActivateCurrentEffects(bool active, int absoluteIndex = -1)
    {
        // A false flag, the default -1 or an out-of-range index all take the hide branch, which
        // also clears the panel's current-level button.
        if (active && absoluteIndex >= 0 && absoluteIndex < City.LevelLocations.Length)
        {
            Vector3 pos = City.LevelLocations[absoluteIndex].localPosition;
            // Raised 10 units above the level location.
            pos.y += 10;
            CurrentLevelEffects.localPosition = pos;
            CurrentLevelEffects.gameObject.SetActive(true);
            CityPanel.SetCurrentLevelButton(true, CurrentLevelEffects);
        }
        else
        {
            CurrentLevelEffects.gameObject.SetActive(false);
            CityPanel.SetCurrentLevelButton(false, null);
        }
    }
    #endregion

    #region Mutoroid Destruction
    public IEnumerator DoMutoDestruction(int bossMesh)
    {
        // The boss appears on the last level using the transparent material so its alpha can fade.
        BossTravelNode.GetComponent<MeshFilter>().mesh = NodeMeshes[bossMesh];
        BossTravelNode.localPosition = City.LevelLocations[City.LevelLocations.Length - 1].localPosition;
        BossTravelNode.renderer.material = TransparentMaterial;
        BossTravelNode.renderer.material.mainTexture = City.MapNodeTexture;
        BossTravelNode.gameObject.SetActive(true);
        SetNodeTexture(BossTravelNode, Defines.CityNodeType.Beaten);

        ActivateCurrentEffects(false);

        int lastNodeIndex = City.LevelLocations.Length - 1;
        // Hides the pool slot for the last level, reached by the levelIndex % MinVisibleNodes
        // mapping.
        int curNodeIndex = lastNodeIndex % MinVisibleNodes;

        LevelNodes[curNodeIndex].gameObject.SetActive(false);

        StartCoroutine(ShakeCity(MutoDieDuration));
        // Uses real time, so the fade and explosions run on an unscaled clock. The first explosion
        // fires at once because explosionTime starts at now.
        float finalTime = Time.realtimeSinceStartup + MutoDieDuration;
        float explosionTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < finalTime)
        {
            if (Time.realtimeSinceStartup >= explosionTime)
            {
                StartCoroutine(PerformLevelBeaten(lastNodeIndex));
                // The next explosion comes after the mean plus or minus the variance. With mean
                // 0.5 and variance 0.2 that is 0.3 to 0.7 seconds.
                explosionTime = Time.realtimeSinceStartup + MutoExpMeanDuration + Random.Range(-1.0f, 1.0f) * MutoExpDurationVariance;
            }
            Color col = BossTravelNode.renderer.material.GetColor("_Color");
            // Alpha falls linearly from 1 to 0 over MutoDieDuration.
            col.a = (finalTime - Time.realtimeSinceStartup) / MutoDieDuration;
            BossTravelNode.renderer.material.SetColor("_Color", col);
            yield return null;
        }
        BossTravelNode.gameObject.SetActive(false);

        // Alpha is put back to 1 after hiding so the node's material is not left transparent.
        Color unalphaCol = BossTravelNode.renderer.material.GetColor("_Color");
        unalphaCol.a = 1.0f;
        BossTravelNode.renderer.material.SetColor("_Color", unalphaCol);
    }
    private IEnumerator ShakeCity(float shakeTime)
    {
        Vector3 centralPos = TransRoot.localPosition;
        float endTime = Time.realtimeSinceStartup + shakeTime;
        while (Time.realtimeSinceStartup < endTime)
        {
            // Shake radius shrinks linearly from CameraShakeMagnitude to zero over shakeTime, and
            // the start position is restored at the end.
            float updatedFactor = CameraShakeMagnitude * (endTime - Time.realtimeSinceStartup) / shakeTime;
            TransRoot.localPosition = centralPos + Random.insideUnitSphere * updatedFactor;
            yield return new WaitForEndOfFrame();
        }
        TransRoot.localPosition = centralPos;
    }
    #region Interactive Scroll-In
    public IEnumerator DoMutoAnimation(int prevLevel, int nextBossLevel, int bossMesh = -1)
    {
        // A negative bossMesh skips the boss chase and plays only the zoom-and-shake intro.
        bool doChase = bossMesh >= 0;
        if (doChase)
        {
            AudioController.Play(CityPanel.CurrentCity.MonsterArrivalSound);
            yield return StartCoroutine(ShakeCity(IntroAnimPause));
            BossTravelNode.GetComponent<MeshFilter>().mesh = NodeMeshes[bossMesh];
            BossTravelNode.renderer.material = OpaqueMaterial;
            BossTravelNode.renderer.material.mainTexture = City.MapNodeTexture;
            BossTravelNode.localPosition = City.LevelLocations[prevLevel].localPosition;
            BossTravelNode.gameObject.SetActive(true);
            SetNodeTexture(BossTravelNode, Defines.CityNodeType.Beaten);

            ActivateCurrentEffects(false);

            // Both levels go into DisabledLevels so rebinding during the scroll keeps them hidden.
            // The checks below also hide their pool slots right away if those levels are in the
            // visible window.
            DisabledLevels.Add(prevLevel);
            DisabledLevels.Add(nextBossLevel);
            if (currentStartIndex <= prevLevel && currentStartIndex + MinVisibleNodes > prevLevel)
            {
                LevelNodes[prevLevel % MinVisibleNodes].gameObject.SetActive(false);
            }
            if (currentStartIndex <= nextBossLevel && currentStartIndex + MinVisibleNodes > nextBossLevel)
            {
                LevelNodes[nextBossLevel % MinVisibleNodes].gameObject.SetActive(false);
            }
        }

        yield return new WaitForSeconds(IntroInitialWait);
        if (doChase)
        {
            // Not awaited: the boss hop and the camera scroll to the boss level run side by side.
            StartCoroutine(MoveBossNode(City.LevelLocations[nextBossLevel].localPosition));
        }
        yield return StartCoroutine(MoveToLevel(nextBossLevel));

        if (doChase)
        {
            // Once the boss arrives, its node switches to the locked look and the level it left is
            // shown again.
            SetNodeTexture(BossTravelNode, Defines.CityNodeType.Unaccessible);
            if (DisabledLevels.Contains(prevLevel))
            {
                DisabledLevels.Remove(prevLevel);
            }
            if (currentStartIndex <= prevLevel && currentStartIndex + MinVisibleNodes > prevLevel)
            {
                LevelNodes[prevLevel % MinVisibleNodes].gameObject.SetActive(true);
            }
        }

        Vector3 resetPos = transform.localPosition;
        Vector3 zoomPos = resetPos;
        // Moves the whole map down and forward by ZoomDistance as a zoom toward the boss.
        zoomPos.y -= ZoomDistance;
        zoomPos.z += ZoomDistance;

        TweenParms parms = new TweenParms().Prop("localPosition", zoomPos).Ease(EaseType.EaseOutSine);
        Tweener PosTween = HOTween.To(transform, IntroZoomDuration, parms);
        while (!PosTween.isComplete)
        {
            yield return null;
        }

        if (!doChase)
        {
            AudioController.Play(CityPanel.CurrentCity.MonsterArrivalSound);
        }
        yield return StartCoroutine(ShakeCity(IntroAnimPause));

        parms = new TweenParms().Prop("localPosition", resetPos).Ease(EaseType.EaseInSine);
        // The zoom-back tween is not awaited; it runs while the view scrolls to prevLevel + 1.
        PosTween = HOTween.To(transform, IntroAnimPause, parms);
        yield return StartCoroutine(MoveToLevel(prevLevel + 1));

        if (doChase)
        {
            // Clears the hold on the boss level, shows its node again if visible, hides the travel
            // node, and marks prevLevel + 1 as the current level.
            if (DisabledLevels.Contains(nextBossLevel))
            {
                DisabledLevels.Remove(nextBossLevel);
            }
            if (currentStartIndex <= nextBossLevel && currentStartIndex + MinVisibleNodes > nextBossLevel)
            {
                LevelNodes[nextBossLevel % MinVisibleNodes].gameObject.SetActive(true);
            }

            BossTravelNode.gameObject.SetActive(false);
            ActivateCurrentEffects(true, prevLevel + 1);
        }
    }
    #endregion
    #endregion
}
