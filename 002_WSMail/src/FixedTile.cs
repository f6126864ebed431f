/*
 * Drives the visuals of one board cell: a colored pulsing power node, break, spawn, action and
 * bomb particle effects picked from the tile's cell type and advanced effect, a glow flash, a
 * floating colored score, a sparkle hint, and a dropped advanced tile that slides down out of the
 * cell. Start must run before any effect plays, because it readies every effect object and then
 * hides it. Each effect is shown only while its PlayEffect coroutine runs. EnableDropOffSprite
 * prepares the sprite that DropAdvancedTileFromBoard then tweens down and hides.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class FixedTile : MonoBehaviour
{
	[SerializeField] private SpriteAnimation DropOffSprite;
	[SerializeField] private UISprite PowerNodeSprite;
	[SerializeField] private TweenController PowerNodePulse;
	[SerializeField] private TweenController GlowTweens;
	[SerializeField] private HUDText FloatingText;
	/// <summary>
	/// Paired by index with ScoreTextColors. DisplayTileScore indexes this array by the colors'
	/// length, so it needs at least as many entries.
	/// </summary>
	[SerializeField] private int[] ScoreColorThresholds;
	[SerializeField] private Color[] ScoreTextColors;
	[SerializeField] private float ScoreTextDuration;
	[SerializeField] private TweenController SparkleControl;
	
	[SerializeField] private UIEffectsColor CircleBreak;
	[SerializeField] private UIEffectsColor HexBreak;
	[SerializeField] private UIEffectsColor SquareBreak;
	[SerializeField] private UIEffectsColor CircleReinforceBreak;
	[SerializeField] private UIEffectsColor HexReinforceBreak;
	
	[SerializeField] private UIEffectsColor SquareSpawn;
	[SerializeField] private UIEffectsColor SquareAction;

	[SerializeField] private UIEffectsColor BombExplode;
	
	private UIEffectsColor myEffects;

	/// <summary>
	/// Reads the pulse object's active flag, so it follows the last ActivatePowerNode call.
	/// </summary>
	public bool IsPowerNodeActive { get { return PowerNodePulse.gameObject.activeSelf; } }

	void Start()
	{
		// Every effect is enabled, then initialized while active, then disabled, in that order;
		// afterwards only PlayEffect shows them.
		CircleBreak.gameObject.SetActive(true);
		HexBreak.gameObject.SetActive(true);
		SquareBreak.gameObject.SetActive(true);
		CircleReinforceBreak.gameObject.SetActive(true);
		HexReinforceBreak.gameObject.SetActive(true);
		SquareSpawn.gameObject.SetActive(true);
		SquareAction.gameObject.SetActive(true);
		BombExplode.gameObject.SetActive(true);
        
		CircleBreak.Initialize();
		HexBreak.Initialize();
		SquareBreak.Initialize();
		CircleReinforceBreak.Initialize();
		HexReinforceBreak.Initialize();
		SquareSpawn.Initialize();
		SquareAction.Initialize();
		BombExplode.Initialize();
		
		CircleBreak.gameObject.SetActive(false);
		HexBreak.gameObject.SetActive(false);
		SquareBreak.gameObject.SetActive(false);
		CircleReinforceBreak.gameObject.SetActive(false);
		HexReinforceBreak.gameObject.SetActive(false);
		SquareSpawn.gameObject.SetActive(false);
		SquareAction.gameObject.SetActive(false);
		BombExplode.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// tileType defaults to Empty, which falls to the default case, so a call that only switches
	/// the node off also resets its color to white.
	/// </summary>
	public void ActivatePowerNode(bool active, Defines.TileTypes tileType = Defines.TileTypes.Empty)
	{
		PowerNodePulse.gameObject.SetActive(active);
		
		switch (tileType)
		{
			case Defines.TileTypes.AttackOne:
				PowerNodeSprite.color = GameSystem.Inst.AttackOneColor;
				break;
			case Defines.TileTypes.AttackTwo:
				PowerNodeSprite.color = GameSystem.Inst.AttackTwoColor;
				break;
			case Defines.TileTypes.AttackThree:
				PowerNodeSprite.color = GameSystem.Inst.AttackThreeColor;
				break;
			case Defines.TileTypes.AttackFour:
				PowerNodeSprite.color = GameSystem.Inst.AttackFourColor;
				break;
			case Defines.TileTypes.AttackFive:
				PowerNodeSprite.color = GameSystem.Inst.AttackFiveColor;
				break;
			case Defines.TileTypes.Defense:
				PowerNodeSprite.color = GameSystem.Inst.HealingColor;
				break;
			case Defines.TileTypes.Nuclear:
				PowerNodeSprite.color = GameSystem.Inst.NuclearColor;
				break;
			default:
				PowerNodeSprite.color = Color.white;
				break;
		}
		
		// Tweens restart only when switching on; switching off just hides the pulse object.
		if (active)
		{
			PowerNodePulse.ResetAndPlayAll(true);
		}
	}
	
	public void TriggerPowerNodeAnimation()
	{			
		// The flyup position is the tile's local position plus the pulse's local offset. The color
		// must be read before ActivatePowerNode(false) resets it to white.
		GameBoard.Inst.AddBlastTileFlyup(transform.localPosition + PowerNodePulse.transform.localPosition, PowerNodeSprite.color);
		PowerNodePulse.ResetAll();
		ActivatePowerNode(false);
	}
	
	public void ActivateGlow()
	{
		GlowTweens.gameObject.SetActive(true);
		GlowTweens.ResetAndPlayAll(true);
		// DisableGlow hides the glow after one tween duration. Repeated calls start separate
		// coroutines, and each one hides the glow after its own wait.
		StartCoroutine(DisableGlow());
	}
	
	private IEnumerator DisableGlow()
	{
		yield return new WaitForSeconds(GlowTweens.GetDuration());
		GlowTweens.gameObject.SetActive(false);
	}
	
	public void DisplayTileScore(int score)
	{
		// Scans from the highest index down and uses the first threshold strictly below the score.
		// With thresholds {0, 100, 500} and score 300, index 2 fails (500 < 300 is false) and
		// index 1 matches, so color 1 is used. A score above no threshold shows no text.
		for (int i = ScoreTextColors.Length - 1; i >= 0; --i)
		{
			if (ScoreColorThresholds[i] < score)
			{
				FloatingText.Add(score, ScoreTextColors[i], ScoreTextDuration);
				return;
			}
		}
    }
	
	public void PlayMatchedParticles(MatchItem item)
	{
		PlayBreak(item);
	}

	public void PlaySpawnParticles(MatchItem item)
	{
		PlaySpawn(item);
	}

	public void PlayActionParticles(MatchItem item)
	{
		PlayAction(item);
	}

	public void PlayBombExplosion()
	{
		PlayBomb();
	}

	private void PlayBreak(MatchItem item)
	{
		// FireSpread plays nothing. A Reinforced cell whose type is not listed in the inner switch
		// also plays nothing.
		switch (item.advancedEffect)
		{
			case Defines.AdvancedTileTypes.Reinforced:
				switch (item.cell.cellType)
				{
					case Defines.TileTypes.AttackOne:
					case Defines.TileTypes.AttackTwo:
					case Defines.TileTypes.AttackThree:
					case Defines.TileTypes.AttackFour:
					case Defines.TileTypes.AttackFive:
					case Defines.TileTypes.WildTile:
						StartCoroutine(PlayEffect(CircleReinforceBreak));
						break;
					case Defines.TileTypes.Defense:
					case Defines.TileTypes.Nuclear:
						StartCoroutine(PlayEffect(HexReinforceBreak));
						break;
				}
				break;
			case Defines.AdvancedTileTypes.FireSpread:
				break;
			default:
				switch (item.cell.cellType)
				{
					case Defines.TileTypes.AttackOne:
					case Defines.TileTypes.AttackTwo:
					case Defines.TileTypes.AttackThree:
					case Defines.TileTypes.AttackFour:
					case Defines.TileTypes.AttackFive:
					case Defines.TileTypes.WildTile:
						// The effect index is the cell type's enum value minus one, so the circle
						// variants follow the enum order of the attack and wild types. Unlisted
						// types use index 4.
						StartCoroutine(PlayEffect(CircleBreak, (int)item.cell.cellType - 1));
						break;
					case Defines.TileTypes.Nuclear:
						StartCoroutine(PlayEffect(HexBreak, 0));
						break;
					case Defines.TileTypes.Defense:
						StartCoroutine(PlayEffect(HexBreak, 1));
						break;
					case Defines.TileTypes.Rubble:
						StartCoroutine(PlayEffect(SquareBreak, 0));
						break;
					case Defines.TileTypes.Fire:
						StartCoroutine(PlayEffect(SquareBreak, 1));
						break;
					case Defines.TileTypes.Explosive:
						StartCoroutine(PlayEffect(SquareBreak, 2));
						break;
					case Defines.TileTypes.Spiky:
						StartCoroutine(PlayEffect(SquareBreak, 3));
						break;
					default:
						StartCoroutine(PlayEffect(CircleBreak, 4));
						break;
				}
				break;
		}
	}

	private void PlaySpawn(MatchItem item)
	{
		// Only the four square obstacle types have spawn effects; any other type plays nothing.
		switch (item.cell.cellType)
		{
			case Defines.TileTypes.Rubble:
				StartCoroutine(PlayEffect(SquareSpawn, 0));
				break;
			case Defines.TileTypes.Fire:
				StartCoroutine(PlayEffect(SquareSpawn, 1));
				break;
			case Defines.TileTypes.Explosive:
				StartCoroutine(PlayEffect(SquareSpawn, 2));
				break;
			case Defines.TileTypes.Spiky:
				StartCoroutine(PlayEffect(SquareSpawn, 3));
				break;
		}
	}

	private void PlayAction(MatchItem item)
	{
		// Uses the same type-to-index mapping as PlaySpawn, applied to the action effect.
		switch (item.cell.cellType)
		{
			case Defines.TileTypes.Rubble:
				StartCoroutine(PlayEffect(SquareAction, 0));
				break;
			case Defines.TileTypes.Fire:
				StartCoroutine(PlayEffect(SquareAction, 1));
				break;
			case Defines.TileTypes.Explosive:
				StartCoroutine(PlayEffect(SquareAction, 2));
				break;
			case Defines.TileTypes.Spiky:
				StartCoroutine(PlayEffect(SquareAction, 3));
				break;
		}
	}

	private void PlayBomb()
	{
		StartCoroutine(PlayEffect(BombExplode, 0));
	}

	/// <summary>
	/// index is -1 when omitted, which only the reinforced breaks do. If two runs of the same
	/// effect overlap, the first to finish hides the object while the other is still playing.
	/// </summary>
	private IEnumerator PlayEffect(UIEffectsColor effect, int index = -1) 
	{
		effect.gameObject.SetActive(true);
		yield return StartCoroutine(effect.StartAndWaitEffect(index));
		effect.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Unlike TriggerPowerNodeAnimation, this switches the node off without sending a flyup to the
	/// board.
	/// </summary>
	public void PowerNodeAnimationEnd()
	{
		ActivatePowerNode(false);
	}

	public void EnableDropOffSprite(Defines.AdvancedTileTypes type)
	{
		string spriteName = string.Empty;

		switch (type)
		{
			case Defines.AdvancedTileTypes.Rubble:
				spriteName = MatchItem.advancedSprites[0];
				break;
			case Defines.AdvancedTileTypes.Explosive:
				spriteName = MatchItem.advancedSprites[1];
				break;
			case Defines.AdvancedTileTypes.Spiky:
				spriteName = MatchItem.advancedSprites[2];
				break;
            case Defines.AdvancedTileTypes.Fire:
                spriteName = MatchItem.advancedSprites[4];
                break;
		}
				

		DropOffSprite.gameObject.SetActive(true);
		// Returns the sprite to the cell's center, because TweenImageDown leaves it hidden at its
		// start point.
		DropOffSprite.transform.localPosition = Vector3.zero;
		UISprite sprite = DropOffSprite.GetComponent<UISprite>();
		sprite.spriteName = spriteName;
		sprite.MakePixelPerfect();
		sprite.color = Color.white;
	}

	public void DropAdvancedTileFromBoard(Defines.AdvancedTileTypes type, int score)
	{
		// The coroutine is started on CoroutineMgr, so it is tied to that object rather than to
		// this tile.
		CoroutineMgr.Inst.StartCoroutine(TweenImageDown());
		DisplayTileScore(score);
	}

	private IEnumerator TweenImageDown()
	{
		// Drops the sprite 150 units in a straight line over dropOffTimePerTile. Starting at
		// (0,0), it tweens to (0,-150), then jumps back to (0,0) once hidden.
		Vector3 destination = DropOffSprite.transform.localPosition;
		destination.y -= 150f;
		float duration = GameSystem.Inst.dropOffTimePerTile;

		TweenParms parms = new TweenParms().Prop("localPosition", destination).Ease(EaseType.Linear);
		Tweener dropTween = HOTween.To(DropOffSprite.transform, duration, parms);

		// Polls once per frame until HOTween reports the tween complete.
		while (!dropTween.isComplete)
		{
			yield return null;
		}

		// Adding back the 150 restores the starting position, so the next drop begins from the
		// same place.
		destination.y += 150f;
		DropOffSprite.transform.localPosition = destination;
		DropOffSprite.GetComponent<UISprite>().color = Color.white;
		DropOffSprite.gameObject.SetActive(false);
	}

	public IEnumerator DoSparkleHint()
	{
		SparkleControl.gameObject.SetActive(true);
		SparkleControl.ResetAndPlayAll(true);
		// Waits for the sparkle's duration through GameMgr.Inst.WaitRealUnsuspendedTime before
		// hiding it. A caller can yield this coroutine to wait for the whole hint.
		yield return StartCoroutine(GameMgr.Inst.WaitRealUnsuspendedTime(SparkleControl.GetDuration()));
		SparkleControl.gameObject.SetActive(false);
	}
}
