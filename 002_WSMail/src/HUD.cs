using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using UIAnchor = Defines.UIAnchor;

/// <summary>
/// In-game overlay panel. Start wires the manager events, and Initialize builds the stars and score
/// slider. Initialize needs GameMgr.Inst, since it reads the star goals.
/// </summary>
public class HUD : GUIPanel
{
	[SerializeField] private GameObject _debugging;
	[SerializeField] private ScoreCounter _scoreCounter;
	
	[SerializeField] private ObjectiveDisplayHUD _objectivePrefab;
	[SerializeField] private int _objectiveOffset;
	[SerializeField] private int _objectiveGutter;
	
	[SerializeField] private PowerupHudDisplay NukeHudPowerup;
	[SerializeField] private PowerupHudDisplay FingerHudPowerup;
	[SerializeField] private GameObject _topBlackBar;
	
	// vignettes over the game screen that indicate an active power
	[SerializeField] private GameObject _faderObject;
	[SerializeField] private Transform _fullAtomicAnchor;
	[SerializeField] private int _vignetteDepthShift;
	
	public GameObject PauseObjects
	{
		get { return _pauseObjects; }
	}	
	[SerializeField] private GameObject _pauseObjects;
	
	[SerializeField] private PredictiveSlider _nuclearSlider;
	
	[SerializeField] private UISprite _nuclearFillSprite;
	[SerializeField] private UISprite _nuclearBackgroundSprite;
	[SerializeField] private NumberAnimation _nuclearPercentAnim;
	[SerializeField] private ParticleSystem _nuclearGlowParts;
	[SerializeField] private ParticleSystem _nuclearFillParts;
	
	public GameObject FixedGridObject
	{
		get { return _fixedGridOb; }
	}
	[SerializeField] private GameObject _fixedGridOb;
	
	[SerializeField] private PCHealthBar _healthBar;
	[SerializeField] private StatusPopups _statusPopups;
	
	[SerializeField] private Transform _starPrefab;
	[SerializeField] private float _minScoreStarDist = 100f;
	
	private Defines.InventoryItem purchasedInventory;
	private List<Transform> Stars = new List<Transform>();

	
	[SerializeField] private PredictiveSlider _scoreSlider;
	
	#region HUD overrides
	public bool BoostVignetteActive
	{
		get { return _faderObject.activeSelf; }
	}
	
	private bool _usingObjectives;
	private int objectiveBarCount = 0;
	private float _nuclearTimer;
	private bool FullAtomicActive;
	
	public override void Start()
	{
		_freeBlastAnchor = GameSystem.Inst.grid.transform;
		// The breath button needs this below zero, so the nuke cannot fire in the first two
		// seconds. DoNukePowerUiEffects resets it to 2 after each use.
		_nuclearTimer = 2;
		
		// The objective prefab stays hidden as a template. CreateMiniObjectiveDisplay turns it on
		// only long enough to clone it.
		_objectivePrefab.gameObject.SetActive( false );
		if( Debug.isDebugBuild )
			_debugging.SetActive( true );
		else
			_debugging.SetActive( false );
		
		// Removed again in OnDestroy behind the same null check, so either manager may be absent.
		if( GameBoard.Inst != null )
			GameBoard.Inst.PredictedHealChanged += OnPredictedHealChanged;
		
		// HUD registers to events of GameMgr, so it needs the GameMgr to exist

		if( GameMgr.Inst )
		{
			GameMgr.Inst.NuclearPowerChanged += OnNuclearPowerChanged;
			base.Start();
		}
	}
	
	private void OnDestroy()
	{
		if( GameBoard.Inst != null )
			GameBoard.Inst.PredictedHealChanged -= OnPredictedHealChanged;

		if( GameMgr.Inst != null )
			GameMgr.Inst.NuclearPowerChanged -= OnNuclearPowerChanged;
	}
	
	/// <summary>
	/// Signal received
	/// </summary>
	private void OnPredictedHealChanged( int predictedHeal, int predictedOverHeal )
	{
		// Both fractions are measured against MaxHealth. For example, health 60 plus a predicted
		// 20 out of 100 gives 0.8.
		_healthBar.UpdatePredictedHealth( (float)(GameSystem.Inst.pcControl.CurrentHealth + predictedHeal) / (float)GameSystem.Inst.pcControl.MaxHealth,
										  (float)(GameSystem.Inst.pcControl.CurrentBonusHealth + predictedOverHeal) / (float)GameSystem.Inst.pcControl.MaxHealth);
	}
		
