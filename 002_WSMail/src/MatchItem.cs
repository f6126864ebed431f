/*
 * Drives a single board tile in a Unity match game: it picks the tile's base type and sprite,
 * layers optional advanced effects (blockers, fire, explosives, score and time bonuses) on top,
 * and updates the visuals to match. The board calls AssignRandomTile or AssignTile to fill the
 * tile, and touch input is passed back to GameBoard. After matches, it calls TileWasMatched. On
 * each turn step it calls ProgressTimeOneStep, which returns how long the board should wait while
 * any coroutine-driven effect plays. ResetTile must run before a new type or effect is applied,
 * because effect setup assumes the addon, timer and bonus visuals start hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatchItem : MonoBehaviour 
{
	/// <summary>
	/// Wait returned for an explosive; the existing comment below shows when the stagger makes the
	/// real wait longer.
	/// </summary>
	private const float EXP_WAIT_DUR = 1.5f;
	/// <summary>
	/// Wait returned for fire spread; it covers the 0.1 s fade-out plus the 0.25 s fade-in in
	/// StaggerFireSpread.
	/// </summary>
	private const float FIRESPREAD_WAIT_DUR = 0.5f;
	/// <summary>
	/// Wait returned for spiky tiles; it exceeds the largest random delay of 0.25 s used before the
	/// damage lands.
	/// </summary>
	private const float SPIKY_WAIT_DUR = 0.4f;
	private const float STAGGER_WAIT_DUR = 0.1f;
	private const float EXP_HIGHLIGHT_WAIT_DUR = 0.5f;
	private const float EXP_COUNTDOWN_WAIT_DUR = 0.5f;
	private const float FIRESPREAD_SHRINK_WAIT_DUR = 0.1f;
	private const float FIRESPREAD_GROW_WAIT_DUR = 0.25f;
	private const float SPIKY_MAXSTAGGER_DUR = 0.25f;
	
	/// <summary>
	/// Indexed by tile type value minus one, so type value 1 gives the first entry. The five
	/// circles are the attack types that TypeIsAttack accepts, and the two hexes match the Defense
	/// and Nuclear grouping.
	/// </summary>
	public static string[] matchSprites = new string[] { 	"blue_circle",
															"yellow_circle",
															"orange_circle",
															"purple_circle",
															"silver_circle",
															"health_hex",
															"atomic_hex" };
	
	/// <summary>
	/// Entries are chosen by fixed index in SetupAdvancedTile: 0 rubble, 1 explosive, 2 spiky, 3
	/// wild and 4 fire.
	/// </summary>
	public static string[] advancedSprites = new string[] {	"rubble_square",
															"bomb_square",
															"soldier_square",
															"wild_circle",
															"fire_square" };
	
	public delegate void MatchStateCallBack( MatchItem item );
	
	public Cell cell;
	public TilePoint point;
	
	/// <summary>
	/// Set from !GameBoard.Inst.CanMatch whenever the tile is filled or given an effect. While it
	/// is true, ProgressTimeOneStep does nothing, so a tile that arrived during resolution does not
	/// tick in that same step.
	/// </summary>
	public bool droppedInThisTurn = true;
	public Defines.AdvancedTileTypes advancedEffect;
	public LevelDef.AdvancedTileDef advancedEffectDef;
	
	/// <summary>
	/// Jitter moves the tile to a new random offset every 0.05 s, up to 3 units either way on x and
	/// y.
	/// </summary>
	private float jitterTimeIncrement = 0.05f;
	private float maxJitterOffset = 3f;
	
	public static float crumblePauseMax = 4f;
	public static float crumblePauseMin = 0.5f;
	private float crumblePause;
	
	private GameObject[] flashPrefab;
	
	[SerializeField]
	private TweenController HardBlockIntroTweens;

	public Transform offsetTransform,
	spriteRootTransform;
	
	public UISprite	tileSprite,
	glowEffectSprite;
	
	[SerializeField]
	private UISprite powerNodeSprite;
	
	[SerializeField]
	private UISprite powerNodeWhiteSprite;
	
	[SerializeField]
	private UISprite addonSprite;
	
	[SerializeField]
	private UISprite flameAddonSprite;

	[SerializeField]
	private UISprite timerSprite;
	
	[SerializeField]
	private UISprite SmallAddonBackground;

	[SerializeField]
	private UISprite SmallAddonSprite;
	
	[SerializeField]
	private UILabel SmallAddonLabel;
	
	[SerializeField]
	private TweenAlpha AddonAlphaTween;
	
	[SerializeField]
	private TweenColor FlameColorTween;
	
	[SerializeField]
	private TweenScale AddonScaleTween;

	[SerializeField]
	private TweenAlpha IconAlphaTween;

	private int advancedEffectTimer;
	/// <summary>
	/// Set only by SetTileDirty and cleared by ResetTile and SetTileEmpty; while set, IsClean
	/// returns false, so fire spread cannot pick this tile.
	/// </summary>
	[HideInInspector] public bool Dirty;
	public bool IsPowerNode;
	/// <summary>
	/// Zero means no boost; IsScoreBoost tests for a value above zero, and SetupFreeBlast clears it
	/// after scoring.
	/// </summary>
	public int scoreBoostFactor;
	
	[HideInInspector] public bool doJitter;
	
	public bool TutorialDeactivation;
	
	// This button is pressed
	public void OnPress (bool isDown)
	{
		if (GameSystem.Inst) 
		{
			GameBoard.Inst.OnPressAction(this, isDown);
		}
	}
	
	//Tile dragged?
	public void OnDrag(Vector2 delta) 
	{
		if (GameSystem.Inst)   
		{
			GameBoard.Inst.OnDragAction(delta);
		}
	}
	
	public void SetTileSelected(bool selected)
	{
		if (selected)
		{
			// Power nodes and plain tiles use separate selected scales from GameSystem;
			// deselecting always returns to scale 1.
			spriteRootTransform.localScale = Vector3.one * ((IsPowerNode) ? GameSystem.Inst.scalePowerNodeSelected : GameSystem.Inst.scaleNodeSelected);
			
			glowEffectSprite.color = Color.white;
			glowEffectSprite.transform.localPosition = new Vector3(75, -75, 0);
		}
		else
		{
			spriteRootTransform.localScale = Vector3.one;
			
			glowEffectSprite.color = GameSystem.Inst.shadowColor;
			// Unselected tiles show the glow as a shadow, using the shadow colour and the base
			// offset moved by shadowOffset.
			glowEffectSprite.transform.localPosition = (new Vector3(75, -75, 0)) + GameSystem.Inst.shadowOffset;
		}
	}
	
	public void AssignRandomTile() 
	{
		// Tiles filled while the board cannot match are flagged so that their effects skip the
		// current time step.
		droppedInThisTurn = !GameBoard.Inst.CanMatch;
		
		ResetTile();
		
		// SetRandomTile's return value is treated as a 1-based type, hence the minus one when
		// indexing the sprite table.
		tileSprite.spriteName = matchSprites[cell.SetRandomTile() - 1];
		
		SetTileShape();
		
		// A timed level uses its own random roll for the time bonus, and the bonus wins over any
		// score boost or wild.
		if(GameMgr.Inst.LevelType == Defines.LevelType.Timed && UnityEngine.Random.value < GameSystem.Inst.TimeTileDropChance)
		{
			SetupAdvancedTile(Defines.AdvancedTileTypes.BonusTime);
			return;
		}
		
		// Score boost and wild share one roll in stacked bands. For example, with 0.1 and 0.05, a
		// roll of 0.12 can only give a wild. If the score boost powerup is off, a roll of 0.05
		// also falls through to the wild check and passes it, so wild then covers the whole 0.15
		// band.
		float rand = UnityEngine.Random.value;
		float totalchance = GameSystem.Inst.ScoreBoostChance;
		if (GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.ScoreBoost) && rand < totalchance)
		{
			SetupAdvancedTile(Defines.AdvancedTileTypes.ScoreBoost);
			return;
		}
		
		totalchance += GameSystem.Inst.WildDropChance;
		if(GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.WildCard) && rand < totalchance)
		{
			SetupAdvancedTile(Defines.AdvancedTileTypes.Wild);
			return;
		}
	}
	
	public void AssignTile(Defines.TileTypes newType)
	{
		droppedInThisTurn = !GameBoard.Inst.CanMatch;
		ResetTile();

		cell.cellType = newType;
		tileSprite.spriteName = matchSprites[(int)cell.cellType - 1];
		
		SetTileShape();
	}
	
	private void SetTileShape()
	{
		// Attack types and wilds get circle art, Defense and Nuclear get hex art, and every other
		// type gets square art. The two addon setters below use the same grouping.
		if(TypeIsAttack(cell.cellType) || cell.cellType == Defines.TileTypes.WildTile)
		{
			glowEffectSprite.spriteName = "glow_circle";
		}
		else if(cell.cellType == Defines.TileTypes.Defense || cell.cellType == Defines.TileTypes.Nuclear)
		{
			glowEffectSprite.spriteName = "glow_hex";
		}
		else
		{
			glowEffectSprite.spriteName = "glow_square";
		}
	}
	
	private void SetReinforcedAddon()
	{
		if(TypeIsAttack(cell.cellType) || cell.cellType == Defines.TileTypes.WildTile)
		{
			addonSprite.spriteName = "reinforce_circle";
		}
		else if(cell.cellType == Defines.TileTypes.Defense || cell.cellType == Defines.TileTypes.Nuclear)
		{
			addonSprite.spriteName = "reinforce_hex";
		}
		else
		{
			addonSprite.spriteName = "reinforce_square";
		}

		// Both soft-blocker addons use the same reinforceAddonOffset position.
		addonSprite.transform.localPosition = GameSystem.Inst.reinforceAddonOffset;
	}

	private void SetFireSpreadAddon()
	{
		if(TypeIsAttack(cell.cellType) || cell.cellType == Defines.TileTypes.WildTile)
		{
			addonSprite.spriteName = "fire_circle";
			flameAddonSprite.spriteName = "fire_circle_glow";
		}
		else if(cell.cellType == Defines.TileTypes.Defense || cell.cellType == Defines.TileTypes.Nuclear)
		{
			addonSprite.spriteName = "fire_hex";
			flameAddonSprite.spriteName = "fire_hex_glow";
		}
		else
		{
			addonSprite.spriteName = "fire_square";
			flameAddonSprite.spriteName = "fire_square_glow";
		}
		
		addonSprite.transform.localPosition = GameSystem.Inst.reinforceAddonOffset;
	}

	public void SetTileDirty()
	{
		Dirty = true;
	}
	
	public void SetRandomAdvancedEffect() 
	{
		// An empty definition list leaves the tile unchanged. Random.Range with int bounds
		// excludes the upper bound, so the index is always valid.
		if(GameMgr.Inst.AdvTileDefs.Count == 0)
			return;
		
		SetupAdvancedTile(GameMgr.Inst.AdvTileDefs[Random.Range(0, GameMgr.Inst.AdvTileDefs.Count)]);
	}

	public void SetupAdvancedTile(LevelDef.AdvancedTileDef myDef, bool doAnims = false)
	{
		// The definition is stored before dispatching because the explosive case reads its
		// countdown here. Later actions read chanceForRubble and damage from the same field.
		// Calling the enum overload directly keeps whatever definition was stored earlier.
		advancedEffectDef = myDef;
		SetupAdvancedTile(myDef.myType, doAnims);
	}
	
	/// <summary>
	/// Drop overlaying effects onto the tile.
	/// Rubble = hard block
	/// Explosive = hard block, counts down and turns itself and nearby tiles into rubble
	/// Reinforced = soft block, applied on drop
	/// Fire = remains once fire spread burns out
	/// FireSpread = soft block, applied on drop, spreads onto an adjacent clean tile
	/// Spiky = hard block, damages the player when triggered
	/// ScoreBoost = multiplied the tile score's value
	/// Wild = match as any tile type
	/// </summary>
	public void SetupAdvancedTile(Defines.AdvancedTileTypes assignedEffect, bool doAnims = false)
	{
		droppedInThisTurn = !GameBoard.Inst.CanMatch;
		// Reinforced, FireSpread, ScoreBoost and BonusTime leave cellType alone and only add an
		// overlay. Explosive, Fire, Rubble, Spiky and Wild replace both the sprite and the
		// cellType.
		advancedEffect = assignedEffect;
		
		switch (assignedEffect)
		{
		case Defines.AdvancedTileTypes.Reinforced:
			SetReinforcedAddon();
			advancedEffect = Defines.AdvancedTileTypes.Reinforced;
			addonSprite.enabled = true;
			
			if (doAnims)
			{
				DoHardBlockerIntro();
			}

			break;
		case Defines.AdvancedTileTypes.Explosive:
			tileSprite.spriteName = advancedSprites[1];
			cell.cellType = Defines.TileTypes.Explosive;
			
			// Shows the timer and sets the countdown that ProgressTimeOneStep decrements on each
			// step.
			ActivateEffectTimer(advancedEffectDef.advEffectCountdown);
			
			if (doAnims)
			{
				DoHardBlockerIntro();
			}

			break;
		case Defines.AdvancedTileTypes.Fire:
			AudioController.Play("sfx_match_adv_fire_arrive");
			
			tileSprite.spriteName = advancedSprites[4];
			cell.cellType = Defines.TileTypes.Fire;
			
			break;
		
		case Defines.AdvancedTileTypes.FireSpread :
			AudioController.Play("sfx_match_adv_fire_arrive");
			
			SetFireSpreadAddon();
			advancedEffect = Defines.AdvancedTileTypes.FireSpread;
			addonSprite.enabled = true;
			
			// FireSpread always starts undimmed so that its flame glow tween is switched on.
			SetTileDimmer(false, false);
			
			if(doAnims)
			{
				AddonAlphaTween.from = 0f;
				AddonAlphaTween.to = 1f;
				AddonAlphaTween.Reset();
				AddonAlphaTween.PlayForward();
				
				AddonScaleTween.Reset();
				AddonScaleTween.PlayForward();
			}
			
			break;
			
		case Defines.AdvancedTileTypes.Rubble:
			tileSprite.spriteName = advancedSprites[0];
			cell.cellType = Defines.TileTypes.Rubble;
			
			if (doAnims)
			{
				DoHardBlockerIntro();
			}

			break;
			
		case Defines.AdvancedTileTypes.Spiky:
			tileSprite.spriteName = advancedSprites[2];
			cell.cellType = Defines.TileTypes.Spiky;
			
			if (doAnims)
			{
				DoHardBlockerIntro();
			}

			break;
		
		case Defines.AdvancedTileTypes.ScoreBoost:
			
			SmallAddonBackground.gameObject.SetActive(true);
			
			// randBoost falls in 0–100. Running sums of ScoreBoostDist choose the first index
			// whose sum is above the roll. For example, with {0,0,50,30,20} the sums are
			// 0,0,50,80,100, so a roll of 42 gives index 2, clamped to the min/max boost. A roll
			// of 100 is never below a final sum of 100, so no index is chosen.
			int randBoost = Mathf.CeilToInt(UnityEngine.Random.value * 100f);
			int runningTotal = 0;
			for (int i = 0; i < GameSystem.Inst.ScoreBoostDist.Length; i++) 
			{
				runningTotal += GameSystem.Inst.ScoreBoostDist[i];
				
				if( randBoost < runningTotal)
				{
					scoreBoostFactor = Mathf.Clamp(i, GameSystem.Inst.MinScoreBoost, GameSystem.Inst.MaxScoreBoost);
					break;
				}
			}
			// Covers a roll that no band caught, or a clamp that produced zero. ResetTile cleared
			// the factor beforehand, so zero here means nothing was assigned.
			if( scoreBoostFactor == 0)
			{
				scoreBoostFactor = GameSystem.Inst.MinScoreBoost;
			}
			
			SmallAddonLabel.text = "x" + scoreBoostFactor.ToString();
			SmallAddonLabel.gameObject.SetActive(true);

			break;
			
		case Defines.AdvancedTileTypes.Wild:
			tileSprite.spriteName = advancedSprites[3];
			cell.cellType = Defines.TileTypes.WildTile;

			break;
			
		case Defines.AdvancedTileTypes.BonusTime:
			
			SmallAddonBackground.gameObject.SetActive(true);
			SmallAddonSprite.gameObject.SetActive(true);
			
			SmallAddonSprite.spriteName = "addon_time";

			break;
		}
		
		// The glow shape is recalculated because the cases above may have changed cellType.
		SetTileShape();
		
		if(!doAnims)
		{
			// Without animations, dimming follows whether the board can match. The animated paths
			// set their own undimmed state through DoHardBlockerIntro or the FireSpread case.
			SetTileDimmer((!GameBoard.Inst.CanMatch), true);
		}
	}
	
	/// <summary>
	/// Returns true if this tile should count as a regular match. Only unmatchable if it's blocked by rubble.
	/// </summary>
	public bool IsFreeToMatch()
	{
		// Soft blockers and bonus overlays can still be matched. Hard blockers can be matched only
		// while the ClearRubble powerup is active. An effect not listed here, such as FreeBlast,
		// returns false.
		return (
				advancedEffect == Defines.AdvancedTileTypes.None ||
				advancedEffect == Defines.AdvancedTileTypes.Reinforced ||
				advancedEffect == Defines.AdvancedTileTypes.Wild ||
				advancedEffect == Defines.AdvancedTileTypes.ScoreBoost ||
				advancedEffect == Defines.AdvancedTileTypes.BonusTime ||
				advancedEffect == Defines.AdvancedTileTypes.FireSpread ||
				(
					GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.ClearRubble) &&
					(
						advancedEffect == Defines.AdvancedTileTypes.Rubble ||
						advancedEffect == Defines.AdvancedTileTypes.Explosive ||
						advancedEffect == Defines.AdvancedTileTypes.Fire ||
						advancedEffect == Defines.AdvancedTileTypes.Spiky
					)
				)
				);
	}
	
	public bool IsScoreBoost()
	{
		return (scoreBoostFactor > 0);
	}

	/// <summary>
	/// The score or damage amount that is associated with this type
	/// </summary>
	public float TileEffectValue()
	{
		Defines.TileTypes checkType = cell.cellType;
		
		// Wild tiles never add a value of their own, and a soft-blocked tile also returns 0
		// because its value lookup is skipped.
		if (checkType == Defines.TileTypes.WildTile)
			return 0;
		
		float typeValue = 0;
        if (!BlockedByBlocker())
        {
			typeValue = PlayerProfile.Inst.GetTileValue(checkType);
        }
		
		return typeValue;
	}
	
	public bool IsClean()
	{
		// A tile counts as clean only if it is not dirty, not a power node, has no effect and is
		// not empty. Fire spread uses this test to choose targets.
		return	!Dirty			&&
			!IsPowerNode	&&
			advancedEffect == Defines.AdvancedTileTypes.None	&&
			cell.cellType != Defines.TileTypes.Empty;
	}
	
	public bool CanDropOffBoard()
	{
		// These are the same four hard blockers that TypeIsDetriment recognises by cellType, but
		// this test checks the effect field.
		return 
			(
				advancedEffect == Defines.AdvancedTileTypes.Explosive ||
				advancedEffect == Defines.AdvancedTileTypes.Rubble ||
				advancedEffect == Defines.AdvancedTileTypes.Spiky ||
				advancedEffect == Defines.AdvancedTileTypes.Fire
			);
	}
	
	public bool BlockedByBlocker()
	{
		return (
				advancedEffect == Defines.AdvancedTileTypes.Reinforced	||
				advancedEffect == Defines.AdvancedTileTypes.FireSpread 
				);
	}
	
	public void SetTileDimmer(bool activateDimmer, bool bypassEffects)
	{
		// TutorialDeactivation forces the dimmed look whatever the argument says.
		if (activateDimmer || TutorialDeactivation)
		{
			tileSprite.color = GameBoard.Inst._tileDimColor;
			addonSprite.color = GameBoard.Inst._tileDimColor;
			powerNodeWhiteSprite.color = GameBoard.Inst._tileDimColor;
			timerSprite.color = GameBoard.Inst._tileDimColor;
			FlameColorTween.gameObject.SetActive (false);
			SmallAddonBackground.color = GameBoard.Inst._tileDimColor;
			SmallAddonLabel.color = GameBoard.Inst._tileDimColor;
			SmallAddonSprite.color = GameBoard.Inst._tileDimColor;
		}
		else
		{
			tileSprite.color = Color.white;
			addonSprite.color = Color.white;
			powerNodeWhiteSprite.color = Color.white;
			timerSprite.color = Color.white;
			FlameColorTween.gameObject.SetActive (advancedEffect == Defines.AdvancedTileTypes.FireSpread);
			SmallAddonBackground.color = Color.white;
			SmallAddonLabel.color = Color.white;
			SmallAddonSprite.color = Color.white;
		}
		
        // When dimmed, the power node colour is lerped 20% of the way from the dim colour toward
        // its type colour; when not dimmed, it gets the full type colour.
        float colorStrength = (activateDimmer || TutorialDeactivation) ? 0.2f : 1f;
        switch (cell.cellType)
        {
			case Defines.TileTypes.AttackOne: 		powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, GameSystem.Inst.AttackOneColor, colorStrength);      break;
			case Defines.TileTypes.AttackTwo: 		powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, GameSystem.Inst.AttackTwoColor, colorStrength);      break;
			case Defines.TileTypes.AttackThree: 	powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, GameSystem.Inst.AttackThreeColor, colorStrength);    break;
			case Defines.TileTypes.AttackFour: 		powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, GameSystem.Inst.AttackFourColor, colorStrength);     break;
			case Defines.TileTypes.AttackFive: 		powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, GameSystem.Inst.AttackFiveColor, colorStrength);     break;
			case Defines.TileTypes.Defense:         powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, GameSystem.Inst.HealingColor, colorStrength);      break;
			case Defines.TileTypes.Nuclear:         powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, GameSystem.Inst.NuclearColor, colorStrength);      break;
			default:								powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, Color.white, colorStrength);      break;
        }

        switch (advancedEffect)
		{
			// FreeBlast nodes override the type colour with the white tint, using the same
			// strength.
			case Defines.AdvancedTileTypes.FreeBlast:
				
				powerNodeSprite.color = Color.Lerp(GameBoard.Inst._tileDimColor, Color.white, colorStrength);
				
				
				break;
		}
	}
	
	public void SetTileEmpty()
	{
		// The tile is hidden rather than destroyed, and marking it Empty also makes IsClean return
		// false for it.
		Dirty = false;
		cell.cellType = Defines.TileTypes.Empty;
		advancedEffect = Defines.AdvancedTileTypes.None;

		SmallAddonLabel.gameObject.SetActive(false);
		SmallAddonBackground.gameObject.SetActive(false);
		SmallAddonSprite.gameObject.SetActive(false);
		
		tileSprite.enabled = false;
		glowEffectSprite.enabled = false;
		addonSprite.enabled = false;
		timerSprite.transform.parent.gameObject.SetActive(false);
	}
	
	public void TileWasMatched(bool preventReset = false)
	{
		// Tallying happens before the switch clears advancedEffect, so soft blockers count toward
		// their own objective instead of the tile's base type.
		TallyMatch();

		switch (this.advancedEffect)
		{
			case Defines.AdvancedTileTypes.Reinforced:
			// Reinforced removes only the protective layer: the tile stays in place with its base
			// type and is dimmed.
			this.advancedEffect = Defines.AdvancedTileTypes.None;
				addonSprite.enabled = false;
				SetTileDimmer(true, false);
				
			break;
			
			case Defines.AdvancedTileTypes.Explosive:
				if (!IsPowerNode && !preventReset) 
				{
					SetTileEmpty();
				}
				this.advancedEffect = Defines.AdvancedTileTypes.None;
			break;
			
			// FireSpread fades the addon out and returns early, so the tile is neither emptied nor
			// reported to its neighbours.
			case Defines.AdvancedTileTypes.FireSpread:
				this.advancedEffect = Defines.AdvancedTileTypes.None;
				SetTileDimmer(true, false);
				
				addonSprite.color = Color.white;
				AddonAlphaTween.from = 1f;
				AddonAlphaTween.to = 0f;
				AddonAlphaTween.Reset();
				AddonAlphaTween.PlayForward();
				
				return;
			
			case Defines.AdvancedTileTypes.BonusTime:
				ObjectiveMgr.Inst.AddTimeBonus(GameSystem.Inst.TimeTileValue);
				this.advancedEffect = Defines.AdvancedTileTypes.None;
				if (!IsPowerNode && !preventReset) 
				{
					SetTileEmpty();
				}
				break;
				
			default:
				// Power nodes are never emptied here, and preventReset lets SetupFreeBlast keep
				// the tile in place while it reuses this match logic.
				if (!IsPowerNode && !preventReset) 
				{
					SetTileEmpty();
				}
				break;
		}
		
		// Notifies the four orthogonal neighbours; off-board lookups produce no tile and are
		// skipped.
		MatchItem neighbor = null;
		
		neighbor = GameBoard.Inst.FindTile(new TilePoint(point.x - 1, point.y));
		
		if(neighbor)
			neighbor.NeighborWasMatched();
		
		neighbor = GameBoard.Inst.FindTile(new TilePoint(point.x + 1, point.y));
		
		if(neighbor)
			neighbor.NeighborWasMatched();
		
		neighbor = GameBoard.Inst.FindTile(new TilePoint(point.x, point.y - 1));
		
		if(neighbor)
			neighbor.NeighborWasMatched();
		
		neighbor = GameBoard.Inst.FindTile(new TilePoint(point.x, point.y + 1));
		
		if(neighbor)
			neighbor.NeighborWasMatched();
	}
	
	public void TallyMatch()
	{
		switch (this.advancedEffect)
		{
		case Defines.AdvancedTileTypes.Reinforced:
			// Soft blockers report their own tile type to the objectives; every other tile reports
			// its current cellType.
			ObjectiveMgr.Inst.UpdateMatchObjective(Defines.TileTypes.Reinforced, 1);
			break;
		case Defines.AdvancedTileTypes.FireSpread:
			ObjectiveMgr.Inst.UpdateMatchObjective(Defines.TileTypes.FireSpread, 1);
			break;
		default:
			ObjectiveMgr.Inst.UpdateMatchObjective(cell.cellType, 1);
			break;
		}
	}
	
	public void ExplodeTile()
	{
		// Particles play on the fixed board cell at this tile's grid position, not on the tile
		// object itself.
		GameBoard.Inst.fixedTiles[point.x, point.y].PlayMatchedParticles(this);
		
		powerNodeSprite.transform.parent.gameObject.SetActive(false);
		
		SetTileSelected(false);
	}
	
	public void NeighborWasMatched()
	{
	}
	
	public void ResetTile()
	{
		Dirty = false;
		advancedEffect = Defines.AdvancedTileTypes.None;
		// Clears every overlay, timer and bonus visual so that the setup methods that follow can
		// assume a bare tile.
		powerNodeSprite.transform.parent.gameObject.SetActive(false);
		tileSprite.transform.localScale = Vector3.one;
		glowEffectSprite.transform.localScale = Vector3.one;
		addonSprite.enabled = false;
		timerSprite.transform.parent.gameObject.SetActive(false);
		
		scoreBoostFactor = 0;
		SmallAddonLabel.gameObject.SetActive(false);
		SmallAddonBackground.gameObject.SetActive(false);
		SmallAddonSprite.gameObject.SetActive(false);
		
		IsPowerNode = false;
		
		SetTileSelected(false);
		
		SetTileDimmer((!GameBoard.Inst.CanMatch), true);
		
		// IsPowerNode was cleared just above, so doJitter is cleared here, and a running Jitter
		// chain puts the offset back to zero on its next pass.
		if (!GameSystem.Inst.powerNodesJitter || !IsPowerNode)
	    {
			doJitter = false;
	    }
	}
	
	public void SetupFreeBlast()
	{
		// The score is calculated while scoreBoostFactor still holds its value, so any boost
		// counts once before it is cleared.
		int score = PlayerProfile.Inst.GetTileScore(this, 1, false);
		
		GameBoard.Inst.fixedTiles[point.x, point.y].DisplayTileScore(score);
		
		GameMgr.Inst.AddScore(score, Defines.ScoreType.Points);
		
		scoreBoostFactor = 0;
		
		// Tallies the match and clears or reduces the effect without emptying the tile, which then
		// becomes a power node.
		TileWasMatched(true);
		
		// A hard-blocker base type becomes FreeMove, so the node stops counting as a detriment.
		if(TypeIsDetriment(cell.cellType))
		{
			cell.cellType = Defines.TileTypes.FreeMove;
		}
		
		advancedEffect = Defines.AdvancedTileTypes.FreeBlast;
		tileSprite.spriteName = "silver_circle";
		
		SmallAddonLabel.gameObject.SetActive(false);
		SmallAddonBackground.gameObject.SetActive(false);
		SmallAddonSprite.gameObject.SetActive(false);
		
		glowEffectSprite.enabled = false;
		addonSprite.enabled = false;
		timerSprite.transform.parent.gameObject.SetActive(false);
		flameAddonSprite.enabled = false;
		
		SetPowerNode();
		
		SetTileDimmer(false, false);
	}
	
	public void SetPowerNode()
	{
		// When power nodes are disabled, the tile is left unchanged and IsPowerNode stays as it
		// was.
		if (GameMgr.Inst.DisablePowerNodes)
			return;
		
		IsPowerNode = true;
		powerNodeSprite.transform.parent.gameObject.SetActive(true);
		
		TweenScale ts = tileSprite.GetComponent<TweenScale>();
		// The tile sprite grows to the power node scale while the node icon's parent grows from
		// half size to full size.
		ts.to = (Vector3.one * GameSystem.Inst.scalePowerNode);
		ts.Reset();
		ts.PlayForward();
		
		ts = powerNodeSprite.transform.parent.GetComponent<TweenScale>();
		ts.from = Vector3.one * 0.5f;
		ts.to = Vector3.one;
		ts.Reset();
		ts.PlayForward();

		glowEffectSprite.transform.localScale = Vector3.one * GameSystem.Inst.scalePowerNode;
		
		SetTileSelected(false);
		SetTileDimmer((!GameBoard.Inst.CanMatch), false);
		if (GameSystem.Inst.powerNodesJitter)
		{
			SetupSelectedEffects();
		}
	}
	
	/// <summary>
	/// Starts the advanced effect's action and returns how long to wait for it to finish.
	/// </summary>
	public float TriggerAdvancedTileAction()
	{
		List<MatchItem> affectedTiles = new List<MatchItem>();
		
		switch(advancedEffect)
		{
			case Defines.AdvancedTileTypes.Explosive:
				// Each of the eight surrounding cells is rolled separately against
				// chanceForRubble. With a chance of 1, every on-board neighbour is a candidate;
				// with 0.5, about half of them are.
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x - 1, point.y - 1)));
				}
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x - 1, point.y)));
				}
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x - 1, point.y + 1)));
				}
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x, point.y - 1)));
				}
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x, point.y + 1)));
				}
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x + 1, point.y - 1)));
				}
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x + 1, point.y)));
				}
				if (Random.value <= advancedEffectDef.chanceForRubble)
				{
					affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x + 1, point.y + 1)));
				}
				
				// Off-board lookups are dropped. Other explosives are excluded, so they keep their
				// own countdowns rather than turning into rubble.
				affectedTiles = affectedTiles.FindAll(delegate(MatchItem x) 
					{
						return x != null && x.advancedEffect != Defines.AdvancedTileTypes.Explosive;        
					});
				
				StartCoroutine(StaggerExplosionRubble(affectedTiles));
				// Rubble placement runs 1.0 s plus 0.1 s per target, so the wait grows past 1.5 s
				// with six or more targets.
				return Mathf.Max(EXP_WAIT_DUR, 2 * EXP_HIGHLIGHT_WAIT_DUR + STAGGER_WAIT_DUR * affectedTiles.Count);
			
			case Defines.AdvancedTileTypes.FireSpread:
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x - 1, point.y - 1)));
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x - 1, point.y)));
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x - 1, point.y + 1)));
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x, point.y - 1)));
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x, point.y + 1)));
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x + 1, point.y - 1)));
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x + 1, point.y)));
				affectedTiles.Add(GameBoard.Inst.FindTile(new TilePoint(point.x + 1, point.y + 1)));
				
				affectedTiles = affectedTiles.FindAll(delegate(MatchItem x) 
					{
						// Only clean neighbours outside row 5 can catch fire.
						return x != null && x.IsClean() && x.point.y != 5;        
					});
				
				
				
				MatchItem newFireSpread = null;
				// If no neighbour qualifies, newFireSpread stays null. The coroutine still turns
				// this tile into Fire but spreads nowhere.
				if (affectedTiles.Count > 0)
				{
					newFireSpread = affectedTiles[Random.Range(0, affectedTiles.Count)];
				}
				
				StartCoroutine(StaggerFireSpread(newFireSpread));
				return FIRESPREAD_WAIT_DUR;
				
			case Defines.AdvancedTileTypes.Spiky :
				StartCoroutine(DelaySpikyActivation());

				return SPIKY_WAIT_DUR;
				
			default:
				return 0;
		}
	}
	
	IEnumerator StaggerExplosionRubble(List<MatchItem> targets)
	{
		// Sequence: the tile lights up, its timer sprite updates, action particles play, and after
		// a further 0.5 s the tile explodes and becomes rubble itself.
		SetTileDimmer(false, false);
		yield return new WaitForSeconds(EXP_HIGHLIGHT_WAIT_DUR);
		UpdateTimerLabel();
		
		GameBoard.Inst.fixedTiles[point.x, point.y].PlayActionParticles(this);
		yield return new WaitForSeconds(EXP_HIGHLIGHT_WAIT_DUR);
		
		GameBoard.Inst.fixedTiles[point.x, point.y].PlayBombExplosion();
		AudioController.Play("sfx_match_adv_explosive_explode");
		
		ResetTile();
		SetupAdvancedTile(Defines.AdvancedTileTypes.Rubble, true);
		// ResetTile does not re-enable these sprites, so they are turned on here in case
		// SetTileEmpty hid them earlier.
		tileSprite.enabled = true;
		glowEffectSprite.enabled = true;
		
		// All targets are undimmed together first, then converted to rubble one at a time, 0.1 s
		// apart.
		foreach (MatchItem m in targets)
		{
			m.SetTileDimmer(false, false);
		}
		
		foreach (MatchItem m in targets)
		{
			m.ResetTile();
			m.SetupAdvancedTile(Defines.AdvancedTileTypes.Rubble, true);
			m.tileSprite.enabled = true;
			m.glowEffectSprite.enabled = true;
			yield return new WaitForSeconds(STAGGER_WAIT_DUR);
		}
	}

	IEnumerator StaggerFireSpread(MatchItem newFireSpread)
	{
		// The fire icon fades out over 0.1 s, the tile becomes plain Fire, it fades back in over
		// 0.25 s, and only then does the fire pass to the chosen neighbour.
		GameBoard.Inst.fixedTiles[point.x, point.y].ActivateGlow();
		
		glowEffectSprite.gameObject.SetActive(false);
		addonSprite.enabled = false;

		IconAlphaTween.from = 1;
		IconAlphaTween.to = 0;
		IconAlphaTween.duration = FIRESPREAD_SHRINK_WAIT_DUR;
		IconAlphaTween.Reset();
		IconAlphaTween.PlayForward();
		yield return new WaitForSeconds(IconAlphaTween.duration);

		ResetTile();
		// SetupAdvancedTile without animations dims the tile according to CanMatch, so the call
		// after it forces the new fire to show undimmed.
		SetupAdvancedTile(Defines.AdvancedTileTypes.Fire);
		SetTileDimmer(false, false);

		IconAlphaTween.from = 0;
		IconAlphaTween.to = 1;
		IconAlphaTween.duration = FIRESPREAD_GROW_WAIT_DUR;
		IconAlphaTween.Reset();
		IconAlphaTween.PlayForward();
		
		yield return new WaitForSeconds(IconAlphaTween.duration);
		glowEffectSprite.gameObject.SetActive(true);
		
		if (newFireSpread != null)
		{
			// The neighbour gets FireSpread with animations, so its addon fades and scales in. It
			// was filled earlier in this turn, so it does not act until a later step.
			newFireSpread.SetupAdvancedTile(Defines.AdvancedTileTypes.FireSpread, true);
		}
		
	}
	
	IEnumerator DelaySpikyActivation()
	{
		// The float overload picks a delay anywhere from 0 to 0.25 s, so several spiky tiles
		// firing in the same step hit at slightly different times.
		yield return new WaitForSeconds(Random.Range(0, SPIKY_MAXSTAGGER_DUR));
		
		SetTileDimmer(false, false);
		GameBoard.Inst.fixedTiles[point.x, point.y].PlayActionParticles(this);
		GameSystem.Inst.pcControl.Damage(advancedEffectDef.damage);
		AudioController.Play("sfx_enemy_weapon_machinegun");
	}
	
	private void UpdateTimerLabel() 
	{
		// The sprite name is built from the countdown value, so the atlas needs one explosive
		// sprite for each value shown.
		timerSprite.spriteName = "explosive_" + advancedEffectTimer.ToString();
	}
	
	public void ActivateEffectTimer(int timer) 
	{
		timerSprite.transform.parent.gameObject.SetActive(true);
		advancedEffectTimer = timer;
		UpdateTimerLabel();
	}
	
	public float ProgressTimeOneStep() 
	{
		// Tiles that arrived while the board could not match do not advance in this step, and the
		// board waits 0 for them.
		if (droppedInThisTurn)
		{
			return 0f;
		}
		
		switch (advancedEffect)
		{
		case Defines.AdvancedTileTypes.Explosive :
			// For example, a countdown of 3 shows 2, then 1 with particles, and on the third step
			// it reaches 0 and the explosion's wait is returned.
			advancedEffectTimer--;
			
			if (advancedEffectTimer <= 0)
			{
				return TriggerAdvancedTileAction();
			}
			else
			{
				UpdateTimerLabel();
			
				GameBoard.Inst.fixedTiles[point.x, point.y].PlayActionParticles(this);
				return 0f;
			}
			
		// Fire spread and spiky tiles act on every step they are eligible, with no countdown.
		case Defines.AdvancedTileTypes.FireSpread :
			return TriggerAdvancedTileAction();
		case Defines.AdvancedTileTypes.Spiky :
			return TriggerAdvancedTileAction();
		}
		
		return 0f;
	}
	
	public void SetupSelectedEffects() 
	{
		// The doJitter check stops a second coroutine chain from starting; Defense and Nuclear
		// tiles never jitter.
		if(doJitter || cell.cellType == Defines.TileTypes.Defense || cell.cellType == Defines.TileTypes.Nuclear)
			return;
		
		doJitter = true;
		StartCoroutine(Jitter());
	}
	
	private IEnumerator Jitter()
	{
		// Each pass sets a random offset, waits 0.05 s, then starts a fresh copy of itself.
		// Clearing doJitter ends the chain and puts the offset back to zero.
		if (doJitter)
		{
			Vector3 shake = Vector3.zero;
			shake.x = Random.Range(-maxJitterOffset, maxJitterOffset);
			shake.y = Random.Range(-maxJitterOffset, maxJitterOffset);
			offsetTransform.localPosition = shake;
			yield return new WaitForSeconds(jitterTimeIncrement);
			StartCoroutine(Jitter());
		}
		else
		{
			offsetTransform.localPosition = Vector3.zero;
		}
	}
	
	public void WaitAndCallFunction( float duration, MatchStateCallBack CallBack )
	{
		// The coroutine belongs to this tile, so if the tile's GameObject is deactivated or
		// destroyed before the wait ends, the callback never runs.
		StartCoroutine( PerformWaitAndCall( duration, CallBack ) );
	}
	
	private IEnumerator PerformWaitAndCall( float duration, MatchStateCallBack CallBack )
	{
		yield return new WaitForSeconds( duration );
		CallBack( this );
	}
	
	private void DoHardBlockerIntro()
	{
		SetTileDimmer(false, true);
		HardBlockIntroTweens.ResetAndPlayAll(true);
	}
	
	public void DisableAddonAfterTween()
	{
		// The addon is hidden and its colour and alpha restored only when no effect remains, so a
		// faded-out addon doesn't hide an effect that was just applied.
		if(advancedEffect == Defines.AdvancedTileTypes.None)
		{
			addonSprite.enabled = false;
			addonSprite.color = Color.white;
			addonSprite.alpha = 1f;
		}
	}
	
	public static bool TypeIsAttack(Defines.TileTypes type) //Not the best way to determine attacks, but it works
	{
        // Accepts enum values 1 through 5, which are the five circle sprites at indices 0–4 of
        // matchSprites.
        return ((int)type != 0) && ((int)type < 6);
	}
	
	public static bool TypeIsBenefit(Defines.TileTypes type)
	{
		// These are the two hex types; SetTileShape and the addon setters group them the same way.
		return ((type == Defines.TileTypes.Defense) || (type == Defines.TileTypes.Nuclear));
	}
	
	public static bool TypeIsDetriment(Defines.TileTypes type)
	{
		return (
				type == Defines.TileTypes.Explosive ||
				type == Defines.TileTypes.Fire ||
				type == Defines.TileTypes.Rubble ||
				type == Defines.TileTypes.Spiky
			);
	}
	
	public static bool TypeIsSoftBlocker(Defines.AdvancedTileTypes type)
	{
		// Checks the same pair as BlockedByBlocker, but for any effect value rather than this
		// tile's own.
		return (
				type == Defines.AdvancedTileTypes.Reinforced	||
				type == Defines.AdvancedTileTypes.FireSpread 
				);
	}
}
