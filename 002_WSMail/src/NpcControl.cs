/*
 * Runs one enemy in turn-based combat. It counts player turns and fires the selected pattern's
 * attacks in order. It takes hits with critical and life-steal handling, adds tiles to the board
 * on attack, idle turns, hurt and death, and updates this enemy's HUD entry at GroupIndex.
 * NumPlayerAttacks, _attackPattern and _attackInfoIdx are shared by TakeTurn, Stun, DoAttack and
 * OnAttackDone. ResetObject reads the selected pattern for its health override and weapon, so
 * SelectedAttackPattern is set before the reset.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// Prefab and HealthPercent are serialized for the inspector, but the model sits in a private field
/// without SerializeField, so it is only assigned at run time.
/// </summary>
[Serializable]
public class DamageState
{
	private GameObject _model;
	public GameObject Prefab;
	public int HealthPercent;

	public GameObject Model
	{
		get { return _model; }
		set { _model = value; }
	}
}

/// <summary>
/// One attack step. AttackDelay is the number of player moves counted before the step fires, and
/// AttackDamage is dealt to the player once it completes.
/// </summary>
[Serializable]
public class AttackInformation
{
	public float AttackDamage;
	public int AttackDelay;
	public Defines.AnimationInfo AttackAnim;
	public Transform LaunchTransform;
	public Weapon WeaponPrefab;
}

/// <summary>
/// A HealthOverride above zero replaces maxHealth on reset. AttackInfo steps run in order and wrap
/// back to the first.
/// </summary>
[Serializable]
public class AttackPattern
{
	public int HealthOverride;
	public AttackInformation[] AttackInfo;
}

public class NpcControl : DestructibleObject
{
	#region Members
	[SerializeField] private int maxHealth = 200;
	private int _groupIndex;
	private int healthPoint;
	public int ScoreOnDeath = 1000;
	[SerializeField] private Defines.EnemyTypes _enemyType;
	[SerializeField] private Defines.NPCRank _rank;
	[SerializeField] private Transform _lookAtTransform;
	[SerializeField] private Transform _launchTransform;
	[SerializeField] private Transform _hitTransform;

	#region Attack Members
	/// <summary>
	/// Index of the next step in the current pattern's AttackInfo. It is advanced only in
	/// OnAttackDone.
	/// </summary>
	private int _attackInfoIdx;

	private int _attackPattern;
	[SerializeField] private AttackPattern[] _attackPatterns;
	#endregion

	[SerializeField] private bool _disableOnDeath;
	[SerializeField] private GameObject[] UpdateMaterialObjects;

	/// <summary>
	/// Each list is handed to GameBoard.AddAdvancedTilesNow: attack tiles when attacking, each-turn
	/// tiles on non-attack turns, hurt tiles on a surviving hit, death tiles when health reaches
	/// zero.
	/// </summary>
	[HideInInspector, SerializeField] private List<LevelDef.AdvancedTileDef> _attackTileDefs;
	[HideInInspector, SerializeField] private List<LevelDef.AdvancedTileDef> _eachTurnTileDefs;
	[HideInInspector, SerializeField] private List<LevelDef.AdvancedTileDef> _hurtTileDefs;
	[HideInInspector, SerializeField] private List<LevelDef.AdvancedTileDef> _deathTileDefs;

	/// <summary>
	/// Player turns counted since the last attack. An attack resets it to 0, and Stun subtracts
	/// from it, so it can go negative and push the attack further away.
	/// </summary>
	private int NumPlayerAttacks;
	private Weapon _weapon;
	#endregion

	#region Properties
	public int GroupIndex
	{
		get { return _groupIndex; }
		set { _groupIndex = value; }
	}

	public float HitPoints { get { return healthPoint; } }
	public float MaxHealth { get { return maxHealth; } }
	/// <summary>
	/// Ratio from 0 to 1, e.g. 50 of 200 health gives 0.25.
	/// </summary>
	public float HealthPercent { get { return ((float)healthPoint) / ((float)maxHealth); } }

	public Defines.NPCRank Rank { get { return _rank; } }
	public Transform LookAtTransform { get { return _lookAtTransform; } }
	public Transform HitTransform { get { return _hitTransform; } }

	public int SelectedAttackPattern { set { _attackPattern = value; } }

	/// <summary>
	/// These read the step at _attackInfoIdx in the selected pattern and return 0 or empty when
	/// there are no patterns.
	/// </summary>
	public float NextAttackDamage { get { return (PerformAttacks ? _attackPatterns[_attackPattern].AttackInfo[_attackInfoIdx].AttackDamage : 0); } }
	public string NextAttackName { get { return (PerformAttacks ? _attackPatterns[_attackPattern].AttackInfo[_attackInfoIdx].AttackAnim.Name : string.Empty); } }
	public int PlayerMovesPerAttack { get { return (PerformAttacks ? _attackPatterns[_attackPattern].AttackInfo[_attackInfoIdx].AttackDelay : 0); } }
	public bool PerformAttacks { get { return _attackPatterns.Length > 0; } }

	public List<LevelDef.AdvancedTileDef> AttackTileDefs { get { return _attackTileDefs; } }
	public List<LevelDef.AdvancedTileDef> EachTurnTileDefs { get { return _eachTurnTileDefs; } }
	public List<LevelDef.AdvancedTileDef> HurtTileDefs { get { return _hurtTileDefs; } }
	public List<LevelDef.AdvancedTileDef> DeathTileDefs { get { return _deathTileDefs; } }

	public Defines.EnemyTypes EnemyType { get { return _enemyType; } }

	/// <summary>
	/// Turns left before the next attack, e.g. a delay of 3 with 2 counted gives 1. After a stun it
	/// can exceed the delay.
	/// </summary>
	public int AttackCountdown { get { return (PerformAttacks ? PlayerMovesPerAttack - NumPlayerAttacks : 0); } }
	#endregion

	#region Functions
	/// <summary>
	/// Restores the turn counter and full health. A pattern's HealthOverride is written into
	/// maxHealth itself, so it stays as the new maximum.
	/// </summary>
	public override void ResetObject()
	{
		NumPlayerAttacks = 0;

		if (_attackPatterns.Length > 0 && _attackPatterns[_attackPattern].HealthOverride > 0)
		{
			maxHealth = _attackPatterns[_attackPattern].HealthOverride;
		}

		healthPoint = maxHealth;
		gameObject.SetActive(true);

		// The weapon is built once, from the first attack of the pattern that has one, then parked
		// inactive under this object and reused by later attacks.
		if (_weapon == null && _attackPatterns.Length > 0)
		{
			// Array.Find returns null when no step has a weapon prefab, and then no weapon is
			// built.
			AttackInformation attack_info = Array.Find(_attackPatterns[_attackPattern].AttackInfo, a => a.WeaponPrefab != null);
			if (attack_info != null)
			{
				_weapon = (Weapon)Instantiate(attack_info.WeaponPrefab, attack_info.LaunchTransform.position, Quaternion.identity);
				_weapon.transform.parent = transform;
				_weapon.gameObject.SetActive(false);
			}
		}

		base.ResetObject();
	}

	/// <summary>
	/// Completion callback for an attack: it is passed to the weapon's fireWeapon or called
	/// directly by DoAttack. It deals the current step's damage to the player, moves to the next
	/// step (wrapping to 0), refreshes the countdown and releases the animation lock.
	/// </summary>
	public void OnAttackDone()
	{
		if (_attackPatterns.Length > 0)
		{
			GameSystem.Inst.pcControl.Damage(_attackPatterns[_attackPattern].AttackInfo[_attackInfoIdx].AttackDamage);

			_attackInfoIdx++;
			if (_attackInfoIdx >= _attackPatterns[_attackPattern].AttackInfo.Length)
			{
				_attackInfoIdx = 0;
			}

			GameSystem.Inst.NPCHuds[GroupIndex].UpdateAttackCountdown(AttackCountdown);
		}
		_lockAnimation = false;
	}

	/// <summary>
	/// Does nothing unless the parent group is in combat. If a weapon fires, it is the weapon that
	/// calls OnAttackDone; otherwise this coroutine calls it when no attack clip exists. It ends by
	/// returning to idle.
	/// </summary>
	IEnumerator DoAttack()
	{
		if (ParentGroup.InCombat == false)
		{
			yield break;
		}

		_lockAnimation = true;

		if (_attackPatterns.Length > 0)
		{
			AttackInformation attack_info = _attackPatterns[_attackPattern].AttackInfo[_attackInfoIdx];

			if (attack_info.WeaponPrefab != null)
			{
				_weapon.gameObject.SetActive(true);
				_weapon.transform.position = attack_info.LaunchTransform.position;
				_weapon.transform.rotation = Quaternion.identity;

				_weapon.fireWeapon(OnAttackDone, attack_info.LaunchTransform, GameSystem.Inst.pcControl.GetHitTransform(attack_info.LaunchTransform));
			}

			Defines.AnimationInfo attack_anim = attack_info.AttackAnim;
			// The legacy Animation indexer yields no state for an unknown clip name, so this
			// checks the clip exists before playing it.
			if (PristineMesh && PristineMesh.animation && PristineMesh.animation[attack_anim.Name])
			{
				PristineMesh.animation.CrossFade(attack_anim.Name, attack_anim.BlendTime, PlayMode.StopAll);
				// This wait stops WaitTimeReduction short of the clip's end, and the wait below
				// adds it back.
				yield return new WaitForSeconds(PristineMesh.animation[attack_anim.Name].length - attack_anim.WaitTimeReduction);
			}
			else if (attack_info.WeaponPrefab == null)
			{
				OnAttackDone();
			}

			if (attack_anim != null)
			{
				yield return new WaitForSeconds(attack_anim.WaitTimeReduction);
			}
		}
		else
		{
			OnAttackDone();
		}

		StartCoroutine(DoIdle());
	}

	/// <summary>
	/// True once the counted turns reach the current step's delay and at least one pattern exists.
	/// </summary>
	bool CanAttack
	{
		get
		{
			return (NumPlayerAttacks >= PlayerMovesPerAttack && PerformAttacks);
		}
	}

	/// <summary>
	/// Counts one turn, e.g. with delay 2, the first call (count 1) adds each-turn tiles and the
	/// second (count 2) resets the count to 0, starts the attack and adds attack tiles. The caller
	/// is held 0.2 s only on attack turns.
	/// </summary>
	public IEnumerator TakeTurn()
	{
		NumPlayerAttacks++;

		if (CanAttack)
		{
			NumPlayerAttacks = 0;
			StartCoroutine(DoAttack());
			StartCoroutine(GameBoard.Inst.AddAdvancedTilesNow(AttackTileDefs));
			GameSystem.Inst.NPCHuds[GroupIndex].OnAttack();
			yield return new WaitForSeconds(0.2f);
		}
		else
		{
			StartCoroutine(GameBoard.Inst.AddAdvancedTilesNow(EachTurnTileDefs));
		}

		GameSystem.Inst.NPCHuds[GroupIndex].UpdateAttackCountdown(AttackCountdown);
	}

	/// <summary>
	/// Subtracts the stun length from the counted turns, e.g. count 1, delay 3, stun 2 gives -1 and
	/// a countdown of 4. Enemies without patterns are not affected.
	/// </summary>
	public void Stun(int duration = 1)
	{
		if (PerformAttacks == true)
		{
			NumPlayerAttacks -= duration;
			GameSystem.Inst.NPCHuds[GroupIndex].OnStun();
			GameSystem.Inst.NPCHuds[GroupIndex].UpdateAttackCountdown(AttackCountdown);
		}
	}

	public void CriticalHit()
	{
		GameSystem.Inst.NPCHuds[GroupIndex].OnCritical();
	}

	/// <summary>
	/// Applies a hit and returns the remaining health. Firebreath skips the critical roll. Life
	/// steal heals the player, because a negative amount passed to the player's Damage is a heal.
	/// </summary>
	public float Damage(int damageTaken, Defines.AttackTypes attackType)
	{
		if (attackType != Defines.AttackTypes.Firebreath)
		{
			float factor = PlayerProfile.Inst.DetermineMonsterCriticalStrikeFactor();
			if (factor > 1.0f)
			{
				CriticalHit();
				// E.g. a factor of 1.5 turns 40 damage into 60, truncated to int.
				damageTaken = (int)(factor * damageTaken);
			}
		}

		if (damageTaken > 0 && GameMgr.Inst.IsPowerupActive(Defines.InventoryItem.LifeSteal))
		{
			// Life steal is capped by the health left before the hit, e.g. 30 health, a 50 hit and
			// a 0.5 percent heal the player 15, not 25.
			if (damageTaken < healthPoint)
			{
				GameSystem.Inst.pcControl.Damage(-damageTaken * GameSystem.Inst.LifeStealPercent);
			}
			else
			{
				GameSystem.Inst.pcControl.Damage(-healthPoint * GameSystem.Inst.LifeStealPercent);
			}
		}

		// The clamp keeps health between 0 and maxHealth even if the damage is negative.
		healthPoint = Mathf.Clamp(healthPoint - damageTaken, 0, maxHealth);

		SetDamageState(HealthPercent, _disableOnDeath);

		if (healthPoint > 0)
		{
			StartCoroutine(GameBoard.Inst.AddAdvancedTilesNow(HurtTileDefs));
		}
		else
		{
			StartCoroutine(GameBoard.Inst.AddAdvancedTilesNow(DeathTileDefs));
		}

		GameSystem.Inst.NPCHuds[GroupIndex].OnDamageTaken(damageTaken, HealthPercent);

		return HitPoints;
	}

	/// <summary>
	/// Shows the predicted health ratio on the HUD without changing health, e.g. 150 of 200 with 60
	/// threatened gives 0.45. It goes below 0 when the damage exceeds current health.
	/// </summary>
	public void ThreatenDamage(int damage)
	{
		GameSystem.Inst.NPCHuds[GroupIndex].UpdatePredictedHealth((HitPoints - damage) / (MaxHealth));
	}

	/// <summary>
	/// Forces the damage state to zero for a living enemy without changing healthPoint.
	/// </summary>
	public void DestroyImmediately()
	{
		if (HealthPercent > 0)
		{
			SetDamageState(0, _disableOnDeath);
		}
	}

	/// <summary>
	/// Tallies the kill for achievements, then hands death handling to the base class.
	/// </summary>
	protected override IEnumerator DoDeath(Defines.DamageStates prev_state, bool disable_on_death)
	{
		AchievementMgr.Inst.TallyKill();
		return base.DoDeath(prev_state, disable_on_death);
	}
	#endregion
}