	/// <summary>
	/// Signal received
	/// </summary>
	private void OnNuclearPowerChanged( float nuclear )
	{
		SetNuclear( nuclear );
	}
	
	/// <summary>
	/// This does the functions of Start or Awake ( but was a pain in the ass to implement with the GameMgr/ MainSceneMgr architecture )
	/// </summary>
	public void Initialize()
	{
		// Initialize sub-HUD elements that register to their own events
		_statusPopups.Initialize();
		_scoreCounter.Initialize();
		
		// add star prefab transform
		Stars.Add( _starPrefab.transform );
		
		// copy the prefab and add it to the star stack
		for( int i = 0; i < 2; ++i )
		{
			// Each copy takes the prefab's parent, position and scale, so all three start stacked.
			// PlaceProgressStars then spreads them along x.
			Transform copy = Instantiate(_starPrefab.gameObject).transform;
			
			copy.parent = _starPrefab.parent;
			copy.localPosition = _starPrefab.localPosition;
			copy.localScale = _starPrefab.localScale;
			
			Stars.Add( copy );
		}
		
		// Setup the score sliders & set their initial values
		if (GameMgr.Inst.CurrentLevelIsChallenge) 
		{
			SetupStarsForChallengeLevel();
		} 
		else 
		{
			SetupStarsForNormalLevel();
		}
		
		SetScore( 0, false );
		
		_scoreSlider.Initialize( 0.0f );
		
		//get the right most bounds of the score counter
		float scoreCounterRightMost = _scoreCounter.GetRightWidgetBound();
		
		// Adds up local x offsets up to the transform named "HUD", or up to the root if there is
		// none. Parent scale and rotation are not applied.
		float scoreSliderLocalPosition = _scoreSlider.transform.localPosition.x;
		
		Transform currentTrans = _scoreSlider.transform.parent;
		while( currentTrans != null && currentTrans.name != "HUD" )
		{
			scoreSliderLocalPosition += currentTrans.localPosition.x;
			currentTrans = currentTrans.parent;
		}
		
		//find out how far the score slider is from the edge of the score counter
		float actualMinDist = scoreSliderLocalPosition - scoreCounterRightMost;
	
		//if out actual distance is less than the min requested distance
		if( actualMinDist < _minScoreStarDist )
		{
			_scoreCounter.AdjustPositionForStars( _minScoreStarDist - actualMinDist );
		}
		
		UpdateBoostButtons();
		
		// The bar is hidden only when nothing sits in it. Objectives count only if
		// CreateMiniObjectiveDisplay ran before this.
		if( !_usingObjectives && !FingerHudPowerup.gameObject.activeSelf && !NukeHudPowerup.gameObject.activeSelf )
		{
			_topBlackBar.SetActive( false );
		}
	}

	///<summary>
	///Updates the 'in combat' boost button states (activated/disabled)
	///</summary>
	public void UpdateBoostButtons()
	{
		FingerHudPowerup.UpdateAppearance( Defines.InventoryItem.FreeBlast );
		NukeHudPowerup.UpdateAppearance( Defines.InventoryItem.FullAtomic );
		StunRoarHudPowerup.UpdateAppearance( Defines.InventoryItem.StunRoar );
	}
	
	/// <summary>
	/// Setup for a normal, non-challenge level
	/// </summary>
	private void SetupStarsForNormalLevel()
	{
		// Stars sit at goal / ThirdStarGoal along the slider. Goals 1000, 2500 and 5000 give 0.2
		// and 0.5, and the third star sits at 1.0.
		float firstRelativePos = (float)GameMgr.Inst.FirstStarGoal / (float)GameMgr.Inst.ThirdStarGoal;
		float secondRelativePos = (float)GameMgr.Inst.SecondStarGoal / (float)GameMgr.Inst.ThirdStarGoal;
		PlaceProgressStars( firstRelativePos, secondRelativePos );
	}

	/// <summary>
	/// Setup for a Daily Challenge or World Challenge level
	/// </summary>
	private void SetupStarsForChallengeLevel()
	{
		float firstRelativePos = (float)GameMgr.Inst.FirstStarGoal / (float)GameMgr.Inst.ThirdStarGoal;
		float secondRelativePos = (float)GameMgr.Inst.SecondStarGoal / (float)GameMgr.Inst.ThirdStarGoal;
		PlaceProgressStars( firstRelativePos, secondRelativePos );	
		// In a challenge, goals already reached by the previous score are hidden.
		DisableClaimedChallengeGoals();
	}

