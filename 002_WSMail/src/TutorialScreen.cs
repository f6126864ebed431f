/*
 * Runs scripted, step-by-step tutorials over the match board and the shell menus. A static entry
 * point (ActivateTutorial, ActivateBoostTutorial or ActivateChallengeTutorial) picks a Tutorial
 * value, and CreateTutorial asks CommonScreensMgr to build the screen. InitializeTutorial then
 * binds a Progress and Update delegate pair and runs the first step. Each Progress method
 * increments the static sequence counter and sets up that step's message, caret, pointer, vignette
 * or board state. Each Update method is polled every frame and calls ProgressTutorial once its
 * step's game condition holds. Public static flags share tutorial state with game code, and
 * coroutines stop acting once sequence moves past the step they captured.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Only one instance is tracked at a time, through CurrentTutorialScreen. A newly awakened screen
/// destroys the one it replaces.
/// </summary>
public class TutorialScreen : GUIPanel
{
	/// <summary>
	/// Identifies the scripted tutorial to run. None means no tutorial, and CreateTutorial ignores
	/// it. InitializeTutorial maps every other value to a Progress/Update pair; five boost values
	/// share the generic pair.
	/// </summary>
	public enum Tutorial
	{
		None,
		Attacks_Targets,
		Upgrades,
		UpgradeMenu,
		Nuclear_Healing,
		BlastTiles,
		MatchLimit,
		Buildings_Rubble,
		TimeLimit,
		ObjectiveMatches,
		ReinforcedTiles,
		ExplosiveTiles,
		SoldierTiles,
		Fire_Burning,
		ScoreBoost,
		BlastTileBoost,
		WildBoost,
		ClearRubbleBoost,
		LifeStealBoost,
		FreeBlastBoost,
		FullAtomicBoost,
		AtomicStunBoost,
		ChallengeWaves
	}

	/// <summary>
	/// Seconds that highlight steps pass to WaitAndDisableFader before the vignette fades back out.
	/// The message box stays up after the fade.
	/// </summary>
	private const float FADER_DISABLE_WAIT = 4f;

	/// <summary>
	/// Scale tween on the message box. PlayForward shows it, PlayReverse hides it, and its duration
	/// sets how long DeactivateMessage waits before hiding the root.
	/// </summary>
	[SerializeField]
	private TweenScale MessageRoot;

	/// <summary>
	/// Inner offset that SetTransitionAnchor moves left by the label width when a message is right
	/// anchored. It is zeroed for left-anchored messages.
	/// </summary>
	[SerializeField]
	private Transform OffsetTrans;

	/// <summary>
	/// Background sprite sized around the labels by SetMessageHeight, SetMessageWidth and
	/// SetupBoostIcon.
	/// </summary>
	[SerializeField]
	private UISprite MessageBgSprite;

	/// <summary>
	/// Tip of the message bubble. ActivateCaret places it; during anchored messages, Update copies
	/// it from CaretTarget every frame.
	/// </summary>
	[SerializeField]
	private Transform Caret;

	[SerializeField]
	private UILabel HeaderLabel;

	[SerializeField]
	private UILabel MessageLabel;

	/// <summary>
	/// Vertical gap in pixels between the header and message labels. It is added into the
	/// background height sums.
	/// </summary>
	[SerializeField]
	private int DistBetweenMsgLabels;

	/// <summary>
	/// Tap-to-continue prompt, shown on steps that advance on a tap rather than on a game
	/// condition.
	/// </summary>
	[SerializeField]
	private GameObject TapToContObject;

	/// <summary>
	/// Boost icon that SetupBoostIcon places above the message text.
	/// </summary>
	[SerializeField]
	private UISprite BoostSprite;

	/// <summary>
	/// Root of the demonstration match animation. ActivateMatchAnimation restyles it and shows it;
	/// StopMatchAnimation hides it.
	/// </summary>
	[SerializeField]
	private GameObject MatchAnimationRoot;

	[SerializeField]
	private GameObject PowerNodeRoot;

	/// <summary>
	/// ActivateMatchAnimation indexes 0 to 2 here, so at least three sprites are required.
	/// </summary>
	[SerializeField]
	private UISprite[] MatchTileSprites;

	/// <summary>
	/// Glow sprites paired index by index with MatchTileSprites; indices 0 to 2 are used.
	/// </summary>
	[SerializeField]
	private UISprite[] MatchTileGlows;

	[SerializeField]
	private Animation MatchAnimation;

	/// <summary>
	/// Animated pointer. The tut_point clip is played by ActivatePointerDisplay and
	/// ShowAnchoredPointer and stopped by DeactivateArrowDisplay.
	/// </summary>
	[SerializeField]
	private Animation PointerAnimation;

	/// <summary>
	/// Full-screen darkening object. HighlightObject reparents it under the focused transform, and
	/// DisableHighlightObject returns it to this screen.
	/// </summary>
	[SerializeField]
	private GameObject VignetteFader;

	/// <summary>
	/// Alpha tween of the fader. WaitAndDisableFader waits for its factor to reach exactly zero
	/// before hiding the fader.
	/// </summary>
	[SerializeField]
	private TweenAlpha VignetteTween;

	/// <summary>
	/// Transform currently raised above the vignette. It is kept so that the same depth shift can
	/// later be undone.
	/// </summary>
	private Transform FocusedTransform;

	/// <summary>
	/// Depth added to FocusedTransform's widgets. DisableHighlightObject subtracts it again.
	/// </summary>
	private int FocusedDepthShift;

	/// <summary>
	/// Its enabled state gates tap progression in ButtonClicked. Every Progress method disables it
	/// first, and only tap steps enable it again.
	/// </summary>
	[SerializeField]
	private BoxCollider TapToContinueBox;

	[SerializeField]
	private GameObject PointerToNukeBtn;

	/// <summary>
	/// Index 1 is the icon restyled by ActivateTileInfoImage and searched for its Reinforcement,
	/// Shadow, PowernodeIcon and explosive_number children. At least two entries are needed, and
	/// index 0's parent is read in attack step 3.
	/// </summary>
	[SerializeField]
	private UISprite[] TileIcons;

	/// <summary>
	/// Input blocker switched on while a tile pulses. PulseTile switches it off when it ends.
	/// </summary>
	[SerializeField]
	private GameObject CollisionMaskObj;

	/// <summary>
	/// Current step of the running tutorial. It starts at -1, so the first Progress call lands on
	/// step 0. Coroutines compare the value they captured against it and stop acting when the step
	/// changes.
	/// </summary>
	private static int sequence = 0;

	/// <summary>
	/// Real-time deadline for CheckTimer, set in time-limit step 1 to one second ahead.
	/// </summary>
	private float timer = 0f;

	/// <summary>
	/// CheckPlayerMadeMatch only advances while this is true. Message steps clear it when tiles are
	/// already selected as the message appears, so a match already under way does not count for
	/// that step.
	/// </summary>
	public static bool FreshMatch = true;

	/// <summary>
	/// Set together with GameSystem.HideBoard by OverrideHideBoard. Setup steps use it while they
	/// rearrange tiles out of view.
	/// </summary>
	public static bool TutOverrideBoardDisable = false;

	/// <summary>
	/// While true, VerifyMatch rejects matches shorter than ExpectedMatchLength.
	/// </summary>
	public static bool TutOverrideMakeMatch = false;

	/// <summary>
	/// Set only while the free blast boost message is up. It is cleared at that tutorial's last
	/// step and in DestroySelf.
	/// </summary>
	public static bool TutOverrideFreeBlast = false;

	public static bool TutOverrideFullAtomic = false;

	public static bool TutOverrideAtomicRoar = false;

	public static bool GodzillaUpgraded = false;

	/// <summary>
	/// Ensures Attacks_TargetsUpdate reapplies DisableEdgesOfBoard only once. It is reset only in
	/// Awake.
	/// </summary>
	public static bool HasDoneThisRound = false;

	/// <summary>
	/// Minimum match length that VerifyMatch accepts while TutOverrideMakeMatch is set, for example
	/// 8 in blast tile step 1.
	/// </summary>
	private static int ExpectedMatchLength = 0;

	/// <summary>
	/// Target recorded at attack step 6, so that CheckTargetEnemyChanged notices when the player
	/// picks another target.
	/// </summary>
	private static NpcControl CurrentTargetEnemy = null;

	/// <summary>
	/// Tutorial chosen by the last static activation. It is read by GenericBoostProgress,
	/// VerifyMatch and DeleteGameTutorials.
	/// </summary>
	private static Tutorial currentTut = Tutorial.None;

	/// <summary>
	/// Live instance that the static members act on. Awake sets it, and OnDestroy clears it only if
	/// it still points at that object.
	/// </summary>
	private static TutorialScreen CurrentTutorialScreen = null;

	/// <summary>
	/// Per-frame condition check for the active tutorial, called from Update.
	/// </summary>
	private System.Action TutUpdate;

	/// <summary>
	/// Step advance for the active tutorial, called only through ProgressTutorial.
	/// </summary>
	private System.Action TutProgressStep;

	/// <summary>
	/// Scene transform whose position Update copies onto MessageRoot while an anchored message is
	/// shown. It may be null if the anchor has no MessageRoot child.
	/// </summary>
	private Transform MessageRootTarget;

	private Transform CaretTarget;

	private Transform PointerTarget;

	/// <summary>
	/// While true, Update pins the message and caret to their targets every frame.
	/// DeactivateMessage clears it.
	/// </summary>
	private bool ShowingAnchoredMessage;

	/// <summary>
	/// Set by ShowAnchoredPointer. While true, Update moves the pointer onto PointerTarget every
	/// frame.
	/// </summary>
	private bool ShowingAnchoredPointer;

	/// <summary>
	/// True only when a live screen exists and it reports itself active. Unity's overloaded bool
	/// test also treats a destroyed screen as absent.
	/// </summary>
	public static bool TutorialActive
	{
		get
		{
			return CurrentTutorialScreen && CurrentTutorialScreen.IsActive;
		}
	}

	/// <summary>
	/// Keeps one screen at a time. The previous screen is destroyed with disableCamera false,
	/// because the new screen still uses the shared tutorial camera. The shared step state is then
	/// reset.
	/// </summary>
	private void Awake()
	{
		if (CurrentTutorialScreen != null)
		{
			CurrentTutorialScreen.DestroySelf(false);
		}

		TutOverrideBoardDisable = false;
		TutOverrideMakeMatch = false;
		TutOverrideFreeBlast = false;
		TutOverrideFullAtomic = false;
		GodzillaUpgraded = false;
		FreshMatch = true;
		HasDoneThisRound = false;
		CurrentTargetEnemy = null;
		// -1 means no step has run yet; InitializeTutorial sets it again before the first
		// ProgressTutorial.
		sequence = -1;

		CurrentTutorialScreen = this;
	}

	/// <summary>
	/// Clears the static reference only if it is still this object, so a newer screen that replaced
	/// it in Awake stays reachable.
	/// </summary>
	private void OnDestroy()
	{
		if (CurrentTutorialScreen == this)
		{
			CurrentTutorialScreen = null;
		}
	}

	/// <summary>
	/// All progression funnels through here: taps, OnClick and every Check method. It does nothing
	/// until InitializeTutorial binds a step delegate, or when the tutorial value had no pair.
	/// </summary>
	private void ProgressTutorial()
	{
		if (TutProgressStep != null)
		{
			TutProgressStep();
		}
	}

	/// <summary>
	/// Runs the tutorial's condition check first, then moves anchored elements. A step that
	/// ShowAnchoredMessage started with placeholder positions is therefore corrected before its
	/// first frame is drawn.
	/// </summary>
	private void Update()
	{
		if (TutUpdate != null)
		{
			TutUpdate();
		}

		if (ShowingAnchoredMessage)
		{
			if (MessageRootTarget != null)
			{
				MessageRoot.transform.position = MessageRootTarget.position;
			}

			if (CaretTarget != null)
			{
				Caret.transform.position = CaretTarget.position;
				Caret.transform.localScale = CaretTarget.localScale;
			}
		}

		if (ShowingAnchoredPointer)
		{
			// PointerTarget must be set whenever ShowingAnchoredPointer is true, because it is
			// dereferenced without a check.
			PointerAnimation.transform.position = PointerTarget.position;
		}
	}

	/// <summary>
	/// Click messages sent to this object advance the tutorial directly, without the
	/// TapToContinueBox check that ButtonClicked applies.
	/// </summary>
	private void OnClick()
	{
		ProgressTutorial();
	}

	/// <summary>
	/// Every button reaching this panel advances the tutorial only while the tap box is enabled.
	/// Steps that wait on game conditions therefore ignore taps.
	/// </summary>
	public override void ButtonClicked(GUIButton button)
	{
		switch (button.name)
		{
			default:
				if (TapToContinueBox.enabled)
				{
					ProgressTutorial();
				}
				break;
		}
	}

	private void ActivateTapper(bool active)
	{
		TapToContinueBox.enabled = active;
	}

	/// <summary>
	/// Passes in/out camera clip names to the closest enemy group's vignette. Setup steps call it
	/// before the encounter they want framed differently.
	/// </summary>
	private void OverrideVignetteCameras(string inCam, string outCam)
	{
		GameSystem.Inst.ClosestEnemyGroup.SetupVigneteCameraOverrides(inCam, outCam);
	}

	/// <summary>
	/// Shorthand with the default left-side position and default background size, left anchored.
	/// </summary>
	private void ActivateMessage(string header, string message, int textHeight)
	{
		ActivateMessage(header, message, new Vector3(-457, 110, 0), textHeight, -1, -1);
	}

	/// <summary>
	/// Fills header and body from localization keys; when message_vars is given, the body is
	/// formatted through string.Format. Order matters: label height is set before SetMessageHeight
	/// sums it, width before SetTransitionAnchor reads it, and the position before the right-anchor
	/// shift adds to it.
	/// </summary>
	private void ActivateMessage(string header, string message, Vector3 pos, int textHeight, int newHeight = -1, int newWidth = -1, bool leftAnchor = true, string[] message_vars = null)
	{
		HeaderLabel.text = Localization.Localize(header);
		if (message_vars == null)
		{
			MessageLabel.text = Localization.Localize(message);
		}
		else
		{
			MessageLabel.text = string.Format(Localization.Localize(message), message_vars);
		}
		MessageLabel.height = textHeight;
		SetMessageHeight(newHeight);
		SetMessageWidth(newWidth);
		MessageRoot.transform.localPosition = pos;
		SetTransitionAnchor(leftAnchor);
		MessageRoot.gameObject.SetActive(true);
		MessageRoot.PlayForward();
		AudioController.Play("sfx_ui_tutorial_in");
	}

	/// <summary>
	/// Coroutine that plays the hide tween and waits its duration in unsuspended real time. It then
	/// hides the box and clears the match animation, the tile icons, the caret and the anchored
	/// flag. Callers that must act after the box is gone yield on it, and CheckMessageDisabled
	/// polls the inactive root.
	/// </summary>
	private IEnumerator DeactivateMessage()
	{
		MessageRoot.PlayReverse();
		AudioController.Play("sfx_ui_tutorial_out");
		yield return StartCoroutine(GameMgr.Inst.WaitRealUnsuspendedTime(MessageRoot.duration));

		StopMatchAnimation();
		MessageRoot.gameObject.SetActive(false);
		ActivateAttackTileDisplay(false);
		DeactivateCaret();
		ShowingAnchoredMessage = false;
	}

	/// <summary>
	/// A positive value is used as given. Otherwise the height is the header's downward offset,
	/// plus header height, gap, message height and the message y offset. Example: header at y -30
	/// with height 40, gap 20, message height 150 at y 10 gives 30+40+20+150+10 = 250.
	/// </summary>
	private void SetMessageHeight(int newHeight)
	{
		if (newHeight > 0)
		{
			MessageBgSprite.height = newHeight;
		}
		else
		{
			newHeight = (int)-HeaderLabel.transform.localPosition.y
				+ HeaderLabel.height
				+ DistBetweenMsgLabels
				+ MessageLabel.height
				+ (int)MessageLabel.transform.localPosition.y;
			MessageBgSprite.height = newHeight;
		}
	}

	/// <summary>
	/// A negative width selects the default of 914; zero is taken as given. The message label is
	/// always 80 narrower, so 914 gives an 834 label and 662 gives 582.
	/// </summary>
	private void SetMessageWidth(int newWidth)
	{
		if (newWidth < 0)
		{
			MessageBgSprite.width = 914;
		}
		else
		{
			MessageBgSprite.width = newWidth;
		}
		MessageLabel.width = MessageBgSprite.width - 80;
	}

	/// <summary>
	/// Right anchoring moves the root right by the label width and the inner offset left by the
	/// same amount. The box lands where it would have been left anchored, but its scale tween
	/// pivots on the other side. Example: a root at x -218 with a 582 label moves to 364, and the
	/// offset goes to -582.
	/// </summary>
	private void SetTransitionAnchor(bool leftAnchor)
	{
		if (leftAnchor)
		{
			OffsetTrans.localPosition = Vector3.zero;
		}
		else
		{
			Vector3 pos = MessageRoot.transform.localPosition;
			pos.x += MessageLabel.width;
			MessageRoot.transform.localPosition = pos;

			pos = OffsetTrans.localPosition;
			pos.x = -MessageLabel.width;
			OffsetTrans.localPosition = pos;
		}
	}

	/// <summary>
	/// A negative scale component mirrors the caret; steps pass values like (-1,1,1) or (1,-1,1) to
	/// point it the other way.
	/// </summary>
	private void ActivateCaret(Vector3 pos, Vector3 scale)
	{
		Caret.localPosition = pos;
		Caret.localScale = scale;
		Caret.gameObject.SetActive(true);
	}

	private void DeactivateCaret()
	{
		Caret.gameObject.SetActive(false);
	}

	/// <summary>
	/// Restyles the three demo tiles for the given type, then shows the root. AttackOne changes
	/// only the glows and keeps the tile sprites' current names; any other type changes neither.
	/// </summary>
	private void ActivateMatchAnimation(Defines.TileTypes type)
	{
		switch (type)
		{
			case Defines.TileTypes.AttackOne:
				for (int i = 0; i < 3; i++)
				{
					MatchTileGlows[i].spriteName = "glow_circle";
				}
				break;
			case Defines.TileTypes.Defense:
				for (int i = 0; i < 3; i++)
				{
					MatchTileSprites[i].spriteName = "health_hex";
					MatchTileGlows[i].spriteName = "glow_hex";
				}
				break;
			case Defines.TileTypes.Nuclear:
				for (int i = 0; i < 3; i++)
				{
					MatchTileSprites[i].spriteName = "atomic_hex";
					MatchTileGlows[i].spriteName = "glow_hex";
				}
				break;
		}

		MatchAnimationRoot.SetActive(true);
	}

	/// <summary>
	/// Works on TileIcons[1] only. MakePixelPerfect resizes it to the new sprite's native size.
	/// </summary>
	private void ActivateTileInfoImage(string imageName)
	{
		TileIcons[1].spriteName = imageName;
		TileIcons[1].MakePixelPerfect();
		TileIcons[1].gameObject.SetActive(true);
	}

	/// <summary>
	/// Also hides the Reinforcement overlay that the reinforced and fire steps turn on.
	/// </summary>
	private void DeactivateInfoImage()
	{
		TileIcons[1].gameObject.SetActive(false);
		TileIcons[1].transform.FindChild("Reinforcement").gameObject.SetActive(false);
	}

	private void SetShadowImage(string imageName)
	{
		TileIcons[1].transform.FindChild("Shadow").GetComponent<UISprite>().spriteName = imageName;
	}

	/// <summary>
	/// Shows or hides every tile icon. DeactivateMessage hides them all each time a message closes.
	/// </summary>
	private void ActivateAttackTileDisplay(bool active)
	{
		foreach (UISprite tile in TileIcons)
		{
			tile.gameObject.SetActive(active);
		}
	}

	private void StopMatchAnimation()
	{
		if (MatchAnimationRoot != null)
		{
			MatchAnimationRoot.SetActive(false);
		}
	}

	/// <summary>
	/// Delays the pointer by whole seconds, then shows it only if the captured step is still
	/// current. A player who moves on early never sees a late arrow.
	/// </summary>
	private IEnumerator WaitAndActivateArrow(Vector3 pos, Vector3 rotation, int duration, int currentSequence)
	{
		yield return new WaitForSeconds(duration);

		if (currentSequence == sequence)
		{
			ActivatePointerDisplay(pos, rotation);
		}
	}

	private void ActivatePointerDisplay(Vector3 pos, Vector3 rotation)
	{
		PointerAnimation.transform.localPosition = pos;
		PointerAnimation.transform.eulerAngles = rotation;
		PointerAnimation.transform.gameObject.SetActive(true);
		PointerAnimation.Play("tut_point");
	}

	private void DeactivateArrowDisplay()
	{
		PointerAnimation.Stop("tut_point");
		PointerAnimation.transform.gameObject.SetActive(false);
	}

	/// <summary>
	/// Showing hides the HUD pause objects and restarts the fade-in from its start. Hiding starts
	/// WaitAndDisableFader with no delay, which restores them after the fade-out.
	/// </summary>
	private void ActivateVignetteFader(bool active)
	{
		if (active)
		{
			if (GameSystem.Inst && GameSystem.Inst.Hud)
			{
				GameSystem.Inst.Hud.PauseObjects.SetActive(false);
			}

			VignetteFader.gameObject.SetActive(true);
			VignetteTween.Reset();
			VignetteTween.PlayForward();
		}
		else
		{
			StartCoroutine(WaitAndDisableFader(.0f));
		}
	}

	/// <summary>
	/// Reparents the fader under the target at world origin and full-screen scale. It then raises
	/// the target's widget depth so the target draws above it. Only one target is remembered, so
	/// steps call DisableHighlightObject before highlighting another, letting the earlier shift be
	/// reversed.
	/// </summary>
	private void HighlightObject(Transform toHighlight, int depthShift)
	{
		FocusedTransform = toHighlight;
		FocusedDepthShift = depthShift;

		VignetteFader.transform.parent = toHighlight;
		VignetteFader.transform.position = Vector3.zero;
		VignetteFader.transform.localScale = new Vector3(1536, 2048, 0);

		CommonScreensMgr.AdjustWidgetDepth(toHighlight, depthShift);
	}

	/// <summary>
	/// Subtracts exactly the stored shift and returns the fader to this screen. A second call does
	/// nothing because FocusedTransform is cleared.
	/// </summary>
	private void DisableHighlightObject()
	{
		if (FocusedTransform != null)
		{
			CommonScreensMgr.AdjustWidgetDepth(FocusedTransform, -FocusedDepthShift);

			VignetteFader.transform.parent = transform;
			VignetteFader.transform.localPosition = Vector3.zero;
			VignetteFader.transform.localScale = new Vector3(1536, 2048, 0);

			FocusedTransform = null;
			FocusedDepthShift = 0;
		}
	}

	/// <summary>
	/// Enabled with the start of PulseTile's highlight; PulseTile disables it when pulsing ends.
	/// </summary>
	private void ActivateCollisionMask(bool active)
	{
		CollisionMaskObj.SetActive(active);
	}

	/// <summary>
	/// Highlight steps turn board clipping off so the raised tile is not clipped.
	/// DisableMessageAndDestroy turns it back on. This does nothing when there is no board.
	/// </summary>
	private void ActivateBoardClipping(bool active)
	{
		if (GameBoard.Inst != null)
		{
			GameBoard.Inst.ActivatePanelClipping(active);
		}
	}

	/// <summary>
	/// Enables or disables each BoxCollider on the fader's direct children. Children without one
	/// are skipped.
	/// </summary>
	private void ActivateVignetteCollisions(bool active)
	{
		foreach (Transform child in VignetteFader.transform)
		{
			BoxCollider subCollider = child.GetComponent<BoxCollider>();
			if (subCollider)
			{
				subCollider.enabled = active;
			}
		}
	}

	/// <summary>
	/// Returns the first tile in board order with the given advanced effect, or null when none has
	/// it. The Update steps skip their highlight on null.
	/// </summary>
	private MatchItem FindTile(Defines.AdvancedTileTypes advancedType)
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			if (item.advancedEffect == advancedType)
			{
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Same search keyed on the cell's base tile type, first hit or null.
	/// </summary>
	private MatchItem FindTile(Defines.TileTypes tileType)
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			if (item.cell.cellType == tileType)
			{
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// The Check methods are polled from the Update methods and call ProgressTutorial when their
	/// condition holds. Each Progress call increments sequence, so the next frame polls the next
	/// step's check instead of firing again.
	/// </summary>
	private void CheckInCombat()
	{
		if (GameFSM.Inst.CurrentState == StateID.InCombat)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Advances when the board stops accepting matches while FreshMatch is still true. If
	/// FreshMatch was cleared when the step opened, this step waits until it is set true again.
	/// </summary>
	private void CheckPlayerMadeMatch()
	{
		if (!GameBoard.Inst.CanMatch && FreshMatch)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Requires both the combat state machine's player-turn state and a board that accepts matches.
	/// </summary>
	private void CheckPlayerTurnCanMakeMatch()
	{
		if (CombatFSM.Inst.CurrentState == StateID.PlayerTurn &&
			GameBoard.Inst.CanMatch)
		{
			ProgressTutorial();
		}
	}

	private void CheckCanMakeMatch()
	{
		if (GameBoard.Inst.CanMatch)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Needs both the fresh flag and a board that accepts matches; it leaves FreshMatch untouched.
	/// </summary>
	private void CheckFreshMatch()
	{
		if (FreshMatch && GameBoard.Inst.CanMatch)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Advances once the HUD reports that its boost vignette is no longer active.
	/// </summary>
	private void CheckInstantBoostsDisabled()
	{
		if (!GameSystem.Inst.Hud.BoostVignetteActive)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Passes in combat once at least index - 1 objectives are complete. For example, index 2 needs
	/// one completed objective and index 3 needs two.
	/// </summary>
	private void CheckFightingEnemyGroup(int index)
	{
		if (GameFSM.Inst.CurrentState == StateID.InCombat &&
			ObjectiveMgr.Inst.ObjectivesCompleted >= index - 1)
		{
			ProgressTutorial();
		}
	}

	private void CheckTargetEnemyChanged()
	{
		if (GameSystem.Inst.TargetEnemy != CurrentTargetEnemy)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Advances once the loaded scene is no longer the one named Game, so the last attack step
	/// lasts until the level is left.
	/// </summary>
	private void CheckEndLevel()
	{
		if (Application.loadedLevelName != "Game")
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// 100 is the threshold for both nuclear checks: NotFull advances below 100, Full at 100 or
	/// more.
	/// </summary>
	private void CheckNukePowerNotFull()
	{
		if (GameMgr.Inst.CurrentNuclear < 100)
		{
			ProgressTutorial();
		}
	}

	private void CheckNukePowerFull()
	{
		if (GameMgr.Inst.CurrentNuclear >= 100)
		{
			ProgressTutorial();
		}
	}

	private void CheckTraveling()
	{
		if (GameFSM.Inst.CurrentState == StateID.Traveling)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Advances once the message root is inactive, which DeactivateMessage causes at its end.
	/// </summary>
	private void CheckMessageDisabled()
	{
		if (!MessageRoot.gameObject.activeSelf)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Compares real time, so it keeps working while Time.timeScale is 0.
	/// </summary>
	private void CheckTimer()
	{
		if (Time.realtimeSinceStartup > timer)
		{
			ProgressTutorial();
		}
	}

	/// <summary>
	/// Pulses the tile sprite, plus the timer sprite of an explosive tile, between grey and white
	/// for up to four one-second cycles. It stops early if the step changes. Afterwards the tile
	/// sprite goes back to white and the collision mask is removed.
	/// </summary>
	private IEnumerator PulseTile(MatchItem item, int currentSequence)
	{
		List<UISprite> pulseSprites = new List<UISprite>();
		pulseSprites.Add(item.tileSprite);

		if (item.advancedEffect == Defines.AdvancedTileTypes.Explosive)
		{
			pulseSprites.Add(item.transform.FindChild("Offset/MatchIcons/MatchTile/Timer/Sprite").GetComponent<UISprite>());
		}

		float pulseDur = 1.0f;
		// This local timer shadows the field, so pulse timing never moves CheckTimer's deadline.
		float timer = Time.realtimeSinceStartup + pulseDur;
		float endTimer = Time.realtimeSinceStartup + 4 * pulseDur;

		while (currentSequence == sequence)
		{
			if (Time.realtimeSinceStartup > endTimer)
			{
				break;
			}
			else if (Time.realtimeSinceStartup > timer)
			{
				timer = Time.realtimeSinceStartup + pulseDur;
			}

			// factor runs from 1 at a cycle start to 0 at mid-cycle and back to 1. Example: with
			// 0.25 s remaining, |0.25 - 0.5| * 2 = 0.5, halfway to grey.
			float factor = Mathf.Abs(((timer - Time.realtimeSinceStartup) / pulseDur) - (.5f)) * 2;

			foreach (UISprite spr in pulseSprites)
			{
				spr.color = Color.Lerp(Color.grey, Color.white, factor);
			}

			yield return null;
		}

		item.tileSprite.color = Color.white;
		ActivateCollisionMask(false);
	}

	/// <summary>
	/// Waits for the message to finish hiding, restores board clipping, then destroys the screen.
	/// Most tutorials end their last step through here.
	/// </summary>
	private IEnumerator DisableMessageAndDestroy()
	{
		yield return StartCoroutine(DeactivateMessage());

		ActivateBoardClipping(true);
		DestroySelf();
	}

	/// <summary>
	/// After the delay, undoes the highlight and fades the vignette out. It waits frame by frame
	/// until the tween factor is exactly zero, then hides the fader and restores the HUD pause
	/// objects.
	/// </summary>
	private IEnumerator WaitAndDisableFader(float duration)
	{
		yield return new WaitForSeconds(duration);

		DisableHighlightObject();

		VignetteTween.PlayReverse();

		while (VignetteTween.tweenFactor != 0)
		{
			yield return null;
		}

		VignetteFader.gameObject.SetActive(false);

		if (GameSystem.Inst && GameSystem.Inst.Hud)
		{
			GameSystem.Inst.Hud.PauseObjects.SetActive(true);
		}
	}

	/// <summary>
	/// Must run after ActivateMessage, because it overrides the height set there. The icon sits
	/// above the message. Example: message height 100 at y 10 with gap 20 puts its base at
	/// 100+10+10 = 120. The background then adds the header offset and height, another half gap and
	/// the icon height.
	/// </summary>
	private void SetupBoostIcon(string iconName)
	{
		BoostSprite.gameObject.SetActive(true);
		BoostSprite.spriteName = iconName;

		int message_height = MessageLabel.height + (int)MessageLabel.transform.localPosition.y + DistBetweenMsgLabels / 2;
		Vector3 position = BoostSprite.transform.localPosition;
		position.y = message_height + BoostSprite.height / 2;
		BoostSprite.transform.localPosition = position;
		message_height += (int)-HeaderLabel.transform.localPosition.y + HeaderLabel.height + DistBetweenMsgLabels / 2 + BoostSprite.height;
		MessageBgSprite.height = message_height;
	}

	/// <summary>
	/// Zeroes the HUD display, then adds -(current + 1) to the stored value; for example, a current
	/// value of 40 adds -41.
	/// </summary>
	private void ResetAtomicPower()
	{
		GameSystem.Inst.Hud.SetNuclear(0.0f, false);
		GameMgr.Inst.AddNuclear(-GameMgr.Inst.CurrentNuclear - 1);
	}

	/// <summary>
	/// Only the waves score type has a tutorial. It is recorded as played in the profile before
	/// creation, so it is offered once; every other type stays None and creates nothing.
	/// </summary>
	public static void ActivateChallengeTutorial(Defines.ScoreType scoreType)
	{
		Tutorial scoreTutorial = Tutorial.None;
		switch (scoreType)
		{
			case Defines.ScoreType.Waves:
				if (!PlayerProfile.Inst.PlayerHasFTUKey("TutPlayed_ChallengeWaves"))
				{
					scoreTutorial = Tutorial.ChallengeWaves;
					PlayerProfile.Inst.AddFTUKey("TutPlayed_ChallengeWaves");
				}				
				break;
		}

		CreateTutorial(scoreTutorial);
	}

	/// <summary>
	/// Maps a boost item to its tutorial. Unmapped items stay None and nothing is created. No
	/// played flag is checked here.
	/// </summary>
	public static void ActivateBoostTutorial(Defines.InventoryItem boost)
	{
		Tutorial tut = Tutorial.None;

		switch (boost)
		{
			case Defines.InventoryItem.BlastTiles:
				tut = Tutorial.BlastTileBoost;
				break;
			case Defines.InventoryItem.ClearRubble:
				tut = Tutorial.ClearRubbleBoost;
				break;
			case Defines.InventoryItem.LifeSteal:
				tut = Tutorial.LifeStealBoost;
				break;
			case Defines.InventoryItem.ScoreBoost:
				tut = Tutorial.ScoreBoost;
				break;
			case Defines.InventoryItem.WildCard:
				tut = Tutorial.WildBoost;
				break;
			case Defines.InventoryItem.FreeBlast:
				tut = Tutorial.FreeBlastBoost;
				break;
			case Defines.InventoryItem.FullAtomic:
				tut = Tutorial.FullAtomicBoost;
				break;
			case Defines.InventoryItem.StunRoar:
				tut = Tutorial.AtomicStunBoost;
				break;
		}

		CreateTutorial(tut);
	}

	/// <summary>
	/// Challenge levels branch to the challenge tutorial first. Otherwise the level or screen name
	/// picks a tutorial, and unlisted names leave None.
	/// </summary>
	public static void ActivateTutorial(string name)
	{
		if(LevelDef.IsChallengeLevel(name))
		{
			ActivateChallengeTutorial(GameMgr.Inst.ScoreType);
			return;
		}

		currentTut = Tutorial.None;

		switch (name)
		{
			case "LEVEL001":
				currentTut = Tutorial.Attacks_Targets;
				break;
			case "Upgrades":
				currentTut = Tutorial.Upgrades;
				break;
			case "UpgradesReplay":
				// Do nothing, there is no tutorial if the player is playing the cinematic from the demo screen
				break;
			case "UpgradeMenu":
				// The upgrade menu tutorial is offered only while LEVEL004 has no score above
				// zero.
				if (PlayerProfile.Inst.GetLevelScore("LEVEL004") <= 0)
				{
					currentTut = Tutorial.UpgradeMenu;
				}
				break;
			case "LEVEL002":
				currentTut = Tutorial.Nuclear_Healing;
				break;
			case "LEVEL003":
				currentTut = Tutorial.BlastTiles;
				break;
			case "LEVEL005":
				currentTut = Tutorial.Buildings_Rubble;
				break;
			case "LEVEL006":
				currentTut = Tutorial.MatchLimit;
				break;
			case "LEVEL009":
				currentTut = Tutorial.TimeLimit;
				break;
			case "LEVEL011":
				currentTut = Tutorial.ObjectiveMatches;
				break;
			case "LEVEL021":
				currentTut = Tutorial.ReinforcedTiles;
				break;
			case "LEVEL036":
				currentTut = Tutorial.ExplosiveTiles;
				break;
			case "LEVEL051":
				currentTut = Tutorial.SoldierTiles;
				break;
			case "LEVEL066":
				currentTut = Tutorial.Fire_Burning;
				break;
			default:
				break;
		}

		CreateTutorial(currentTut);
	}

	/// <summary>
	/// Records the tutorial, turns the shared tutorial camera on and asks CommonScreensMgr to build
	/// the screen. It passes whether the tutorial is a shell tutorial.
	/// </summary>
	private static void CreateTutorial(Tutorial tutType)
	{
		if (tutType != Tutorial.None)
		{
			currentTut = tutType;
			CommonScreensMgr.Inst.SetCommonCamera("tutorial", true);
			CommonScreensMgr.Inst.CreateTutorial(currentTut, IsShellTutorial(currentTut));
		}
	}

	/// <summary>
	/// Resets sequence, binds the step and per-frame delegates, then runs the first step so
	/// sequence becomes 0. Values without a case leave both delegates null, so nothing happens
	/// afterward.
	/// </summary>
	public void InitializeTutorial(Tutorial tut)
	{
		sequence = -1;

		switch (tut)
		{
			case Tutorial.Attacks_Targets:
				TutProgressStep = Attacks_TargetsProgress;
				TutUpdate = Attacks_TargetsUpdate;
				break;
			case Tutorial.Upgrades:
				TutProgressStep = UpgradesProgress;
				TutUpdate = UpgradesUpdate;
				break;
			case Tutorial.UpgradeMenu:
				TutProgressStep = UpgradeMenuProgress;
				TutUpdate = UpgradeMenuUpdate;
				break;
			case Tutorial.Nuclear_Healing:
				TutProgressStep = Nuclear_HealingProgress;
				TutUpdate = Nuclear_HealingUpdate;
				break;
			case Tutorial.BlastTiles:
				TutProgressStep = BlastTilesProgress;
				TutUpdate = BlastTilesUpdate;
				break;
			case Tutorial.MatchLimit:
				TutProgressStep = MatchLimitProgress;
				TutUpdate = MatchLimitUpdate;
				break;
			case Tutorial.Buildings_Rubble:
				TutProgressStep = Buildings_RubbleProgress;
				TutUpdate = Buildings_RubbleUpdate;
				break;
			case Tutorial.TimeLimit:
				TutProgressStep = TimeLimitProgress;
				TutUpdate = TimeLimitUpdate;
				break;
			case Tutorial.ObjectiveMatches:
				TutProgressStep = ObjectiveMatchesProgress;
				TutUpdate = ObjectiveMatchesUpdate;
				break;
			case Tutorial.ReinforcedTiles:
				TutProgressStep = ReinforcedTilesProgress;
				TutUpdate = ReinforcedTilesUpdate;
				break;
			case Tutorial.ExplosiveTiles:
				TutProgressStep = ExplosiveTilesProgress;
				TutUpdate = ExplosiveTilesUpdate;
				break;
			case Tutorial.SoldierTiles:
				TutProgressStep = SoldierTilesProgress;
				TutUpdate = SoldierTilesUpdate;
				break;
			case Tutorial.Fire_Burning:
				TutProgressStep = Fire_BurningProgress;
				TutUpdate = Fire_BurningUpdate;
				break;
			case Tutorial.ScoreBoost:
			case Tutorial.BlastTileBoost:
			case Tutorial.WildBoost:
			case Tutorial.ClearRubbleBoost:
			case Tutorial.LifeStealBoost:
				TutProgressStep = GenericBoostProgress;
				TutUpdate = GenericBoostUpdate;
				break;
			case Tutorial.FreeBlastBoost:
				TutProgressStep = FreeBlastBoostProgress;
				TutUpdate = FreeBlastBoostUpdate;
				break;
			case Tutorial.FullAtomicBoost:
				TutProgressStep = FullAtomicBoostProgress;
				TutUpdate = FullAtomicBoostUpdate;
				break;
			case Tutorial.AtomicStunBoost:
				TutProgressStep = AtomicStunBoostProgress;
				TutUpdate = AtomicStunBoostUpdate;
				break;
			case Tutorial.ChallengeWaves:
				TutProgressStep = ChallengeWavesProgress;
				TutUpdate = ChallengeWavesUpdate;
				break;
			default:
				break;
		}

		ProgressTutorial();
	}

	/// <summary>
	/// Upgrades and UpgradeMenu are the shell tutorials. DeleteGameTutorials leaves them alive, and
	/// CreateTutorial passes this flag on.
	/// </summary>
	private static bool IsShellTutorial(Tutorial tut)
	{
		switch (tut)
		{
			case Tutorial.Upgrades:
			case Tutorial.UpgradeMenu:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Toggles the live screen's GameObject without touching step state.
	/// </summary>
	public static void ShowScreen(bool active)
	{
		if (CurrentTutorialScreen != null)
		{
			CurrentTutorialScreen.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Turns off the shared camera unless a replacement screen still needs it, then undoes any
	/// highlight. It clears the override flags and expected length before destroying the object.
	/// </summary>
	private void DestroySelf(bool disableCamera = true)
	{
		if (disableCamera)
		{
			CommonScreensMgr.Inst.SetCommonCamera("tutorial", false);
		}
		DisableHighlightObject();

		TutOverrideBoardDisable = false;
		TutOverrideMakeMatch = false;
		TutOverrideFreeBlast = false;
		TutOverrideFullAtomic = false;
		TutOverrideAtomicRoar = false;
		ExpectedMatchLength = 0;

		Destroy(gameObject);
	}

	/// <summary>
	/// Every Progress method follows this pattern: disable the tap box, increment sequence, then
	/// run the new step's setup. Messages alternate with hide steps, and the matching Update case
	/// decides when each step ends.
	/// </summary>
	private void Attacks_TargetsProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0:  //intro
				// Step 0 clears atomic power and writes the scripted layout while the board is
				// hidden. Its Update case advances once combat starts.
				ResetAtomicPower();

				OverrideHideBoard(true);
				DisableEdgesOfBoard();
				SetupBoardforLevel01();
				OverrideVignetteCameras("Camera_HighIn", "Camera_HighOut");
				break;

			case 1:	//intro a
				OverrideHideBoard(false);
				ActivateCaret(new Vector3(-81, 544, 0), new Vector3(-1, 1, 1));
				ActivateMessage("tutorial_title_attack", "tutorial_01_a", new Vector3(-218, 129, 0), 150, 548, 662, false);
				ActivateMatchAnimation(Defines.TileTypes.AttackOne);
				// If tiles are already selected when the message opens, FreshMatch is cleared so
				// that selection cannot end this step.
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 2: //intro a - deactivate
				StartCoroutine(DeactivateMessage());
				break;

			case 3:	//intro b - Show attack tiles
				ActivateMessage("tutorial_title_attacktiles", "tutorial_01_b", new Vector3(-234, 220, 0), 150, 483, 700, false);
				ActivateAttackTileDisplay(true);
				// Icon 1's parent takes icon 0's parent position, with y set to 277.
				Vector3 newPos = TileIcons[0].transform.parent.localPosition;
				newPos.y = 277f;
				TileIcons[1].transform.parent.localPosition = newPos;
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 4:	//intro b - deactivate
				StartCoroutine(DeactivateMessage());
				break;

			case 5:	//Show Highlight to attack enemy 1
				OverrideVignetteCameras("Camera_LowIn", "Camera_LowOut");
				break;

			case 6:	//Show Highlight to attack enemy 1  
				ActivateMessage("tutorial_title_switchingtargets", "tutorial_01_c", new Vector3(-215, 160, 0), 200, 356, 516, false);
				ActivateCaret(new Vector3(115, 351, 0), Vector3.one);
				// During the target-switch message every tile is disabled and dimmed; steps 7 and
				// later re-enable them.
				ActivateAllTiles(false);
				HideAllTiles(true);
				ActivatePointerDisplay(new Vector3(500, 660, 0), new Vector3(0, 0, 0));
				// Stores the current target so step 6's check can detect a switch.
				CurrentTargetEnemy = GameSystem.Inst.TargetEnemy;
				break;

			case 7:
				StartCoroutine(DeactivateMessage());
				DeactivateArrowDisplay();
				ActivateAllTiles(true);
				HideAllTiles(false);
				// Re-disables the edge ring, because the two calls above re-enabled and undimmed
				// every tile.
				DisableEdgesOfBoard();
				break;

			case 8: //Show highlight on healthbar	
				ActivateMessage("tutorial_title_enemyattacks", "tutorial_01_d", new Vector3(-183, 252, 0), 150, 310, 607, false);
				ActivateCaret(new Vector3(29, 306, 0), new Vector3(-1, 2.5f, 1));
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 9:  //Show highlight on healthbar - deactivate
				StartCoroutine(DeactivateMessage());
				break;

			case 10:
				// Reached when CheckEndLevel fires at step 9.
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Each case names the condition that ends the current step. For example, a match ends the
	/// intro at step 1, and travelling ends step 4.
	/// </summary>
	private void Attacks_TargetsUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckInCombat();
				break;

			case 1:
				CheckPlayerMadeMatch();
				break;

			case 2:
				CheckPlayerTurnCanMakeMatch();
				break;

			case 3:
				CheckPlayerMadeMatch();
				break;

			case 4:
				CheckTraveling();
				break;

			case 5:
				// Step 5 continues only with no tiles selected, a board accepting matches and at
				// least one completed objective.
				if (GameBoard.Inst.curTiles.Count == 0 &&
					GameBoard.Inst.CanMatch &&
					ObjectiveMgr.Inst.ObjectivesCompleted > 0)
				{
					//Bypass the target switching steps when we're fighting the last enemy
					if (GameSystem.Inst.ClosestEnemyGroup.GetEnemiesRemaining() > 1)
					{
						CheckFightingEnemyGroup(2);
					}
					else
					{
						// Jumping from 5 to 7 skips the target-switch steps 6 and 7. Update then
						// waits at step 7 until no message shows, and step 8 shows the health-bar
						// message.
						sequence += 2;
					}
				}
				break;

			case 6:
				CheckTargetEnemyChanged();
				break;

			case 7:
				CheckMessageDisabled();
				break;

			case 8:
				CheckPlayerMadeMatch();
				break;

			case 9:
				CheckEndLevel();
				break;

			default:
				break;
		}

		// The first time matching is allowed outside step 6, the edge ring is disabled again;
		// HasDoneThisRound keeps this from repeating.
		if (!HasDoneThisRound && GameBoard.Inst.CanMatch && sequence != 6)
		{
			HasDoneThisRound = true;
			DisableEdgesOfBoard();
		}
	}

	/// <summary>
	/// Re-enables and undims every tile, then disables and dims the outer ring: columns 0 and 6 for
	/// rows 0 to 5, and rows 0 and 5 for columns 0 to 6. That leaves columns 1 to 5 and rows 1 to 4
	/// playable, and needs a tile at every ring point.
	/// </summary>
	private void DisableEdgesOfBoard()
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			item.TutorialDeactivation = false;
			item.SetTileDimmer(false, true);
		}

		MatchItem matchItem;
		for (int i = 0; i < 6; i++)
		{
			matchItem = GameBoard.Inst.FindTile(new TilePoint(0, i));
			matchItem.TutorialDeactivation = true;
			matchItem.SetTileDimmer(true, true);

			matchItem = GameBoard.Inst.FindTile(new TilePoint(6, i));
			matchItem.TutorialDeactivation = true;
			matchItem.SetTileDimmer(true, true);
		}

		for (int i = 0; i < 7; i++)
		{
			matchItem = GameBoard.Inst.FindTile(new TilePoint(i, 5));
			matchItem.TutorialDeactivation = true;
			matchItem.SetTileDimmer(true, true);

			matchItem = GameBoard.Inst.FindTile(new TilePoint(i, 0));
			matchItem.TutorialDeactivation = true;
			matchItem.SetTileDimmer(true, true);
		}
	}

	/// <summary>
	/// Writes a fixed layout into the playable area left by DisableEdgesOfBoard. Row 1 is five
	/// AttackOne tiles, and row 3 has AttackOne in columns 1 to 3.
	/// </summary>
	private void SetupBoardforLevel01()
	{
		MatchItem tile = GameBoard.Inst.FindTile(new TilePoint(1, 1));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 1));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 1));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 1));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 1));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 2));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 2));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 2));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 2));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 2));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 3));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 3));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 3));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 3));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 3));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 4));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 4));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 4));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 4));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 4));
		tile.AssignTile(Defines.TileTypes.AttackThree);
	}

	/// <summary>
	/// Step 1 explains nuclear tiles, step 3 fills atomic power and waits until it is spent, and
	/// step 5 sets up a Defense match. Step 7 waits for another match before the tutorial ends.
	/// </summary>
	private void Nuclear_HealingProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: // Setup Board
				ResetAtomicPower();

				OverrideHideBoard(true);
				SetupBoardForLevel02();
				OverrideVignetteCameras("Camera_HighIn", "Camera_HighOut");
				break;

			case 1: //Introduction
				OverrideHideBoard(false);
				ActivateMessage("tutorial_title_nuclearpower", "tutorial_02_a", new Vector3(-120, 189, 0), 150, 548, 475, false);
				ActivateMatchAnimation(Defines.TileTypes.Nuclear);
				ActivateCaret(new Vector3(115, 4, 0), new Vector3(1, -1, 1));
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 2: //deactivate message
				StartCoroutine(DeactivateMessage());
				break;

			case 3: // Introduction B - Highlight on god zilla
				ActivateMessage("tutorial_title_breathattack", "tutorial_02_b", new Vector3(-169, 203, 0), 150, 310, 576, false);
				ActivateCaret(new Vector3(153, 4, 0), new Vector3(1, -1, 1));
				ActivateAllTiles(false);
				HideAllTiles(true);
				// Fills atomic power to 100. Step 3's check then waits until the value drops below
				// 100.
				GameMgr.Inst.AddNuclear(100);
				// The arrow appears after 2 seconds only if the player is still on step 3.
				StartCoroutine(WaitAndActivateArrow(new Vector3(541, -7, 0), new Vector3(0, 0, 0), 2, sequence));
				break;

			case 4: //deactivate message 2
				ActivateAllTiles(true);
				TutOverrideBoardDisable = false;
				StartCoroutine(DeactivateMessage());
				DeactivateArrowDisplay();
				ActivateAllTiles(true);
				HideAllTiles(false);
				break;

			case 5:	//Introduction C - Healthbar
				ActivateMessage("tutorial_title_healing", "tutorial_02_c", new Vector3(-451, 170, 0), 150, 548, 455, true);
				ActivateMatchAnimation(Defines.TileTypes.Defense);
				ActivateCaret(new Vector3(121, 3, 0), new Vector3(1, -1, 1));
				SetupHealthMatch();
				OverrideVignetteCameras("Camera_LowIn", "Camera_LowOut");
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 6: //deactivate message 3
				ActivateAllTiles(true);
				StartCoroutine(DeactivateMessage());
				break;

			case 7:	//Introduction C - deactivate - Warning
				ActivateMessage("tutorial_title_lives", "tutorial_02_d", new Vector3(-768, 182, 0), 150, 300, 530, true);
				ActivateCaret(new Vector3(-172, 4, 0), new Vector3(-1, -1, 1));
				// Cleared unconditionally, so step 7 ends only after FreshMatch becomes true again
				// and the board then stops accepting matches.
				FreshMatch = false;
				break;

			case 8: //Introduction C - deactivate
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void Nuclear_HealingUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckInCombat();
				break;

			case 1:
				CheckPlayerMadeMatch();
				break;

			case 2:
				CheckMessageDisabled();
				break;

			case 3:
				CheckNukePowerNotFull();
				break;

			case 4:
				// Step 4 ends only when the board accepts matches and the game is travelling.
				if (GameBoard.Inst.CanMatch)
				{
					CheckTraveling();
				}
				break;

			case 5:
				CheckPlayerMadeMatch();
				break;

			case 6:
				CheckMessageDisabled();
				break;

			case 7:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Places nuclear tiles at (3,4), (4,3) and (5,3). HighlightNuclearTiles then leaves every
	/// nuclear tile on the board lit and enabled and dims the rest.
	/// </summary>
	private void SetupBoardForLevel02()
	{
		MatchItem tile = GameBoard.Inst.FindTile(new TilePoint(3, 4));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 3));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 3));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		HighlightNuclearTiles();
	}

	/// <summary>
	/// Three Defense tiles in row 4, columns 2 to 4. HighlightHealthTiles then keeps only Defense
	/// tiles enabled.
	/// </summary>
	private void SetupHealthMatch()
	{
		MatchItem tile = GameBoard.Inst.FindTile(new TilePoint(2, 4));
		tile.AssignTile(Defines.TileTypes.Defense);
		tile.SetTileDimmer(false, true);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 4));
		tile.AssignTile(Defines.TileTypes.Defense);
		tile.SetTileDimmer(false, true);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 4));
		tile.AssignTile(Defines.TileTypes.Defense);
		tile.SetTileDimmer(false, true);

		HighlightHealthTiles();
	}

	/// <summary>
	/// After a delay, pulses every tile of the given type between grey and white on a half-second
	/// cycle while the captured step is current.
	/// </summary>
	IEnumerator TileHighlightGlow(Defines.TileTypes glowType, float duration, int currentSequence)
	{
		yield return new WaitForSeconds(duration);

		List<MatchItem> GlowTiles = new List<MatchItem>();

		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			if (item.cell.cellType == glowType)
			{
				GlowTiles.Add(item);
			}
		}

		float pulseDur = .5f;
		float timer = Time.realtimeSinceStartup + pulseDur;

		while (currentSequence == sequence)
		{
			if (Time.realtimeSinceStartup > timer)
			{
				timer = Time.realtimeSinceStartup + pulseDur;
			}

			// With pulseDur 0.5 the factor goes 1, 0, 1 over each cycle; 0.25 s remaining gives
			// |0.5 - 0.5| * 2 = 0.
			float factor = Mathf.Abs(((timer - Time.realtimeSinceStartup) / pulseDur) - (pulseDur)) * 2f;

			foreach (MatchItem tile in GlowTiles)
			{
				tile.tileSprite.color = Color.Lerp(Color.grey, Color.white, factor);
			}

			yield return null;
		}

		if (currentSequence == sequence)
		{
			foreach (MatchItem tile in GlowTiles)
			{
				tile.tileSprite.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Menu tutorial. Steps 0 and 1 advance on taps; step 2 ends when the upgrade confirmation box
	/// appears, and step 3 tears everything down.
	/// </summary>
	private void UpgradesProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: //Introduction
				ActivateMessage("tutorial_title_leveling", "tutorial_upgrades_a", new Vector3(-457, 209, 0), 100, 369, 525, true);
				ActivateCaret(new Vector3(101, 365, 0), new Vector3(1, 1, 1));
				ActivateVignetteFader(true);
				// Raises the Leveling part of the upgrade screen by 1000 depth so it draws above
				// the vignette.
				HighlightObject(ShellManager.Inst.getPanel("UpgradeScreen").transform.FindChild("Leveling"), 1000);
				MessageLabel.transform.localPosition = new Vector3(40, 126, 0);
				TapToContObject.SetActive(true);
				ActivateTapper(true);
				break;

			case 1: // Introduction B
				// Undoing the previous highlight first keeps the 1000 shift from being left on the
				// Leveling object.
				DisableHighlightObject();

				ActivateMessage("tutorial_title_upgradepoints", "tutorial_upgrades_b", new Vector3(-446, 144, 0), 50, 314, 907, true);
				ActivateCaret(new Vector3(251, 310, 0), new Vector3(1, 1, 1));
				ActivateVignetteFader(true);
				HighlightObject(ShellManager.Inst.getPanel("UpgradeScreen").transform.FindChild("Remaining"), 1000);
				ActivateTapper(true);
				break;

			case 2: //Introduction C
				DisableHighlightObject();
				DeactivateCaret();

				ActivateMessage("tutorial_title_upgrades", "tutorial_upgrades_c", new Vector3(-463, 592, 0), 150, 304, 810, true);
				ActivateVignetteFader(true);
				HighlightObject(ShellManager.Inst.getPanel("UpgradeScreen").transform.FindChild("UpgradeBtns"), 1000);
				// Turns on the colliders under the vignette for the step that waits on the upgrade
				// buttons.
				ActivateVignetteCollisions(true);
				MessageLabel.transform.localPosition = new Vector3(40, 20, 0);
				TapToContObject.SetActive(false);
				break;

			case 3:
				DisableHighlightObject();
				StartCoroutine(DisableMessageAndDestroy());
				ActivateVignetteFader(false);
				break;

			default:
				break;
		}
	}

	private void UpgradesUpdate()
	{
		switch (sequence)
		{
			case 2:
				// Advances when the UpgradeConfirmationBox child of the upgrade screen becomes
				// active.
				if (ShellManager.Inst.getPanel("UpgradeScreen").transform.FindChild("UpgradeConfirmationBox").gameObject.activeSelf)
				{
					ProgressTutorial();
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Finds the anchor by scene path and uses its MessageRoot and Caret children as follow
	/// targets. The path must resolve to an active object, since the result is dereferenced
	/// directly.
	/// </summary>
	private void ShowAnchoredMessage(string header, string message, string anchorPath, int textHeight, int newHeight = -1, int newWidth = -1, bool leftAnchor =  true, string[] message_vars = null)
	{
		Vector3 fakePos = Vector3.one;
		Transform anchor = GameObject.Find(anchorPath).transform;
		MessageRootTarget = anchor.FindChild("MessageRoot");
		CaretTarget = anchor.FindChild("Caret");

		// The placeholder (1,1,1) position and scale are replaced by Update's per-frame copy from
		// the targets.
		ActivateMessage(header, message, fakePos, textHeight, newHeight, newWidth, leftAnchor, message_vars);
		ActivateVignetteFader(true);

		if (CaretTarget != null)
		{
			ActivateCaret(fakePos, fakePos);
		}

		ShowingAnchoredMessage = true;
	}

	/// <summary>
	/// The pointer is not positioned here; Update moves it onto the target each frame.
	/// </summary>
	private void ShowAnchoredPointer(Transform target)
	{
		PointerTarget = target;
		PointerAnimation.transform.gameObject.SetActive(true);
		PointerAnimation.Play("tut_point");
		ShowingAnchoredPointer = true;
	}

	/// <summary>
	/// Step 0 shows nothing. Its Update waits for the city map to accept input with no overlay,
	/// then step 1 anchors the message and pointer.
	/// </summary>
	private void UpgradeMenuProgress()
	{
		ActivateTapper(false);
		sequence++;

		// Since MonsterSelect screen has dynamic content, we can't anchor our tutorial message and pointer on it
		// we have to clone the GDZ settings button and setup our tuorial on that
		switch (sequence)
		{
			case 0:
				break;
			case 1:
				ShowAnchoredMessage("tutorial_title_upgrademenu", "tutorial_upgrademenu_a", "GDZSettingsAnchor/UpgradeMenu_Tutorial", 100, 246, 714, true);
				HighlightObject(ShellManager.Inst.getPanel("PlayerHeader").transform.FindChild("GDZSettingsAnchor"), 1000);
				ShowAnchoredPointer(GameObject.Find("UpgradeMenu_Tutorial/Pointer").transform);
				break;
		}
	}

	private void UpgradeMenuUpdate()
	{
		switch (sequence)
		{
			case 0:
				if (((NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen")).CityManager.AllowInput && !ShellManager.Inst.OverlayPanelActive)
				{
					ProgressTutorial();
				}
				else if (PlayerProfile.Inst.CurrentMonsterPerks <= 0)
				{
					// When the map is not ready and the player has no perks left, the tutorial
					// ends without showing anything.
					DestroySelf();
				}
				break;
			case 1:
				// Opening the upgrade screen ends the tutorial. Flags, fader, arrow, highlight and
				// the shared camera are cleared here before the object is destroyed.
				if (ShellManager.Inst.getPanel("UpgradeScreen").gameObject.activeSelf)
				{
					CommonScreensMgr.Inst.SetCommonCamera("tutorial", false);
					TutOverrideBoardDisable = false;
					TutOverrideMakeMatch = false;
					ExpectedMatchLength = 0;
					ActivateVignetteFader(false);
					DeactivateArrowDisplay();
					DisableHighlightObject();

					Destroy(gameObject);
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Step 1 requires an eight-tile match through VerifyMatch, step 3 sets up a three-tile Defense
	/// combo, and step 8 plays a flyby that ends the tutorial.
	/// </summary>
	private void BlastTilesProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: // Move to boss
				ResetAtomicPower();
				SetupBoardForLevel03();
				OverrideVignetteCameras("Camera_LowIn02", "Camera_LowOut02");
				break;
			case 1: // Introduction Radioactive Tiles
				ActivateMessage("tutorial_title_powertiles", "tutorial_03_a", new Vector3(-457, 110, 0), 100, 506);
				PowerNodeRoot.SetActive(true);
				TutOverrideMakeMatch = true;
				// While the override is on, VerifyMatch returns false for anything shorter than 8;
				// a 5-tile match is rejected and an 8-tile match accepted.
				ExpectedMatchLength = 8;
				break;
			case 2: // Introduction Radioactive Tiles - postroll
				TutOverrideMakeMatch = false;
				// With the override off the length is not checked, so this 3 has no effect until
				// the override is set again.
				ExpectedMatchLength = 3;
				PowerNodeRoot.SetActive(false);
				StartCoroutine(DeactivateMessage());
				break;
			case 3: // Introduction Combo Radioactive Tiles 
				ActivateMessage("tutorial_title_powercombos", "tutorial_03_b", new Vector3(-457, 110, 0), 100, 398, 928);
				SetupComboMatch();
				ActivateTileInfoImage("health_hex");
				SetShadowImage("glow_hex");
				// Icon 1 is moved 20 down, given the power node overlay in the healing colour and
				// scaled to 0.84.
				Vector3 newPos = TileIcons[1].transform.localPosition;
				newPos.y -= 20;
				TileIcons[1].transform.localPosition = newPos;
				TileIcons[1].transform.FindChild("PowernodeIcon").gameObject.SetActive(true);
				TileIcons[1].transform.FindChild("PowernodeIcon").GetComponent<UISprite>().color = GameSystem.Inst.HealingColor;
				TileIcons[1].transform.localScale = .84f * Vector3.one;
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;
			case 4: // the-match-stuff
				StartCoroutine(DeactivateMessage());
				ActivateAllTiles(true);
				break;
			case 5:
				break;
			case 6:
				OverrideVignetteCameras("Camera_HighIn02", "Camera_HighOut02");
				break;
			case 7:
				break;
			case 8:
				// The flyby coroutine ends the tutorial itself once it has played.
				StartCoroutine(SetupMutoFlyTeaseAnimation());
				break;
			default:
				break;
		}
	}

	private void BlastTilesUpdate()
	{
		switch (sequence)
		{
			case 0:
				// Step 0 waits for the loading screen to close rather than for combat.
				if (!CommonScreensMgr.Inst.getPanel("LoadingScreen").gameObject.activeSelf)
				{
					ProgressTutorial();
				}
				break;

			case 1:
				CheckPlayerMadeMatch();
				break;
			case 2:
				CheckCanMakeMatch();
				break;

			case 3:
				CheckPlayerMadeMatch();
				break;

			case 4:
				CheckFightingEnemyGroup(2);
				break;
			case 5:
				CheckTraveling();
				break;

			case 6:
				CheckFightingEnemyGroup(3);
				break;

			case 7:
				CheckTraveling();
				break;

			default:
				break;
		}
	}

	public void EnhanceMessage()
	{
		if (currentTut == Tutorial.BlastTiles && sequence == 1)
		{
		}
	}

	/// <summary>
	/// Waits until the camera stops leaving combat and borrows the shadow camera clips from the
	/// nearest enemy vignette. It poses the first child of ShadowAnim, moves it 2000 units along x
	/// over 3 s and ends the tutorial. Enemy speed is 10 during the show and 42.2 afterwards.
	/// Without an Animation on ShadowAnim nothing happens and step 8 persists.
	/// </summary>
	IEnumerator SetupMutoFlyTeaseAnimation()
	{
		Animation anims = GameSystem.Inst.ClosestEnemyGroup.Vignette.transform.FindChild("ShadowAnim").animation;
		if (anims != null)
		{
			while (GameCamera.Inst.LeavingCombat)
			{
				yield return null;
			}

			GameCamera.Inst.gameObject.AddComponent<AnimationEvents>();
			GameCamera.Inst.animation.AddClip(anims.GetClip("Camera_BossIn_Shadow"), "Camera_BossIn_Shadow");
			GameCamera.Inst.animation.AddClip(anims.GetClip("Camera_BossOut_Shadow"), "Camera_BossOut_Shadow");
			GameCamera.Inst.animation.Play("Camera_BossIn_Shadow");

			Transform muto = anims.transform.GetChild(0);
			muto.gameObject.SetActive(true);
			muto.animation.Play("Move");
			// Setting speed 0 freezes the Move clip at 4.5 s, holding one pose while HOTween moves
			// the object.
			muto.animation["Move"].time = 4.5f;
			muto.animation["Move"].speed = 0f;
			muto.localEulerAngles = new Vector3(0f, 97f, 0f);
			muto.localScale = Vector3.one * .6f;
			muto.position = new Vector3(-500, 140, 156);

			//Activate the actual animation
			yield return new WaitForSeconds(.5f);
			// About 3 s pass between this speed change and the start of the tween: the 0.5 s wait
			// above plus the 2.5 s wait below.
			GameSystem.Inst.EnemySpeed = 10f;
			yield return new WaitForSeconds(2.5f);

			// Linear tween from x -500 to 1500 over 3 s. The camera leaves 0.6 s into it.
			TweenParms parms = new TweenParms().Prop("position", new Vector3(1500, 140, 156)).Ease(EaseType.Linear);
			HOTween.To(muto, 3.0f, parms);
			yield return new WaitForSeconds(.6f);

			GameCamera.Inst.animation.Play("Camera_BossOut_Shadow");
			GameCamera.Inst.animation["Camera_BossOut_Shadow"].speed = 1.6f;
			StartCoroutine(DisableMessageAndDestroy());

			GameSystem.Inst.EnemySpeed = 42.2f;
		}
	}

	/// <summary>
	/// Fills the whole 7 by 6 board with a fixed layout and marks (6,4) and (0,4) as power nodes.
	/// Everything is then disabled and dimmed except eight tiles.
	/// </summary>
	public void SetupBoardForLevel03()
	{
		MatchItem tile = GameBoard.Inst.FindTile(new TilePoint(0, 0));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 0));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 0));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 0));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 0));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 0));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(6, 0));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(0, 1));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 1));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 1));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 1));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 1));
		tile.AssignTile(Defines.TileTypes.Defense);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 1));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(6, 1));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(0, 2));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 2));
		tile.AssignTile(Defines.TileTypes.Defense);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 2));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 2));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 2));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 2));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(6, 2));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(0, 3));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 3));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 3));
		tile.AssignTile(Defines.TileTypes.Defense);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 3));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 3));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 3));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(6, 3));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(0, 4));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 4));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 4));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 4));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 4));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 4));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(6, 4));
		tile.AssignTile(Defines.TileTypes.Defense);

		tile = GameBoard.Inst.FindTile(new TilePoint(0, 5));
		tile.AssignTile(Defines.TileTypes.AttackTwo);

		tile = GameBoard.Inst.FindTile(new TilePoint(1, 5));
		tile.AssignTile(Defines.TileTypes.Nuclear);

		tile = GameBoard.Inst.FindTile(new TilePoint(2, 5));
		tile.AssignTile(Defines.TileTypes.AttackThree);

		tile = GameBoard.Inst.FindTile(new TilePoint(3, 5));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		tile = GameBoard.Inst.FindTile(new TilePoint(4, 5));
		tile.AssignTile(Defines.TileTypes.Defense);

		tile = GameBoard.Inst.FindTile(new TilePoint(5, 5));
		tile.AssignTile(Defines.TileTypes.Defense);

		tile = GameBoard.Inst.FindTile(new TilePoint(6, 5));
		tile.AssignTile(Defines.TileTypes.AttackOne);

		// (6,4) is a Defense tile and becomes the power node used again in step 3's combo.
		tile = GameBoard.Inst.FindTile(new TilePoint(6, 4));
		tile.SetPowerNode();
		tile.SetTileDimmer(false, true);

		tile = GameBoard.Inst.FindTile(new TilePoint(0, 4));
		tile.SetPowerNode();
		tile.SetTileDimmer(false, true);

		// The eight tiles left enabled, from (1,4) through (6,2), are all AttackOne, matching
		// ExpectedMatchLength 8 in step 1.
		ActivateAllTiles(false);
		HideAllTiles(true);
		tile = GameBoard.Inst.FindTile(new TilePoint(1, 4));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(1, 3));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(2, 2));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(3, 2));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(4, 3));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(5, 3));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(5, 2));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(6, 2));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
	}

	/// <summary>
	/// Enables only (4,5), (5,5) and (6,4), the three Defense tiles of the step 3 layout, one of
	/// them a power node. This matches the health_hex icon shown with that message.
	/// </summary>
	private void SetupComboMatch()
	{
		ActivateAllTiles(false);
		HideAllTiles(true);
		MatchItem tile = GameBoard.Inst.FindTile(new TilePoint(4, 5));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(5, 5));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
		tile = GameBoard.Inst.FindTile(new TilePoint(6, 4));
		tile.TutorialDeactivation = false;
		tile.SetTileDimmer(false, true);
	}

	/// <summary>
	/// Step 1 anchors the message to the move-limit widget with the current moves string and
	/// highlights the objective anchor. It fades the vignette after 4 seconds while the message
	/// waits for a match.
	/// </summary>
	private void MatchLimitProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: // Move to give player second chance
				OverrideHideBoard(true);
				OverrideVignetteCameras("Camera_MidIn", "Camera_MidOut");
				break;

			case 1: // Introduction Match Limit
				OverrideHideBoard(false);
				// The moves string fills the first placeholder of the localized message through
				// string.Format.
				ShowAnchoredMessage("tutorial_title_matchlimit", "tutorial_05_a", "ObjectiveAnchor/MoveLimit_Tutorial", 150, 284, 568, false, new string[] {ObjectiveMgr.Inst.GetMovesString()});
				HighlightObject(GameSystem.Inst.Hud.transform.FindChild("ObjectiveAnchor"), 1000);
				// WaitAndDisableFader also undoes the highlight, so step 2's
				// DisableHighlightObject does nothing if the 4 seconds have passed.
				StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 2: //deactivate message 3
				DisableHighlightObject();
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void MatchLimitUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;

			case 1:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 1 shows the building message. Its Update may skip the plain hide step when rubble is on
	/// the board, showing the rubble message at step 3 instead.
	/// </summary>
	private void Buildings_RubbleProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: // Progress to building rubble example
				break;

			case 1: // Building rubble example
				ActivateMessage("tutorial_title_buildings", "tutorial_06_a", new Vector3(-150, 205, 0), 150, 296, 535);
				ActivateCaret(new Vector3(42, 292, 0), new Vector3(1, 3, 1));
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 2: // Building rubble example - deactivate
				StartCoroutine(DeactivateMessage());
				break;

			case 3:	// Rubble tiles
				// Re-arms FreshMatch for the rubble message, then clears it again if tiles are
				// already selected.
				FreshMatch = true;
				ActivateMessage("tutorial_title_rubbletiles", "tutorial_06_b", new Vector3(-457, 110, 0), 150, 479, -1);
				// Icon 1 is placed at (0,48) before it is restyled as rubble.
				TileIcons[1].transform.localPosition = new Vector3(0, 48, 0);
				ActivateTileInfoImage("rubble_square");
				SetShadowImage("glow_square");
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 4:	//Rubble tiles - deactivate
				DisableHighlightObject();
				ActivateCollisionMask(false);
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void Buildings_RubbleUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckInCombat();
				break;

			case 1:
				// A match here ends the building message through the normal step 2 path.
				CheckPlayerMadeMatch();

				// While the building message is up and a fresh match is possible, the first rubble
				// tile is looked up. FreshMatch is consumed whether or not one exists.
				if (FreshMatch && GameBoard.Inst.CanMatch) //Progress on match
				{
					MatchItem item = FindTile(Defines.AdvancedTileTypes.Rubble);
					FreshMatch = false;

					if (item != null)
					{
						DeactivateCaret();
						ActivateVignetteFader(true);
						ActivateCollisionMask(true);
						// Jumps from 1 to 2 without running step 2's hide, so ProgressTutorial
						// lands on step 3 and the rubble message replaces the building one. If
						// combat has also ended in the same frame, the check below advances again
						// to step 4 and ends the tutorial.
						sequence++;
						ProgressTutorial();
						// PulseTile captures step 3, so it stops as soon as step 4 starts.
						StartCoroutine(PulseTile(item, sequence));
						HighlightObject(item.transform, 1000);
						StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));
					}

					if (GameFSM.Inst.CurrentState != StateID.InCombat)
					{
						ProgressTutorial();
					}
				}
				break;

			case 2:
				// After the building message has hidden, the next fresh match possible with rubble
				// on the board starts the rubble highlight and step 3.
				if (FreshMatch && GameBoard.Inst.CanMatch)
				{
					MatchItem item = FindTile(Defines.AdvancedTileTypes.Rubble);
					FreshMatch = false;

					if (item != null)
					{
						ActivateVignetteFader(true);
						ActivateCollisionMask(true);
						ProgressTutorial();
						StartCoroutine(PulseTile(item, sequence));
						HighlightObject(item.transform, 1000);
						StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));
					}
				}
				break;

			case 3:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 1 waits one real second, and step 2 freezes game time, turns on the main camera's Blur
	/// behaviour and waits for a tap. Step 3 undoes both. The real-time waits keep the tutorial
	/// moving while time is frozen.
	/// </summary>
	private void TimeLimitProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0:
				OverrideHideBoard(true);
				break;

			case 1:
				// CheckTimer advances once real time passes this deadline one second ahead.
				timer = Time.realtimeSinceStartup + 1.0f;
				break;

			case 2: //Introduction
				OverrideHideBoard(false);
				// With timeScale 0, only real-time waits and taps can move the tutorial on.
				Time.timeScale = 0;
				(GameCamera.Inst.MainCamera.GetComponent("Blur") as MonoBehaviour).enabled = true;
				// TrimStart removes every leading '0' character from the time string; '0530', for
				// example, would become '530'.
				ActivateMessage("tutorial_title_timelimits", "tutorial_09_a", new Vector3(-250, 444, 0), 150, 409, 713, false, new string[] { ObjectiveMgr.Inst.GetTimeString().TrimStart('0') });
				ActivateCaret(new Vector3(225, 404, 0), new Vector3(1, 1, 1));
				MessageLabel.transform.localPosition = new Vector3(40, 126, 0);
				TapToContObject.SetActive(true);
				ActivateTapper(true);
				break;

			case 3:
				TapToContObject.SetActive(false);
				(GameCamera.Inst.MainCamera.GetComponent("Blur") as MonoBehaviour).enabled = false;
				Time.timeScale = 1;
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void TimeLimitUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;

			case 1:
				CheckTimer();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 1 shows the message after travelling and ends it on the next counted match.
	/// </summary>
	private void ObjectiveMatchesProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: // Progress to turn count example
				break;

			case 1: // Turn count example
				ActivateMessage("tutorial_title_endlessdebris", "tutorial_11_a", new Vector3(-148, 534, 0), 150, 311, 524, true);
				ActivateCaret(new Vector3(145, 307, 0), new Vector3(1, 1, 1));
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 2: // Turn count example - deactivate
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void ObjectiveMatchesUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;

			case 1:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 1 shows nothing. Its Update highlights the first reinforced tile when a fresh match is
	/// possible and moves to step 2, which shows the message.
	/// </summary>
	private void ReinforcedTilesProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: // Progress to match a reinforced tile
				OverrideVignetteCameras("Camera_MidIn02", "Camera_MidOut02");
				break;

			case 1: // Reinforced tile example
				break;

			case 2: // Reinforced tile example
				ActivateMessage("tutorial_title_reinforcedtiles", "tutorial_21_a", new Vector3(-457, 110, 0), 100, 426);
				// Re-arms FreshMatch only when no tiles are selected, the converse of the guard in
				// other message steps.
				if (GameBoard.Inst.curTiles.Count == 0)
				{
					FreshMatch = true;
				}
				break;

			case 3: // Reinforced tile example - deactivate
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void ReinforcedTilesUpdate()
	{
		switch (sequence)
		{
			case 0:
				// Step 0 waits for an empty selection while travelling.
				if (GameBoard.Inst.curTiles.Count == 0)
				{
					CheckTraveling();
				}
				break;

			case 1:
				// FreshMatch is consumed even when no reinforced tile exists, so the step then
				// waits for the flag to be set true again.
				if (FreshMatch && GameBoard.Inst.CanMatch) //Progress on match
				{
					MatchItem item = FindTile(Defines.AdvancedTileTypes.Reinforced);
					FreshMatch = false;

					if (item != null)
					{
						ActivateVignetteFader(true);
						ActivateCollisionMask(true);
						ProgressTutorial();
						StartCoroutine(PulseTile(item, sequence));
						HighlightObject(item.transform, 1000);
						ActivateBoardClipping(false);
						StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));

						// The info icon copies the highlighted tile's own sprite. Hex sprites get
						// a hex reinforcement overlay and hex shadow; other sprites keep the
						// overlay's current sprite with a circle shadow.
						ActivateTileInfoImage(item.tileSprite.spriteName);

						switch (item.tileSprite.spriteName)
						{
							case "health_hex":
							case "atomic_hex":
								TileIcons[1].transform.FindChild("Reinforcement").gameObject.SetActive(true);
								TileIcons[1].transform.FindChild("Reinforcement").GetComponent<UISprite>().spriteName = "reinforce_hex";
								TileIcons[1].transform.FindChild("Reinforcement").transform.localPosition = new Vector3(1, 0, 0);
								SetShadowImage("glow_hex");
								break;
							default:
								TileIcons[1].transform.FindChild("Reinforcement").gameObject.SetActive(true);
								SetShadowImage("glow_circle");
								break;
						}
					}
				}
				break;

			case 2:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Same shape as the reinforced tutorial, keyed on explosive tiles, with a square bomb icon and
	/// a number overlay on the info icon.
	/// </summary>
	private void ExplosiveTilesProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: //Explain Explosive Tiles
				break;

			case 1: //Explain Explosive Tiles
				break;

			case 2: //Explain Explosive Tiles
				ActivateMessage("tutorial_title_explosivetiles", "tutorial_36_a", new Vector3(-457, 110, 0), 100, 426, 799);
				ActivateTileInfoImage("bomb_square");
				// The number overlay is shown with the message and hidden again at step 3.
				TileIcons[1].transform.Find("explosive_number").gameObject.SetActive(true);
				SetShadowImage("glow_square");
				if (GameBoard.Inst.curTiles.Count == 0)
				{
					FreshMatch = true;
				}
				break;

			case 3: //Explain Explosive Tiles - deactiate
				TileIcons[1].transform.Find("explosive_number").gameObject.SetActive(false);
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void ExplosiveTilesUpdate()
	{
		switch (sequence)
		{
			case 0:
				if (GameBoard.Inst.curTiles.Count == 0)
				{
					CheckTraveling();
				}
				break;

			case 1:
				if (FreshMatch && GameBoard.Inst.CanMatch) //Progress on match
				{
					MatchItem item = FindTile(Defines.AdvancedTileTypes.Explosive);
					FreshMatch = false;

					if (item != null)
					{
						ActivateVignetteFader(true);
						ActivateCollisionMask(true);
						ProgressTutorial();
						StartCoroutine(PulseTile(item, sequence));
						HighlightObject(item.transform, 1000);
						ActivateBoardClipping(false);
						StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));
					}
				}
				break;

			case 2:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Same shape as the explosive tutorial, keyed on Spiky tiles, with a square soldier icon.
	/// </summary>
	private void SoldierTilesProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: //Advance to a point where the player can make matches
				OverrideVignetteCameras("Camera_HighIn", "Camera_HighOut");
				break;

			case 1: //Intro to Spiky Tiles
				break;

			case 2: //Intro to Spiky Tiles
				ActivateMessage("tutorial_title_damagetiles", "tutorial_51_a", new Vector3(-457, 110, 0), 100, 426, 710);
				ActivateTileInfoImage("soldier_square");
				SetShadowImage("glow_square");
				if (GameBoard.Inst.curTiles.Count == 0)
				{
					FreshMatch = true;
				}
				break;

			case 3: //Intro to Spiky Tiles - deactivate
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void SoldierTilesUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;

			//Progress upon match!
			case 1:
				// Travelling also opens this check, so the highlight can start between fights
				// without a fresh match. The board must still accept matches.
				if (FreshMatch || GameFSM.Inst.CurrentState == StateID.Traveling)
				{
					if (GameBoard.Inst.CanMatch)
					{
						MatchItem item = FindTile(Defines.AdvancedTileTypes.Spiky);
						FreshMatch = false;

						if (item != null)
						{
							ActivateVignetteFader(true);
							ActivateCollisionMask(true);
							ProgressTutorial();
							StartCoroutine(PulseTile(item, sequence));
							HighlightObject(item.transform.transform, 1000);
							ActivateBoardClipping(false);
							StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));
						}
					}
				}
				break;

			case 2:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Two highlight rounds: FireSpread tiles first (steps 1 to 3), then Fire tiles (steps 3 to 5).
	/// Each message closes after a match.
	/// </summary>
	private void Fire_BurningProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: //Intro to Fire Tiles - set board up to Highlight
				OverrideVignetteCameras("Camera_MidIn02", "Camera_MidOut02");
				OverrideHideBoard(true);
				SetupBoardForFireTutorial();
				break;

			case 1: //Intro to Fire Tiles - Highlight part of the board
				OverrideHideBoard(false);
				break;

			case 2: //Intro to Fire Tiles pt1
				FreshMatch = true;
				ActivateMessage("tutorial_title_burningtiles", "tutorial_66_a", new Vector3(-457, 110, 0), 100, 415, 813);
				// Clears any match in progress, so the message opens with nothing selected.
				GameBoard.Inst.ClearCurrentMatch();
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 3: //Intro to Fire Tiles pt1 - deactivate
				// Hides the overlay that step 1's highlight turned on before the next icon is
				// built.
				TileIcons[1].transform.FindChild("Reinforcement").gameObject.SetActive(false);
				StartCoroutine(DeactivateMessage());
				ActivateBoardClipping(true);
				DeactivateArrowDisplay();
				break;

			case 4: //Intro to Fire Tiles pt2
				ActivateMessage("tutorial_title_firetiles", "tutorial_66_b", new Vector3(-457, 110, 0), 150, 462, 802);
				GameBoard.Inst.ClearCurrentMatch();
				ActivateTileInfoImage("fire_square");
				TileIcons[1].transform.FindChild("Shadow").gameObject.SetActive(true);
				// Icon 1's parent is moved to y 268 for the second fire message.
				Vector3 newPos = TileIcons[1].transform.parent.localPosition;
				newPos.y = 268f;
				TileIcons[1].transform.parent.localPosition = newPos;
				SetShadowImage("glow_square");
				if (GameBoard.Inst.curTiles.Count == 0)
				{
					FreshMatch = true;
				}
				break;

			case 5: //Intro to Fire Tiles pt2 - deactivate
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Cases 1 and 3 both consume FreshMatch and advance only when a tile with the wanted effect
	/// exists.
	/// </summary>
	private void Fire_BurningUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;

			case 1:
				if (FreshMatch && GameBoard.Inst.CanMatch)
				{
					MatchItem item = FindTile(Defines.AdvancedTileTypes.FireSpread);
					FreshMatch = false;

					if (item != null)
					{
						ActivateVignetteFader(true);
						ActivateCollisionMask(true);
						ProgressTutorial();
						StartCoroutine(PulseTile(item, sequence));
						HighlightObject(item.transform, 1000);
						ActivateBoardClipping(false);
						StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));

						ActivateTileInfoImage(item.tileSprite.spriteName);

						// Hex sprites get a fire_hex overlay with a hex shadow; other sprites get
						// a fire_circle overlay with a circle shadow.
						switch (item.tileSprite.spriteName)
						{
							case "health_hex":
							case "atomic_hex":
								TileIcons[1].transform.FindChild("Reinforcement").gameObject.SetActive(true);
								TileIcons[1].transform.FindChild("Reinforcement").GetComponent<UISprite>().spriteName = "fire_hex";
								TileIcons[1].transform.FindChild("Reinforcement").transform.localPosition = new Vector3(1, 0, 0);
								SetShadowImage("glow_hex");
								break;
							default:
								TileIcons[1].transform.FindChild("Reinforcement").gameObject.SetActive(true);
								TileIcons[1].transform.FindChild("Reinforcement").GetComponent<UISprite>().spriteName = "fire_circle";
								SetShadowImage("glow_circle");
								break;
						}
					}
				}
				break;

			case 2:
				CheckPlayerMadeMatch();
				break;

			case 3:
				// The second highlight targets plain Fire tiles after the first message has hidden
				// at step 3.
				if (FreshMatch && GameBoard.Inst.CanMatch)
				{
					MatchItem item = FindTile(Defines.AdvancedTileTypes.Fire);
					FreshMatch = false;

					if (item != null)
					{
						ActivateVignetteFader(true);
						ActivateCollisionMask(true);
						ProgressTutorial();
						StartCoroutine(PulseTile(item, sequence));
						HighlightObject(item.transform, 1000);
						ActivateBoardClipping(false);
						StartCoroutine(WaitAndDisableFader(FADER_DISABLE_WAIT));
					}
				}
				break;

			case 4:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Turns the first two FireSpread tiles in board order into AttackOne and AttackTwo while
	/// keeping the FireSpread effect. With fewer than two, the board is left as it is.
	/// </summary>
	private void SetupBoardForFireTutorial()
	{
		List<MatchItem> fires = GameBoard.Inst.tiles.FindAll(delegate(MatchItem x) { return x.advancedEffect == Defines.AdvancedTileTypes.FireSpread; });
		if (fires.Count >= 2)
		{
			fires[0].AssignTile(Defines.TileTypes.AttackOne);
			fires[0].SetupAdvancedTile(Defines.AdvancedTileTypes.FireSpread, false);
			fires[1].AssignTile(Defines.TileTypes.AttackTwo);
			fires[1].SetupAdvancedTile(Defines.AdvancedTileTypes.FireSpread, false);
		}
	}

	/// <summary>
	/// Shared by five boosts. Step 1 picks the message and icon from currentTut, so currentTut must
	/// hold the boost chosen by ActivateBoostTutorial.
	/// </summary>
	private void GenericBoostProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0:
				break;

			case 1:
				switch (currentTut)
				{
					case Tutorial.ScoreBoost:
						ActivateMessage("powerup_scoreboost", "tutorial_boost_score", 100);
						// SetupBoostIcon must come after ActivateMessage, because it recomputes
						// the background height around the icon.
						SetupBoostIcon("icon_crit");
						break;
					case Tutorial.BlastTileBoost:
						ActivateMessage("powerup_blasttiles", "tutorial_boost_blasts", 100);
						SetupBoostIcon("icon_powernode");
						OverrideVignetteCameras("Camera_HighIn", "Camera_HighOut");
						break;
					case Tutorial.WildBoost:
						ActivateMessage("powerup_wildcard", "tutorial_boost_wild", 100);
						SetupBoostIcon("icon_wild");
						break;
					case Tutorial.ClearRubbleBoost:
						ActivateMessage("powerup_rubbleclear", "tutorial_boost_clearrubble", 150);
						SetupBoostIcon("icon_demo");
						break;
					case Tutorial.LifeStealBoost:
						ActivateMessage("powerup_lifesteal", "tutorial_boost_lifesteal", 150);
						SetupBoostIcon("icon_healsteal");
						break;
				}

				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 2:
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void GenericBoostUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;
			case 1:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 1 sets the full atomic override and HUD vignette. Step 2 starts once atomic power
	/// reaches 100 and clears both.
	/// </summary>
	private void FullAtomicBoostProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0:
				OverrideHideBoard(true);
				break;

			case 1:
				OverrideHideBoard(false);
				TutOverrideFullAtomic = true;
				GameSystem.Inst.Hud.ActivateFullAtomicVignette(true);
				ActivateMessage("powerup_fullatomic", "tutorial_boost_fullatomic", 100);
				SetupBoostIcon("icon_instant");
				break;

			case 2:
				TutOverrideFullAtomic = false;
				GameSystem.Inst.Hud.ActivateFullAtomicVignette(false);
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	private void FullAtomicBoostUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;
			case 1:
				// Step 1 ends when atomic power reaches 100.
				CheckNukePowerFull();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 0 waits for a player turn, step 1 for the boost vignette to close, and step 2 for a
	/// fresh match. Step 3 shows the free blast message with its override, and step 4 clears it.
	/// </summary>
	private void FreeBlastBoostProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0:
				OverrideVignetteCameras("Camera_MidIn02", "Camera_MidOut02");
				break;

			case 1:
				break;

			case 2:
				if (GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 3:
				TutOverrideFreeBlast = true;
				GameSystem.Inst.Hud.ActivateFreeBlastVignette(true);
				ActivateMessage("powerup_fingerblast", "tutorial_boost_freeblast", 150);
				SetupBoostIcon("icon_fingerblast");
				// Forced true after the message opens, so a match already under way can still end
				// step 3.
				FreshMatch = true;
				break;

			case 4:
				TutOverrideFreeBlast = false;
				GameSystem.Inst.Hud.ActivateFreeBlastVignette(false);
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Steps 0 to 3 each wait on one condition; step 4 destroys the screen through
	/// DisableMessageAndDestroy.
	/// </summary>
	private void FreeBlastBoostUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckPlayerTurnCanMakeMatch();
				break;
			case 1:
				CheckInstantBoostsDisabled();
				break;
			case 2:
				CheckFreshMatch();
				break;
			case 3:
				CheckPlayerMadeMatch();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Built like the free blast tutorial. Its message shows the roar duration, and step 3 ends
	/// when the boost vignette closes rather than on a match.
	/// </summary>
	private void AtomicStunBoostProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0:
				OverrideVignetteCameras("Camera_HighIn", "Camera_HighOut");
				break;

			case 1:
				break;
			case 2:
				if(GameBoard.Inst.curTiles.Count > 0)
				{
					FreshMatch = false;
				}
				break;

			case 3:
				TutOverrideAtomicRoar = true;
				GameSystem.Inst.Hud.ActivateStunRoarVignette(true);
				// The boost duration fills the first placeholder of the localized message.
				ActivateMessage("powerup_atomicroar", "tutorial_boost_atomicroar", new Vector3(-457, 422, 0), 150, -1, -1, true, new string[] {PlayerProfile.Inst.StunRoarBoostDuration.ToString()});
				SetupBoostIcon("icon_atomicroar");
				break;

			case 4:
				TutOverrideAtomicRoar = false;
				GameSystem.Inst.Hud.ActivateStunRoarVignette(false);
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 3 reuses the vignette check, so the message lasts until the roar boost vignette closes.
	/// </summary>
	private void AtomicStunBoostUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckPlayerTurnCanMakeMatch();
				break;
			case 1:
				CheckInstantBoostsDisabled();
				break;
			case 2:
				CheckFreshMatch();
				break;
			case 3:
				CheckInstantBoostsDisabled();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Step 1 freezes time, blurs the camera and shows the star goals, step 3 shows a second
	/// message, and step 4 restores time. Steps 1 and 3 advance only on taps, because
	/// TapToContinueBox is enabled directly.
	/// </summary>
	private void ChallengeWavesProgress()
	{
		ActivateTapper(false);
		sequence++;

		switch (sequence)
		{
			case 0: //Introduction
				OverrideHideBoard(true);
				break;

			case 1: //Introduction
				OverrideHideBoard(false);
				HideAllTiles(true);

				Time.timeScale = 0;
				(GameCamera.Inst.MainCamera.GetComponent("Blur") as MonoBehaviour).enabled = true;

				// The three star goals fill placeholders 0, 1 and 2 of the localized message, in
				// that order.
				string [] message_vars = new string[] {GameMgr.Inst.FirstStarGoal.ToString(),
											  		   GameMgr.Inst.SecondStarGoal.ToString(),
											  		   GameMgr.Inst.ThirdStarGoal.ToString()};
				ActivateMessage("tutorial_title_challengewave", "tutorial_challengewave_a", new Vector3(-457, 120, 0), 150, 389, 1040, true, message_vars);
				MessageLabel.transform.localPosition = new Vector3(40, 126, 0);
				TapToContObject.SetActive(true);
				// Enabled directly rather than through ActivateTapper; the next Progress call
				// disables it again.
				TapToContinueBox.enabled = true;
				break;

			case 2: //Introduction
				StartCoroutine(DeactivateMessage());
				break;

			case 3:
				ActivateMessage("tutorial_title_challengequit", "tutorial_challengewave_b", new Vector3(-457, 110, 0), 150, 439, -1, true, null);
				MessageLabel.transform.localPosition = new Vector3(40, 126, 0);
				TapToContObject.SetActive(true);
				TapToContinueBox.enabled = true;
				break;
			case 4:
				HideAllTiles(false);

				// Restores normal time before the closing coroutine starts.
				Time.timeScale = 1;
				(GameCamera.Inst.MainCamera.GetComponent("Blur") as MonoBehaviour).enabled = false;

				DeactivateMessage();
				StartCoroutine(DisableMessageAndDestroy());
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Only steps 0 and 2 wait on conditions; the other steps advance on taps.
	/// </summary>
	private void ChallengeWavesUpdate()
	{
		switch (sequence)
		{
			case 0:
				CheckTraveling();
				break;
			case 2:
				CheckMessageDisabled();
				break;

			default:
				break;
		}
	}


	/// <summary>
	/// Keeps the static flag and the board's hidden state in step with each other.
	/// </summary>
	private void OverrideHideBoard(bool active)
	{
		TutOverrideBoardDisable = active;
		GameSystem.Inst.HideBoard(active);
	}

	/// <summary>
	/// Returns true unless the override is on and matchLen is below ExpectedMatchLength. With the
	/// override on and 8 expected, a 6-tile match gives false and an 8-tile match true. A rejected
	/// match during blast tile step 1 also calls EnhanceMessage on the live screen.
	/// </summary>
	public static bool VerifyMatch(int matchLen)
	{
		bool ret = !TutOverrideMakeMatch || matchLen >= ExpectedMatchLength;

		if ((!ret && currentTut == Tutorial.BlastTiles) && sequence == 1)
		{
			CurrentTutorialScreen.EnhanceMessage();
		}

		return ret;
	}

	/// <summary>
	/// Destroys the live screen only for board tutorials, leaving the shared camera on; shell
	/// tutorials survive.
	/// </summary>
	public static void DeleteGameTutorials()
	{
		if (CurrentTutorialScreen != null && !IsShellTutorial(currentTut))
		{
			CurrentTutorialScreen.DestroySelf(false);
		}
	}

	/// <summary>
	/// Undims every tile without changing whether it is enabled.
	/// </summary>
	private void ClearHighlights()
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			item.SetTileDimmer(false, true);
		}
	}

	/// <summary>
	/// Undims attack tiles and dims the rest; enablement is untouched.
	/// </summary>
	private void HighlightAllAttackTiles()
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			if (MatchItem.TypeIsAttack(item.cell.cellType))
			{
				item.SetTileDimmer(false, true);
			}
			else
			{
				item.SetTileDimmer(true, true);
			}
		}
	}

	/// <summary>
	/// TutorialDeactivation is the inverse of active. Dimming is separate, so callers pair this
	/// with HideAllTiles.
	/// </summary>
	private void ActivateAllTiles(bool active)
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			item.TutorialDeactivation = !active;
		}
	}

	/// <summary>
	/// Dims or undims every tile without changing whether it can be used.
	/// </summary>
	private void HideAllTiles(bool hidden)
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			item.SetTileDimmer(hidden, true);
		}
	}

	/// <summary>
	/// Keeps Defense tiles lit and enabled and disables and dims all others.
	/// </summary>
	private void HighlightHealthTiles()
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			if (item.cell.cellType == Defines.TileTypes.Defense)
			{
				item.SetTileDimmer(false, true);
				item.TutorialDeactivation = false;
			}
			else
			{
				item.SetTileDimmer(true, true);
				item.TutorialDeactivation = true;
			}
		}
	}

	/// <summary>
	/// Keeps nuclear tiles lit and enabled and disables and dims all others.
	/// </summary>
	private void HighlightNuclearTiles()
	{
		foreach (MatchItem item in GameBoard.Inst.tiles)
		{
			if (item.cell.cellType == Defines.TileTypes.Nuclear)
			{
				item.SetTileDimmer(false, true);
				item.TutorialDeactivation = false;
			}
			else
			{
				item.SetTileDimmer(true, true);
				item.TutorialDeactivation = true;
			}
		}
	}
}
