using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// currently runs player/enemy combat transition logic
// see CombatFSM for states and delegates
public class CombatSystem : MonoBehaviour
{
	static CombatSystem _inst;
    public static CombatSystem Inst { get { return _inst; } }
	
	/// <summary>
	/// _isAttacking and _isReacting gate turn changes. Both are set true when an action starts, and
	/// the per-frame turn handlers advance only once both are false again. Other code can clear
	/// them through the public setters.
	/// </summary>
	bool _isAttacking = false;
    public bool IsAttacking { get { return _isAttacking; } set{ _isAttacking = value; } }
	
	bool _isReacting = false;
    public bool IsReacting { get { return _isReacting; } set{ _isReacting = value; } }
	
	/// <summary>
	/// True from the start of the player's attack animation until PlayerAttackEnd applies the
	/// stored damage.
	/// </summary>
	bool _waitingForPlayerToHit = false;
	public bool WaitingForPlayerToHit { get { return _waitingForPlayerToHit; } }
	
	public Defines.TileTypes	LastMonsterAction;
	
	Defines.AttackTypes			_curAttackType;
	int							_curAttackStrength;
	int							_curAttackCascade;
	
	
	// MonoBehaviour:
	void Awake()
	{
		_inst = this;
	}
	
	void Start()
	{
		// Subscribed in Start rather than Awake because CombatFSM.Inst is assigned in
		// CombatFSM.Awake, and Unity runs every Awake before any Start.
		CombatFSM.Inst.MonsterActionUpdate += MonsterActionUpdate;
		
		CombatFSM.Inst.EnemyActionEnter += EnemyActionEnter;
		CombatFSM.Inst.EnemyActionUpdate += EnemyActionUpdate;
		
		CombatFSM.Inst.OutOfCombatEnter += OutOfCombatEnter;
	}

	public void SetAttackValues(Defines.AttackTypes type, int strength, int cascade)
	{
		_curAttackType = type;
		_curAttackStrength = strength;
		_curAttackCascade = cascade;
	}
	
	/// <summary>
	/// Resolves one board match. Healing (applied as negative damage) and nuclear are always
	/// granted, then a player attack plays when damage is nonzero. LastMonsterAction is recorded
	/// even outside combat.
	/// </summary>
	public IEnumerator StartMonsterActionAsync(Defines.TileTypes type, int mainDamage, int cascadeDamage, int healing, int nuclear)
	{
		LastMonsterAction = type;
		
	    // Outside combat no transition is fired and the flags keep their current values.
	    if (CombatFSM.Inst.CurrentState != StateID.OutOfCombat)
	    {   
	        _isAttacking = true;
	        _isReacting = true;
	
	        CombatFSM.Inst.SetTransition( Transition.DoMonsterAction );
	    }
	     
	    // heal player
	    GameSystem.Inst.pcControl.Damage(-healing, true);
	
	    // restore nuclear
	    GameMgr.Inst.AddNuclear(nuclear);
		
	    // With no damage or a default board state no attack plays, so the flags are cleared to let
	    // MonsterActionUpdate move on.
	    if (GameBoard.Inst.MatchState != default(GameBoard.MatchingState) && (mainDamage != 0 || cascadeDamage != 0))
	    {
	        // figure out player attack
	        switch (type)
	        {
	            case Defines.TileTypes.ActivatePower:
	                yield return StartCoroutine(Inst.PlayerAttackStart(Defines.AttackTypes.PowerActivated, mainDamage, cascadeDamage));
	                break;
	
	            case Defines.TileTypes.AttackOne:
	                yield return StartCoroutine(Inst.PlayerAttackStart(Defines.AttackTypes.ForceOne, mainDamage, cascadeDamage));
	                break;
	
	            case Defines.TileTypes.AttackTwo:
	                yield return StartCoroutine(Inst.PlayerAttackStart(Defines.AttackTypes.ForceTwo, mainDamage, cascadeDamage));
	                break;
	
	            case Defines.TileTypes.AttackThree:
	                yield return StartCoroutine(Inst.PlayerAttackStart(Defines.AttackTypes.ForceThree, mainDamage, cascadeDamage));
	                break;
	
	            case Defines.TileTypes.AttackFour:
	                yield return StartCoroutine(Inst.PlayerAttackStart(Defines.AttackTypes.ForceFour, mainDamage, cascadeDamage));
	                break;
	
	            case Defines.TileTypes.AttackFive:
	                yield return StartCoroutine(Inst.PlayerAttackStart(Defines.AttackTypes.ForceFive, mainDamage, cascadeDamage));
	                break;
	
	            // Main attack should always have a token and I think cascade is optional.  Default to ForceOne I guess.
	            default:
	                // A cascade-only match on an unmapped tile plays no attack. Clearing the flags
	                // keeps the turn from stalling.
	                if (mainDamage > 0)
	                {
	                    yield return StartCoroutine(Inst.PlayerAttackStart(Defines.AttackTypes.ForceOne, mainDamage, cascadeDamage));
	                }
	                else
	                {
	                    _isAttacking = false;
						_isReacting = false;
	                }
	                
	                break;
				}
	    }
	    else
		{	
			_isAttacking = false;
			_isReacting = false;
		}
	}
	