	private void PlaceProgressStars( float firstRelativePos, float secondRelativePos, float thirdRelativePos = 1f )
	{
		Vector3 pos = Stars[0].localPosition;
		// The cast snaps to whole units. For example, 0.2 of a 400-wide slider gives 80.
		pos.x = (int)(firstRelativePos * _scoreSlider.width);
		Stars[0].localPosition = pos;
		
		//second star
		pos = Stars[1].localPosition;
		pos.x = (int)(secondRelativePos * _scoreSlider.width);
		Stars[1].localPosition = pos;
		
		//third star
		pos = Stars[0].localPosition;
		pos.x = (int)(thirdRelativePos * _scoreSlider.width);
		Stars[2].localPosition = pos;	
	}
	
	private void DisableClaimedChallengeGoals()
	{
		// A star stays visible only while the previous score is below its goal. Equal counts as
		// claimed.
		Stars[0].gameObject.SetActive( GameMgr.Inst.PreviousScore < GameMgr.Inst.FirstStarGoal );
		Stars[1].gameObject.SetActive( GameMgr.Inst.PreviousScore < GameMgr.Inst.SecondStarGoal );		
		Stars[2].gameObject.SetActive( GameMgr.Inst.PreviousScore < GameMgr.Inst.ThirdStarGoal );	
	}
	
	/// <summary>
	/// MonoBehavior
	/// </summary>
	public void Update()
	{
		_nuclearTimer -= Time.deltaTime;
		
		if( GameMgr.Inst != null )
		{
			if( Stars.Count > 0 )
			{
				// The else-if awards at most one star per frame. If a single score jump passes
				// several goals, the stars light on consecutive frames in goal order. StarsReward
				// counts the stars awarded so far.
				if( GameMgr.Inst.StarsReward < 1 && GameMgr.Inst.LevelScore >= GameMgr.Inst.FirstStarGoal)
				{
					GameMgr.Inst.StarsReward++;
					Stars[0].GetComponent<TweenController>().ResetAndPlayAll(true);
						
					// The activation object's children are switched off first, then the object is
					// enabled and its particles played.
					GameObject starOn = Stars[0].FindChild( "Star_Activate" ).gameObject;
					
					foreach( Transform child in starOn.transform )
						child.gameObject.SetActive( false );
					
					starOn.SetActive( true );
					starOn.particleSystem.Play();
				}
				else if( GameMgr.Inst.StarsReward < 2 && GameMgr.Inst.LevelScore >= GameMgr.Inst.SecondStarGoal)
				{
					GameMgr.Inst.StarsReward++;
					Stars[1].GetComponent<TweenController>().ResetAndPlayAll(true);
					
					GameObject starOn = Stars[1].FindChild( "Star_Activate" ).gameObject;
					
					foreach( Transform child in starOn.transform )
						child.gameObject.SetActive( false );
					
					starOn.SetActive( true );
					starOn.particleSystem.Play();			
	
				}
				else if( GameMgr.Inst.StarsReward < 3 && GameMgr.Inst.LevelScore >= GameMgr.Inst.ThirdStarGoal)
				{
					GameMgr.Inst.StarsReward++;
					Stars[2].GetComponent<TweenController>().ResetAndPlayAll(true);
						
					GameObject starOn = Stars[2].FindChild( "Star_Activate" ).gameObject;

					foreach( Transform child in starOn.transform )
						child.gameObject.SetActive( false );
					
					starOn.SetActive( true );
					starOn.particleSystem.Play();
				}
			}
		}
	}

	/// <summary>
	/// Returns the position of the health bar +/- the total health at that point.
	/// Used by StatusPopup.
	/// </summary>
	public Vector3 GetHealthWorldPoint( int relPosition )
	{
		return _healthBar.GetWorldPointOnHealth( relPosition );
	}

	#endregion

	#region Powerup methods
	
	private bool HUDOverlayActive
	{
		get
		{
			// The back button does nothing while any of these panels is up.
			return GameSystem.Inst.PausePanel.IsActive ||
				GameSystem.Inst.ContinuePanel.IsActive ||
				GameSystem.Inst.ResultsPanel.IsActive ||
				CommonScreensMgr.Inst.IsPanelActive( "PurchaseScreen" ) ||  //make sure these match the IDs of the screens returned by the purchase popup's buy buttons
				CommonScreensMgr.Inst.IsPanelActive( "PreGameScreen" );
		}
	}
	
	protected override void OnBackButton()
	{
		if( HUDOverlayActive )
			return;
		
		// Pause is reachable only while the pause objects show. DeactivateNavButtons hides them.
		if( !_pauseObjects.activeSelf ) 
			return;

		GameSystem.Inst.PausePanel.TransitionIn ();	
	}
	
	public override void ButtonClicked( GUIButton button )
	{
		// Clicks are ignored while the panel is transitioning.
		if( _transitionDir != 0 )
			return;
		
		switch( button.name )
		{	
		case "NuclearBtn":
			// An armed Full Atomic adds 100 breath. An item is consumed only while the meter is
			// below its cap of 100 * (1 + bonus charges), which is 200 with one bonus. The
			// tutorial override adds 100 without consuming or clearing the vignette.
			if( FullAtomicActive || TutorialScreen.TutOverrideFullAtomic )
			{
				FullAtomicActive = false;
				if( !TutorialScreen.TutOverrideFullAtomic )
				{
					if (GameMgr.Inst.CurrentNuclear < 100 * ( 1 + PlayerProfile.Inst.MonsterBonusNukeCharges ))
					{
						PlayerProfile.Inst.RemoveInventory( Defines.InventoryItem.FullAtomic );
						NukeHudPowerup.UpdateAppearance( Defines.InventoryItem.FullAtomic );
						
						AnalyticsMgr.Inst.UsedFullAtomic();
					}
					ActivateFullAtomicVignette( false );
				}
				GameMgr.Inst.AddNuclear( 100 );
			}
			// nuke the player
			else if( GameMgr.Inst.CurrentNuclear >= 100 
					 && _nuclearTimer < 0 
					 && _nuclearFillSprite.gameObject.activeSelf == false )
			{
				if (!GameSystem.Inst.InCombat || CombatFSM.Inst.CurrentState != StateID.PlayerTurn || !GameBoard.Inst.CanMatch) return;
				NuclearBreathActivated();
				
				StartCoroutine( DoNukePowerUiEffects() );
				
				// The critical multiplier scales both damages, which are then truncated. For
				// example, 1.5 × 40 gives 60.
				float nukeScale = PlayerProfile.Inst.DetermineMonsterBreathCritical();
				
				// make sure the player can't do anything while their G bar is dissipating.
				GameBoard.Inst.MatchState = GameBoard.MatchingState.InCombat;
				GameBoard.Inst.freeMove = true;
				StartCoroutine(CombatSystem.Inst.StartMonsterActionAsync(Defines.TileTypes.ActivatePower, 
				                                                         (int)(nukeScale * PlayerProfile.Inst.MonsterBreathDamage), 
				                                                         (int)(nukeScale * PlayerProfile.Inst.MonsterBreathSplashDamage), 
				                                                         0, 0));
			}
			break;
					
		case "PauseBtn":
			AudioController.Play( "sfx_ui_button_confirm" );
			GameSystem.Inst.PausePanel.TransitionIn();
			break;
			
		case "FingerBlastBtn":
			// Free Blast cannot be armed while Full Atomic is armed. With no stock, the game
			// pauses and the purchase screen offers a pack of 3.
			if (!FullAtomicActive && !TutorialScreen.TutOverrideFreeBlast && GameBoard.Inst.CanMatch )
			{
				// if have any pieces of free blast, trigger powerup, otherwise buy boost pack
				if (PlayerProfile.Inst.GetInventoryQuantity(Defines.InventoryItem.FreeBlast) > 0)
				{
					ActivateBoostPurchase(Defines.InventoryItem.FreeBlast);
				}
				else
				{
					GameSystem.Inst.PauseGame(true);
					// Remembered so FinalizeBoostPurchase knows which item to add and arm.
					purchasedInventory = Defines.InventoryItem.FreeBlast;
					((PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen")).SetupPowerupPurchase(Defines.InventoryItem.FreeBlast, 
					                                                                                 3, 
					                                                                                 FinalizeBoostPurchase);
				}
			}
			break;
			
		case "InstNukeBtn":
			// Full Atomic cannot be armed while Free Blast is armed.
			if( !GameBoard.Inst.FreeBlastActive && !TutorialScreen.TutOverrideFullAtomic )
			{
				// if have any pieces of full atomic, trigger powerup, otherwise buy boost pack
				if( PlayerProfile.Inst.GetInventoryQuantity( Defines.InventoryItem.FullAtomic ) > 0 )
				{
					ActivateBoostPurchase(Defines.InventoryItem.FullAtomic);
				}
				else
				{
					GameSystem.Inst.PauseGame(true);
					purchasedInventory = Defines.InventoryItem.FullAtomic;
					((PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen")).SetupPowerupPurchase(Defines.InventoryItem.FullAtomic, 
					                                                                                 3, 
					                                                                                 FinalizeBoostPurchase);
				}
			}
			break;

		case "StunRoarBtn":
			// This only arms Stun Roar. The charge is spent through SkreeonkBtn.
			if( !StunRoarActive )
			{
				// if have any pieces of Stun Roar trigger powerup, otherwise buy boost pack
				if( PlayerProfile.Inst.GetInventoryQuantity( Defines.InventoryItem.StunRoar ) > 0 )
				{
					ActivateBoostPurchase(Defines.InventoryItem.StunRoar);
				}
				else
				{
					GameSystem.Inst.PauseGame(true);
					purchasedInventory = Defines.InventoryItem.StunRoar;
					((PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen")).SetupPowerupPurchase(Defines.InventoryItem.StunRoar, 
					                                                                                 3, 
					                                                                                 FinalizeBoostPurchase);
				}
			}
			break;

		case "SkreeonkBtn":
			// If the player is in combat and is not currently attacking a building
			// (skreeonk doesn't work on buildings) then consume their charge,
			// disable the skreeonk vignette, and run the skreeonk co-routine
			if( GameSystem.Inst.InCombat 
		   	   && GameSystem.Inst.ClosestEnemyGroup.Vignette.VignetteType != Defines.VignetteTypes.Building )
			{
				StunRoarActive = false;
				
				if( !TutorialScreen.TutOverrideAtomicRoar )
				{
					PlayerProfile.Inst.RemoveInventory( Defines.InventoryItem.StunRoar );
					StunRoarHudPowerup.UpdateAppearance( Defines.InventoryItem.StunRoar );
					AnalyticsMgr.Inst.UsedStunRoar();
				}
				ActivateStunRoarVignette( false );
				StartCoroutine(GameSystem.Inst.pcControl.DoSkreeonk());
			}
			break;
			
		case "InstantBoostBack":
			// back button on subscreen
			if( FullAtomicActive )
			{
				FullAtomicActive = false;
				ActivateFullAtomicVignette( false );
			}
			else if( GameBoard.Inst.FreeBlastActive )
			{
				GameBoard.Inst.FreeBlastActive = false;
				ActivateFreeBlastVignette( false );
			}	
			else if( StunRoarActive )
			{
				StunRoarActive = false;
				ActivateStunRoarVignette( false );
			}
			break;
		
		case "DebugPanelBtn":
			DebugScreen.ActivateDebugPanel();
			break;
		}
	}	
	
	public void UpdatePowerupButton( Defines.InventoryItem item )
	{
		// Other items are ignored.
		switch( item )
		{
		case Defines.InventoryItem.FreeBlast:
			FingerHudPowerup.UpdateAppearance( Defines.InventoryItem.FreeBlast );
			break;
		case Defines.InventoryItem.FullAtomic:
			NukeHudPowerup.UpdateAppearance( Defines.InventoryItem.FullAtomic );
			break;
		case Defines.InventoryItem.StunRoar:
			StunRoarHudPowerup.UpdateAppearance( Defines.InventoryItem.StunRoar );
			break;
		}
	}
	
	/// <summary>
	/// This toggles rather than sets, so a second call disarms. DeactivateNavButtons relies on that
	/// to switch armed powers off.
	/// </summary>
	private void ActivateBoostPurchase( Defines.InventoryItem boost)
	{
		if (boost == Defines.InventoryItem.FreeBlast)
		{
			GameBoard.Inst.FreeBlastActive = !GameBoard.Inst.FreeBlastActive;
			ActivateFreeBlastVignette( GameBoard.Inst.FreeBlastActive );
		}
		if (boost == Defines.InventoryItem.FullAtomic)
		{
			FullAtomicActive = !FullAtomicActive;
			ActivateFullAtomicVignette( FullAtomicActive );
		}
		if (boost == Defines.InventoryItem.StunRoar)
		{
			StunRoarActive = !StunRoarActive;
			ActivateStunRoarVignette( StunRoarActive );
		}
	}
	
	/// <summary>
	/// The empty default delegate lets it be invoked without a null check.
	/// </summary>
	public event Action NuclearBreathActivated = delegate {};
	
	public void ActivateFreeBlastVignette( bool active )
	{
		if( active )
		{
			// Board clipping is off while the Free Blast vignette shows and comes back when it
			// ends.
			GameBoard.Inst.ActivatePanelClipping( false );
			// adjust vignette to be in the right spot
			if( !_faderObject.activeSelf )
			{
				BindFaderToTransform(_freeBlastAnchor, _vignetteDepthShift);
			}
		}
		else 
		{
			// clear any effect of the + depth shift, and rebind fader to back level.
			if( _faderObject.activeSelf )
			{
				CommonScreensMgr.AdjustWidgetDepth( _freeBlastAnchor, -_vignetteDepthShift );
			}
			
			// bring inventory panel/purchase panel back in.
			GameBoard.Inst.ActivatePanelClipping( true );
		}
		_faderObject.SetActive( active );
	}
	
	public void ActivateFullAtomicVignette( bool active )
	{
		// Here the shift is applied and removed unconditionally, so true and false calls must
		// alternate to keep widget depth balanced.
		_faderObject.SetActive( active );
		if( active )
		{
			BindFaderToTransform(_fullAtomicAnchor, _vignetteDepthShift);
		}
		else
		{
			CommonScreensMgr.AdjustWidgetDepth( _fullAtomicAnchor, -_vignetteDepthShift );
		}
	}
	
	[SerializeField] private Transform _stunRoarAnchor;
	
	/// <summary>
	/// While StunRoar is active: put the skreeonk vignette on.
	/// </summary>
	public void ActivateStunRoarVignette( bool active )
	{
		// The skreeonk group follows the fader. The same true/false alternation rule applies.
		_faderObject.SetActive( active );
		_skreeonkGroup.SetActive( active );
		if( active )
		{
			BindFaderToTransform(_stunRoarAnchor, _vignetteDepthShift);
		}
		else
		{
			CommonScreensMgr.AdjustWidgetDepth( _stunRoarAnchor, -_vignetteDepthShift );
		}
	}
	
	/// <summary>
	/// Common method to parent the fader to a given transform,
	/// then adjust its depth shift to that transform's particular group.
	/// </summary>
	private void BindFaderToTransform( Transform target, int depthShift )
	{
		// Reparenting keeps the world transform, so scale and position are reset to fit the new
		// anchor.
		_faderObject.transform.parent = target;
		_faderObject.transform.localScale = Vector3.one;
		_faderObject.transform.position = Vector3.zero;
		
		// Callers undo this by passing the negative shift.
		CommonScreensMgr.AdjustWidgetDepth( target, depthShift );
	}
	
	private void FinalizeBoostPurchase( bool success, int quantity = 3 )
	{
		// On failure nothing is added and purchasedInventory keeps its value. Either way the game
		// is unpaused.
		if( success )
		{
			PlayerProfile.Inst.AddInventory( purchasedInventory, quantity );
			UpdatePowerupButton( purchasedInventory );
			
			ActivateBoostPurchase( purchasedInventory );
			purchasedInventory = Defines.InventoryItem.NoItem;
		}	
		GameSystem.Inst.PauseGame( false );

		GameBoard.Inst.DisableWaveAnimation();
	}
	#endregion
	
	#region update methods
			
	private Transform _freeBlastAnchor;

	public void SetScore( int score, bool doAnims )
	{
		_scoreCounter.UpdateScoreDynamically( score, doAnims );
		
		if( doAnims )
		{
			// Slider position is score / ThirdStarGoal. For example, 2500 of 5000 gives 0.5.
			_scoreSlider.SetDestinationPos( (float)score / (float)GameMgr.Inst.ThirdStarGoal );
			_scoreSlider.TweenToDestination();
		}
		else
			_scoreSlider.Initialize( (float)score / (float)GameMgr.Inst.ThirdStarGoal );	
	}
		
	public void SetupHeader()
	{
		if( !GameMgr.Inst ) return;
			
		// Each charge is 100 breath. One charge plus an active Full Atomic gives 200. The display
		// is set without animation, then the manager is given the same amount.
		int nuclear = 100*PlayerProfile.Inst.MonsterStartingNukeCharges;
		if( GameMgr.Inst.IsPowerupActive( Defines.InventoryItem.FullAtomic ) )
			nuclear += 100;
		
		if( nuclear <= 0 )
			SetNuclear( 0, false );
		else
		{
			SetNuclear( nuclear, false );
			GameMgr.Inst.AddNuclear( nuclear );
		}

		_scoreCounter.UpdateScoreDynamically( 0, false );
	}
	
	// Mini objective method
	public ObjectiveDisplayHUD CreateMiniObjectiveDisplay()
	{
		// Keeps the top black bar visible in Initialize.
		_usingObjectives = true;
		
		_objectivePrefab.gameObject.SetActive( true );
		ObjectiveDisplayHUD newGoal = Instantiate( _objectivePrefab );
		newGoal.gameObject.SetActive( true );
		newGoal.transform.parent = _objectivePrefab.transform.parent;
		newGoal.transform.localScale = _objectivePrefab.transform.localScale;
		
		Vector3 pos = _objectivePrefab.transform.localPosition;
		// Each new bar is offset by count × _objectiveOffset. An offset of 120 gives 0, 120, 240.
		pos.x = objectiveBarCount*_objectiveOffset;
		
		newGoal.transform.localPosition = pos;
		objectiveBarCount++;
		_objectivePrefab.gameObject.SetActive( false );
		
		return newGoal;
	}
	
	public void CenterObjectives()
	{
		Vector3 pos = _objectivePrefab.transform.parent.localPosition;
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds( _objectivePrefab.transform.parent.transform );
		
		// Moves the parent so the content's right edge ends _objectiveGutter left of its origin. A
		// bounds max of 360 with gutter 10 gives -370.
		pos.x = -(bounds.center.x + bounds.extents.x + _objectiveGutter);
		
		_objectivePrefab.transform.parent.localPosition = pos;
	}
	
	
	/// <summary>
	/// Set the nuclear power level in the HUD element
	/// </summary>
	/// <param name="nuclear">0 - 100</param>
	/// <param name="doAnimation">if SetNuclear is called from Status popup, it should immediately as the popup will animate the change</param>
	public void SetNuclear( float nuclear, bool doAnimation = true )
	{
		// Range is 0 to 100 × (1 + bonus charges). With one bonus charge, 200 maps to slider
		// position 2.0.
		nuclear = Mathf.Clamp( nuclear, 0, 100*(1+PlayerProfile.Inst.MonsterBonusNukeCharges) );
		
		//if our current nuclear level is less than our final nuclear level then
		//	animate the breath text so the player know they made progress
		if ( _nuclearPercentAnim.CurrentNumber < nuclear )
		{
			TweenScale tween = _nuclearPercentAnim.GetComponent<TweenScale>();
			
			tween.Reset();
			tween.PlayForward();
		}
		
		_nuclearPercentAnim.UpdateDestinationDynamically( Mathf.FloorToInt(nuclear), true );
		
		float relativeNucXPos = nuclear/100f;
		
		_nuclearSlider.SetDestinationPos( relativeNucXPos );
		_nuclearSlider.TweenToDestination();
		
		// if we wish to wait until later to update the nuclear icon
		if( !doAnimation )
			UpdateNuclearDisplay( nuclear >= 100 );
		else
		{
			// Delay the update of the nuclear state until after the scoring is done
			StartCoroutine( WaitAndUpdateNuclearDisplay(nuclear, 1) ); // increased because of long powerup sequence
			
			_nuclearFillParts.gameObject.SetActive( true );
			_nuclearFillParts.Play();
		}
	}	
	
	/// <summary>
	/// can cancel if we get nuc down due to restoration
	/// </summary>
	IEnumerator WaitAndUpdateNuclearDisplay( float nuclearLevel, float startDelay )
	{
		// Waits in real time that does not advance while the game is suspended.
		yield return GameMgr.Inst.WaitRealUnsuspendedTime( startDelay );
		
		// This is an exact float comparison. Any later change skips this update, and the later
		// SetNuclear call schedules its own.
		if( GameMgr.Inst.CurrentNuclear == nuclearLevel )
			UpdateNuclearDisplay( nuclearLevel >= 100 );
	}
	
	/// <summary>
	/// Determines the position to display the predicted nuclear number.
	/// </summary>
	/// <param name='predictedAddition'>
	/// Predicted addition to the current nuclear level.
	/// </param>
	public void UpdatePredictedNuclear( float predictedAddition )
	{
		// Uses the same scale as SetNuclear, where 100 breath is 1.0.
		_nuclearSlider.SetDestinationPos( (GameMgr.Inst.CurrentNuclear + predictedAddition)/ 100f );
	}
	
	/// <summary>
	/// Updates the gradient and disables the fill sprite & slider or enables the fill sprite & slider.
	/// </summary>
	/// <param name='active'>
	/// If true, sets the glow effect to active.
	/// If false, sets the fill sprite and slider to active.
	/// </param>
	public void UpdateNuclearDisplay( bool active )
	{
		// switch the background sprite
		_nuclearBackgroundSprite.spriteName = (active ? "atomicbreath_lit" : "atomicbreath_unlit");
		
		//turn the nuclear fill & slider on when not full
		_nuclearFillSprite.gameObject.SetActive( !(active) );
		_nuclearSlider.gameObject.SetActive( !(active) );
		
		//reset the scale back to 100% from the tween
		_nuclearPercentAnim.GetComponent<TweenScale>().enabled = false;	
		_nuclearPercentAnim.transform.localScale = Vector3.one;
		
		// nuke is full
		if( active )
		{
			// we want a clean alert transition.
			if( !_nuclearGlowParts.isPlaying )
				AudioController.Play("sfx_ui_nuclear_power_alert");
			
			_nuclearGlowParts.gameObject.SetActive( true );
			_nuclearGlowParts.Play();
		}
		// npt showing yet
		else
		{
			// we don't want skipped powerup effects to prematurely create "off" states.
			if( _nuclearGlowParts.isPlaying )
			{
				// Plays only when leaving a glowing, full state.
				AudioController.Play( "sfx_ui_nuclear_power_select" );
				_nuclearGlowParts.Stop();
			}
			
			_nuclearGlowParts.gameObject.SetActive( false );
		}
	}	
	
	/// <summary>
	/// Uses up the nuke energy, then after a delay removes blockers from the board,
	/// refills it and refunds any nuke earned back.
	/// </summary>
	private IEnumerator DoNukePowerUiEffects()
	{
		// deduct nuke energy used
		// 	Note: need to do this before this co-routine completes so that the nuke
		//		  doesn't auto-restore after the combat completes
		GameMgr.Inst.AddNuclear( -100 );	

		// Activating the breath also awards score.
		GameMgr.Inst.AddScore(PlayerProfile.Inst.AtomicActivatedScore, Defines.ScoreType.Points);
		
		// Blocks another breath for two seconds.
		_nuclearTimer = 2;
		
		yield return GameMgr.Inst.WaitRealUnsuspendedTime( 1.1f );
		
		// The board is refilled only if blockers were removed.
		if ( GameBoard.Inst.RemoveBlockers( PlayerProfile.Inst.MonsterNukeBlockerRemoval ) )
		{
			// kick it off refilling the holes!
			StartCoroutine(
				GameBoard.Inst.FillEmpty( GameSystem.Inst.endMatchWaitTime, false ) );
		}
		
		// restore part of the nuke that was used
		int refundedNuke = PlayerProfile.Inst.DetermineMonsterNukeRefund();
		// Only a positive refund shows the popup and adds breath.
		if( refundedNuke > 0 )
		{
			_statusPopups.DoRegenPopup();
			GameMgr.Inst.AddNuclear( refundedNuke );
		}
	}
	
	public void DeactivateNavButtons()
	{
		// Armed powers are toggled off before their buttons hide, so their vignettes and depth
		// shifts are cleared.
		_pauseObjects.SetActive (false);
		
		// Undo effects of Powerup being on (wasn't a PCControl random indexer nor an activated btn
		if( GameBoard.Inst.FreeBlastActive )
		{
			ActivateBoostPurchase( Defines.InventoryItem.FreeBlast );
		}
		FingerHudPowerup.gameObject.SetActive( false );
		
		if( FullAtomicActive )
		{
			ActivateBoostPurchase( Defines.InventoryItem.FullAtomic );
		}
		NukeHudPowerup.gameObject.SetActive( false );
		
		if( StunRoarActive )
		{
			ActivateBoostPurchase( Defines.InventoryItem.StunRoar );
		}
		StunRoarHudPowerup.gameObject.SetActive( false );
	}
	
	public void UpdateNukeHintSparkle( bool active )
	{
		NukeHudPowerup.ActivateHintSparkleEffects( active );
	}
	
	public void UpdateFreeBlastHintSparkle( bool buttonSparkleActive, bool bottomRowSparkleActive )
	{
		if( bottomRowSparkleActive )
			FingerHudPowerup.ActivateHintSparkleEffects( buttonSparkleActive, DoSparkleOnBottomRow );
		else
			FingerHudPowerup.ActivateHintSparkleEffects( buttonSparkleActive );
	}
	
	// called from above
	public void DoSparkleOnBottomRow()
    {
		// Sparkles columns 0..6 of row 5, so fixedTiles must be at least 7 by 6.
		for( int tX = 0; tX < 7; ++tX )
		{
			CoroutineMgr.Inst.StartCoroutine( GameBoard.Inst.fixedTiles[tX,5].DoSparkleHint() );
		}
	}
	
	[SerializeField] private PowerupHudDisplay StunRoarHudPowerup;
	[SerializeField] private GameObject _skreeonkGroup;
	private bool StunRoarActive;
	
	public void UpdateStunHintSparkle( bool active )
	{
		StunRoarHudPowerup.ActivateHintSparkleEffects( active );
	}

	#endregion
	
}