	public IEnumerator PlayerAttackStart(Defines.AttackTypes attack_type, int mainAttack, int cascadeAttack)
	{
		if (!GameSystem.Inst.InCombat)
			yield break;
		
		_waitingForPlayerToHit = true;
		
		// Stored so that PlayerAttackEnd, called later, deals the same type, strength and cascade.
		SetAttackValues(attack_type, mainAttack, cascadeAttack);
		yield return StartCoroutine(GameSystem.Inst.pcControl.DoAttack(_curAttackType, GameSystem.Inst.ClosestEnemyGroup.Vignette.VignetteType));
	}
	
	public IEnumerator PlayerAttackEnd()
	{
		_waitingForPlayerToHit = false;
		yield return StartCoroutine(GameSystem.Inst.ClosestEnemyGroup.DamageAsync(_curAttackType, _curAttackStrength, _curAttackCascade));
	}
	
	public float GetDamagePercentOnTargetMaxHealth()
	{
		return Mathf.Clamp01(_curAttackStrength / GameSystem.Inst.TargetEnemy.MaxHealth);
	}
	
	public float GetDamagePercentOnTargetCurHealth()
	{
		return Mathf.Clamp01(_curAttackStrength / GameSystem.Inst.TargetEnemy.HitPoints);
	}
	
	/// <summary>
	/// Polled every frame during MonsterAction. Any remaining enemy health hands the turn to the
	/// enemy. Zero ends the fight and sends the game FSM to level completion or further travel.
	/// </summary>
	void MonsterActionUpdate()
	{
		// wait until all the attack and reaction effects are done
		if(!_isAttacking && !_isReacting)
		{
	        // handle combat game logic
	        if(GameSystem.Inst.ClosestEnemyGroup.GetRemainingHealthPercent() > 0)
	        {
	            CombatFSM.Inst.SetTransition( Transition.DoEnemyAction );
	        }
	        else
	        {
	            // We finished off the enemies, go back out of combat
	            CombatFSM.Inst.SetTransition( Transition.ExitCombat );
	            
	            if(GameMgr.Inst.LevelEnd)
	            {
	                GameFSM.Inst.SetTransition(Transition.CompleteLevel);
	            }
	            else
	            {
		            // We finished off the enemies, keep exploring
                    GameFSM.Inst.SetTransition( Transition.StartTravel );
	            }
	        } 
		}
	}
	
	/// <summary>
	/// Both flags are raised before the enemy attack starts, so EnemyActionUpdate waits until it
	/// finishes.
	/// </summary>
	void EnemyActionEnter()
	{
		_isAttacking = true;
		_isReacting = true;
		StartCoroutine(GameSystem.Inst.ClosestEnemyGroup.AttackAsync());
	}
	
	/// <summary>
	/// Polled every frame during EnemyAction. A living player gets the next turn; otherwise the
	/// level is lost.
	/// </summary>
	void EnemyActionUpdate()
	{
		// wait until all the attack and reaction effects are done
		if(!_isAttacking && !_isReacting)
		{
		    // handle combat game logic
		    if(GameSystem.Inst.pcControl.CurrentHealth > 0)
		    {
		        CombatFSM.Inst.SetTransition( Transition.StartPlayerTurn );
		    }
		    else
		    {
	            // avoid having both the loss screen and res-prompt up at the same time if we're PAUSED
	            if(Time.timeScale == 0)
	                return;

				// While paused, the check above returns before acting and is repeated next frame.
				// With a continue available, only FailLevel is called and the combat state is left
				// unchanged here.
				if (ObjectiveMgr.Inst.CanContinue)	// leave combat, and let the player retry from here
	            {
	            	ObjectiveMgr.Inst.FailLevel(Defines.LevelResultEnum.NoHealth);
	            }
	            else							// no retry left, play the fail/death anim
	            {
		            // lose camera anim
		            StartCoroutine(GameCamera.Inst.StartLoseCameraAnim());

		            // do character fail
		            StartCoroutine(GameSystem.Inst.pcControl.DoFail());

	                // go back out of combat
	                CombatFSM.Inst.SetTransition( Transition.ExitCombat );
                }
		    }
		} 
	}
	
	/// <summary>
	/// Leaving combat drops the target and rotates enemy spawns, after a win or a final loss alike.
	/// </summary>
	void OutOfCombatEnter()
	{
		GameSystem.Inst.TargetEnemy = null;
		GameSystem.Inst.CycleEnemySpawns();
	}
}
