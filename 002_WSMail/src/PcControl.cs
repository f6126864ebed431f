/*
 * Drives the player's monster: health with a bonus pool fed by overhealing, animation coroutines
 * for every action, turning to face targets, and neck and head tracking. Init must run first,
 * because it sets health from the player profile and subscribes to game and combat state events
 * that start the intro, walk and idle and restore the time scale. _animID is a token that each new
 * action increments; delayed returns to idle carry the token from when they were scheduled and
 * give up if a newer action has started. Every health change raises HealthChanged.
 */
using System;
using System.Collections;
using UnityEngine;

public class PcControl : MonoBehaviour
{
	#region Members
	/// <summary>
	/// Init replaces this default with the profile's maximum health.
	/// </summary>
	private int _maxHealth = 100;
	[SerializeField] private Defines.AnimationInfo _idleAnim;
	[SerializeField] private Defines.AnimationInfo _walkAnim;
	[SerializeField] private Defines.AnimationInfo _creditsWalkAnim;
	[SerializeField] private Defines.AnimationInfo _introAnim;
	[SerializeField] private Defines.AnimationInfo _victoryAnim;
	[SerializeField] private Defines.AnimationInfo _skreeonkAnim;
	[SerializeField] private Defines.AnimationInfo _failAnim;
	[SerializeField] private Defines.AnimationInfo _turnLeft;
	[SerializeField] private Defines.AnimationInfo _turnRight;
	[SerializeField] private Defines.AnimationInfo[] _attackHighAnims;
	[SerializeField] private Defines.AnimationInfo[] _attackMidAnims;
	[SerializeField] private Defines.AnimationInfo[] _attackLowAnims;
	[SerializeField] private Defines.AnimationInfo[] _attackBuildingAnims;
	[SerializeField] private Defines.AnimationInfo[] _attackBossAnims;
	[SerializeField] private Defines.AnimationInfo[] _reactAnims;
	[SerializeField] private Defines.AnimationInfo[] _reactBossAnims;
	[SerializeField] private Defines.AnimationInfo[] _nuclearPowerAnims;
	[SerializeField] private BeamController _beamController;
	[SerializeField] private Transform _launchTransform;
	[SerializeField] private Transform[] _hitTransforms;

	private int _currentHealth;
	/// <summary>
	/// Extra health gained from overhealing. It absorbs damage before _currentHealth does and is
	/// capped at _maxHealth.
	/// </summary>
	private int _currentBonusHealth;
	private int _breathsUsed;
	private bool _lockAnimation;
	/// <summary>
	/// Token compared by DoIdleDelayed so that a stale return to idle is dropped.
	/// </summary>
	private int _animID;
	private string _prevAttackName;
	private Quaternion _facingTargetRotation;
	#region Tracking Members
	[SerializeField] private bool _enableHeadTracking;
	[SerializeField] private float _trackingRotateSpeed;
	[SerializeField] private float _trackingDefaultSpeed;
	[SerializeField] private float _headTrackingScalar;
	[SerializeField] private Transform _headTransform;
	[SerializeField] private Transform _neckTransform;
	/// <summary>
	/// Rotations carried across frames so tracking keeps turning smoothly even though animation
	/// rewrites the bones each frame.
	/// </summary>
	private Quaternion _headCurDeltaRotation;
	private Quaternion _neckCurDeltaRotation;
	#endregion

	[SerializeField] private float _facingTime = .5f;
	/// <summary>
	/// Yaw change in degrees below which no turn animation plays.
	/// </summary>
	private float _facingMinAngle = 5f;
	#endregion

	#region Actions
	/// <summary>
	/// Receives the signed health change and NormalizedHealth. The empty default delegate lets it
	/// be raised without a null check.
	/// </summary>
	public event Action<float, float> HealthChanged = delegate { };
	#endregion

	#region Properties
	/// <summary>
	/// Credits use their own walk clip, so both checks go through WalkAnim.
	/// </summary>
	public bool IsWalking { get { return animation.IsPlaying(WalkAnim.Name); } }
	Defines.AnimationInfo WalkAnim { get { return GameMgr.Inst.PlayingCredits ? _creditsWalkAnim : _walkAnim; } }

	/// <summary>
	/// Returns the hit point nearest to the source. It starts from the first entry, so the array
	/// needs at least one.
	/// </summary>
	public Transform GetHitTransform(Transform source)
	{
		Transform result = _hitTransforms[0];
		float dist = Vector3.Distance(source.position, result.position);
		for (int i = 1; i < _hitTransforms.Length; ++i)
		{
			if (Vector3.Distance(source.position, _hitTransforms[i].position) < dist)
			{
				result = _hitTransforms[i];
				dist = Vector3.Distance(source.position, result.position);
			}
		}
		return result;
	}

	public int BreathsUsed
	{
		get { return _breathsUsed; }
	}

	public int MaxHealth
	{
		get { return _maxHealth; }
		set { _maxHealth = value; }
	}

	public int CurrentHealth
	{
		get { return _currentHealth; }
	}

	public int CurrentBonusHealth
	{
		get { return _currentBonusHealth; }
	}

	public float NormalizedHealth
	{
		// Includes the bonus pool, so it can exceed 1, e.g. 100 health plus 20 bonus over 100
		// gives 1.2.
		get { return ((_currentHealth + _currentBonusHealth) / (float)_maxHealth); }
	}

	public bool LockAnimation
	{
		get { return _lockAnimation; }
	}

	public string PrevAttackName
	{
		get { return _prevAttackName; }
	}

	public bool EnableHeadTracking
	{
		get { return _enableHeadTracking; }
		set { _enableHeadTracking = value; }
	}

	public float TrackingRotateSpeed
	{
		get { return _trackingRotateSpeed; }
		set { _trackingRotateSpeed = value; }
	}

	public float TrackingDefaultSpeed
	{
		get { return _trackingDefaultSpeed; }
	}
	#endregion

	#region Functions
	public void Init()
	{
		MaxHealth = PlayerProfile.Inst.MonsterMaxHealth;
		_currentHealth = _maxHealth;
		_currentBonusHealth = 0;
		_breathsUsed = 0;

		GameFSM.Inst.IntroEnter += IntroEnter;
		GameFSM.Inst.TravelingEnter += TravelingEnter;
		GameFSM.Inst.TravelingExit += TravelingExit;
		CombatFSM.Inst.MonsterActionExit += MonsterActionExit;
		CombatFSM.Inst.EnemyActionExit += EnemyActionExit;

		GetComponent<FinGlowControl>().Init();
	}

	/// <summary>
	/// Skipped during the outro, and not restarted if idle is already playing.
	/// </summary>
	public IEnumerator DoIdle()
	{
		if (GameFSM.Inst.CurrentState == StateID.Outro)
		{
			yield break;
		}

		Defines.AnimationInfo idle_anim = _idleAnim;
		if (animation[idle_anim.Name] && !animation.IsPlaying(idle_anim.Name))
		{
			animation.CrossFade(idle_anim.Name, idle_anim.BlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[idle_anim.Name].length - idle_anim.WaitTimeReduction);
		}
	}

	/// <summary>
	/// Returns to idle after a delay, but only if no newer action bumped _animID meanwhile and the
	/// walk clip is not playing.
	/// </summary>
	public IEnumerator DoIdleDelayed(float time, int anim_id)
	{
		yield return new WaitForSeconds(time);
		if (anim_id != _animID)
		{
			yield break;
		}

		if (!animation.IsPlaying(_walkAnim.Name))
		{
			StartCoroutine(DoIdle());
		}
	}

	/// <summary>
	/// Bumping the token cancels pending idles. When the vignette has a walk delay, enemy speed is
	/// held at 0 until the camera finishes leaving combat and the delay passes, then it is
	/// restored.
	/// </summary>
	public IEnumerator DoWalk()
	{
		++_animID;

		if (GameSystem.Inst.ClosestEnemyGroup.Vignette.WalkDelay > 0)
		{
			GameSystem.Inst.EnemySpeed = 0;
			while (GameCamera.Inst.LeavingCombat)
			{
				yield return null;
			}
			yield return new WaitForSeconds(GameSystem.Inst.ClosestEnemyGroup.Vignette.WalkDelay);
			GameSystem.Inst.EnemySpeed = GameSystem.Inst.InitialEnemySpeed;
		}

		if (animation[WalkAnim.Name] && !animation.IsPlaying(WalkAnim.Name))
		{
			animation.CrossFade(WalkAnim.Name, WalkAnim.BlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[WalkAnim.Name].length - WalkAnim.WaitTimeReduction);
		}
	}

	public IEnumerator DoAttack(Defines.AttackTypes attack_type, Defines.VignetteTypes vignette_type)
	{
		int anim_id = ++_animID;
		// The clip index is the share of the target's maximum health this hit removes, in 25%
		// steps, e.g. 0.6 gives (int)(60 / 25) = 2.
		int anim_index = (int)(CombatSystem.Inst.GetDamagePercentOnTargetMaxHealth() * 100 / 25);
		Defines.AnimationInfo attack_anim = _attackMidAnims[anim_index];

		// Firebreath counts a breath and picks its clip by the closest group's vignette type,
		// ignoring the index above.
		if (attack_type == Defines.AttackTypes.Firebreath)
		{
			_breathsUsed++;
			attack_anim = _nuclearPowerAnims[(int)GameSystem.Inst.ClosestEnemyGroup.Vignette.VignetteType];
		}
		else if (vignette_type == Defines.VignetteTypes.Low)
		{
			attack_anim = _attackLowAnims[anim_index];
		}
		else if (vignette_type == Defines.VignetteTypes.High)
		{
			attack_anim = _attackHighAnims[anim_index];
		}
		else if (vignette_type == Defines.VignetteTypes.Building)
		{
			attack_anim = _attackBuildingAnims[anim_index];
		}
		else if (vignette_type == Defines.VignetteTypes.Boss)
		{
			// A hit equal to the boss's remaining health uses clip index 4.
			if (CombatSystem.Inst.GetDamagePercentOnTargetCurHealth() == 1f)
				anim_index = 4;
			attack_anim = _attackBossAnims[anim_index];
		}

		_prevAttackName = attack_anim.Name;
		if (animation[attack_anim.Name])
		{
			// QueueMode.PlayNow starts the attack clip at once instead of after the current clip.
			animation.CrossFadeQueued(attack_anim.Name, attack_anim.BlendTime, QueueMode.PlayNow, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[attack_anim.Name].length - attack_anim.WaitTimeReduction);
		}

		CombatSystem.Inst.IsAttacking = false;
		StartCoroutine(DoIdleDelayed(attack_anim.WaitTimeReduction, anim_id));
	}

	/// <summary>
	/// Skipped while the animation is locked or the fail clip is playing. The lock is held for the
	/// reaction so another reaction cannot interrupt it.
	/// </summary>
	public IEnumerator DoReact()
	{
		Defines.AnimationInfo react_anim = _reactAnims[GameSystem.Inst.ClosestEnemyGroup.PlayerReactIndex];
		if (GameSystem.Inst.ClosestEnemyGroup.Vignette.VignetteType == Defines.VignetteTypes.Boss)
		{
			react_anim = _reactBossAnims[GameSystem.Inst.ClosestEnemyGroup.PlayerReactIndex];
		}

		if (!_lockAnimation && animation[react_anim.Name] && !animation.IsPlaying(_failAnim.Name))
		{
			int anim_id = ++_animID;
			_lockAnimation = true;
			animation.CrossFade(react_anim.Name, react_anim.BlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[react_anim.Name].length - react_anim.WaitTimeReduction);

			CombatSystem.Inst.IsReacting = false;
			_lockAnimation = false;
			StartCoroutine(DoIdleDelayed(react_anim.WaitTimeReduction, anim_id));
		}
	}

	public IEnumerator DoIntro()
	{
		Defines.AnimationInfo intro_anim = _introAnim;
		if (animation[intro_anim.Name] && !animation.IsPlaying(intro_anim.Name))
		{
			animation.CrossFade(intro_anim.Name, intro_anim.BlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[intro_anim.Name].length - intro_anim.WaitTimeReduction);
		}

		// Travel starts after the intro unless the game has already moved to the outro.
		if (GameFSM.Inst.CurrentState != StateID.Outro)
		{
			GameFSM.Inst.SetTransition(Transition.StartTravel);
		}
	}

	public IEnumerator DoVictory()
	{
		// Passing null turns the monster back to its default heading before the victory clip.
		StartCoroutine(FaceTargetAsync(null));

		int anim_id = ++_animID;

		Defines.AnimationInfo victory_anim = _victoryAnim;
		if (animation[victory_anim.Name] && !animation.IsPlaying(victory_anim.Name))
		{
			animation.CrossFade(victory_anim.Name, victory_anim.BlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[victory_anim.Name].length - victory_anim.WaitTimeReduction);
		}
		StartCoroutine(DoIdleDelayed(victory_anim.WaitTimeReduction, anim_id));
	}

	public IEnumerator DoSkreeonk()
	{
		int anim_id = ++_animID;

		Defines.AnimationInfo skreeonk_anim = _skreeonkAnim;
		if (animation[skreeonk_anim.Name] && !animation.IsPlaying(skreeonk_anim.Name))
		{
			animation.CrossFade(skreeonk_anim.Name, skreeonk_anim.BlendTime, PlayMode.StopAll);
			// The stun lands 0.87 s into the roar, and the second wait subtracts that so the total
			// still matches the clip length minus the reduction.
			yield return new WaitForSeconds(.87f);
			GameSystem.Inst.ClosestEnemyGroup.StunAllEnemies(PlayerProfile.Inst.StunRoarBoostDuration);
			yield return new WaitForSeconds(animation[skreeonk_anim.Name].length - skreeonk_anim.WaitTimeReduction - .87f);
		}
		StartCoroutine(DoIdleDelayed(skreeonk_anim.WaitTimeReduction, anim_id));
	}

	public IEnumerator DoFail()
	{
		int anim_id = ++_animID;
		Defines.AnimationInfo fail_anim = _failAnim;
		if (animation[fail_anim.Name] && !animation.IsPlaying(fail_anim.Name))
		{
			animation.CrossFade(fail_anim.Name, fail_anim.BlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[fail_anim.Name].length - fail_anim.WaitTimeReduction);
		}
		StartCoroutine(DoIdleDelayed(fail_anim.WaitTimeReduction, anim_id));
	}

	/// <summary>
	/// A positive argument is damage and a negative one is a heal. Damage is scaled by the defense
	/// modifier and floored, e.g. 25 at 0.9 gives -22.5, floored to -23. The bonus pool then
	/// absorbs what it can, e.g. 10 bonus against -23 leaves -13 for health.
	/// </summary>
	private void SetHealthDamage(int damage)
	{
		int health_change = -damage;
		int actualDamage = health_change;

		// Taking damage
		if (health_change < 0)
		{
			actualDamage = Mathf.FloorToInt(actualDamage * PlayerProfile.Inst.GetMonsterDefenseModifier());
			health_change = actualDamage;

			if (_currentBonusHealth > 0)
			{
				// A pool larger than the damage absorbs all of it and keeps the rest.
				if (_currentBonusHealth > -health_change)
				{
					_currentBonusHealth += health_change;
					health_change = 0;
				}
				else
				{
					health_change += _currentBonusHealth;
					_currentBonusHealth = 0;
				}
			}
		}
		// Healing
		else
		{
			// Overheal converts to bonus only when that perk is active and the heal would reach
			// _maxHealth + HealthValue. The amount over the maximum is divided by the defense tile
			// value, floored, then multiplied by the per-tile bonus. E.g. max 100, current 95,
			// heal 20, HealthValue 10, tile value 5, per tile 2: 115 reaches 110, the excess is
			// 15, so 3 × 2 = 6 bonus.
			float heal_waste = 0;
			if (PlayerProfile.Inst.MonsterOverHealPerTile > 0
				&& (_currentHealth + health_change) >= (_maxHealth + PlayerProfile.Inst.HealthValue))
			{
				if (_currentHealth < _maxHealth)
				{
					heal_waste = (_currentHealth + health_change) - _maxHealth;
				}
				else
				{
					heal_waste = health_change;
				}
			}
			_currentBonusHealth += Mathf.FloorToInt(heal_waste / PlayerProfile.Inst.GetTileValue(Defines.TileTypes.Defense))
				* PlayerProfile.Inst.MonsterOverHealPerTile;
		}


		// Health is clamped to 0 to _maxHealth, so the part of a heal above the maximum is dropped
		// here.
		_currentHealth = Mathf.Clamp(_currentHealth + health_change, 0, _maxHealth);
		_currentBonusHealth = Mathf.Clamp(_currentBonusHealth, 0, _maxHealth);

		// Reports the defense-scaled change before the bonus pool absorbed any of it, or the raw
		// heal amount.
		HealthChanged(actualDamage, NormalizedHealth);
	}

	/// <summary>
	/// Truncates the amount to int, e.g. 12.7 becomes 12. Only positive damage can play the
	/// reaction, so the negative amounts life steal sends only heal.
	/// </summary>
	public void Damage(float damageTaken, bool doAnims = true)
	{
		SetHealthDamage((int)damageTaken);

		if (damageTaken > 0)
		{
			if (doAnims) StartCoroutine(DoReact());
		}
	}

	public void SetHealthAtContinue(float percentage)
	{
		// Adds a share of maximum health, e.g. 0.5 of 100 adds 50, capped at the maximum. The
		// bonus pool is left alone and the event reports a change of 0.
		_currentHealth = Mathf.Min(_currentHealth + Mathf.RoundToInt(percentage * _maxHealth), _maxHealth);
		HealthChanged(0, NormalizedHealth);
	}

	IEnumerator DoTurn(bool turn_right)
	{
		int anim_id = ++_animID;
		Defines.AnimationInfo turn_anim = _turnLeft;
		if (turn_right)
		{
			turn_anim = _turnRight;
		}
		if (animation[turn_anim.Name])
		{
			animation.CrossFade(turn_anim.Name, turn_anim.BlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[turn_anim.Name].length - turn_anim.WaitTimeReduction);
		}
		StartCoroutine(DoIdleDelayed(turn_anim.WaitTimeReduction, anim_id));
	}

	/// <summary>
	/// In combat it waits for the player's turn and abandons the turn if the selected enemy changes
	/// to something other than target. A null target means facing Vector3.right.
	/// _facingTargetRotation holds the latest request, so a repeat request returns early and a
	/// newer call makes the older loop stop.
	/// </summary>
	public IEnumerator FaceTargetAsync(NpcControl target)
	{
		while (GameFSM.Inst.CurrentState == StateID.InCombat && CombatFSM.Inst.CurrentState != StateID.PlayerTurn)
		{
			if (target != GameSystem.Inst.TargetEnemy)
			{
				yield break;
			}
			yield return null;
		}

		Quaternion initial_rotation = this.transform.rotation;
		Quaternion target_rotation = Quaternion.LookRotation(Vector3.right);
		if (target)
		{
			Vector3 lookPos = target.transform.position - this.transform.position;
			lookPos.y = 0;
			target_rotation = Quaternion.LookRotation(lookPos);
		}

		if (target_rotation == _facingTargetRotation)
		{
			yield break;
		}

		_facingTargetRotation = target_rotation;

		if (target)
		{
			// Turn animations play only past 5 degrees. Direction comes from the yaw change taken
			// the short way round, in -180 to 180.
			float yaw = (_facingTargetRotation.eulerAngles.y - this.transform.eulerAngles.y + 540f) % 360f - 180f;
			if (Mathf.Abs(yaw) > _facingMinAngle)
			{
				StartCoroutine(DoTurn(yaw > 0));
			}
		}

		float time = 0;
		while (time < _facingTime)
		{
			if (target_rotation != _facingTargetRotation)
			{
				yield break;
			}

			time += Time.deltaTime;
			// A facing time of 0 snaps straight to the target instead of dividing by zero.
			transform.rotation = Quaternion.Lerp(initial_rotation, target_rotation, _facingTime > 0 ? time / _facingTime : 1);
			yield return null;
		}
	}

	#region Tracking Functions
	/// <summary>
	/// Aims from the bone's animated rotation, or, when tracking is on in combat or travel with a
	/// selected enemy, toward that enemy's look-at point or position. RotateTowards limits the turn
	/// to tracking_speed degrees per second.
	/// </summary>
	private void DoLookAt(Transform look_transform, float tracking_speed, ref Quaternion current_delta_rotation)
	{
		if (look_transform == null)
		{
			return;
		}

		Quaternion target_rotation = look_transform.rotation;

		if (_enableHeadTracking)
		{
			if (GameFSM.Inst.CurrentState == StateID.InCombat || GameFSM.Inst.CurrentState == StateID.Traveling)
			{
				if (GameSystem.Inst.TargetEnemy)
				{
					Vector3 look_pos = GameSystem.Inst.TargetEnemy.transform.position;
					if (GameSystem.Inst.TargetEnemy.LookAtTransform != null)
					{
						look_pos = GameSystem.Inst.TargetEnemy.LookAtTransform.position;
					}
					target_rotation = Quaternion.LookRotation(look_pos - look_transform.position);
				}
			}
		}

		current_delta_rotation = Quaternion.RotateTowards(current_delta_rotation, target_rotation, tracking_speed * Time.deltaTime);
		look_transform.rotation = current_delta_rotation;
	}

	/// <summary>
	/// Runs after animation has posed the bones, so the tracked rotation overrides the pose. The
	/// head turns at the neck speed times _headTrackingScalar.
	/// </summary>
	private void LateUpdate()
	{
		DoLookAt(_neckTransform, _trackingRotateSpeed, ref _neckCurDeltaRotation);
		DoLookAt(_headTransform, _trackingRotateSpeed * _headTrackingScalar, ref _headCurDeltaRotation);
	}

	public void StartPowerEffects()
	{
		// Needs a selected enemy, whose hit transform is the beam's target.
		StartCoroutine(_beamController.StartBeam(GameSystem.Inst.TargetEnemy.HitTransform));
	}

	public void StopPowerEffects()
	{
		_beamController.StopHitEffect();
	}

	void IntroEnter()
	{
		StartCoroutine(DoIntro());
	}

	void TravelingEnter()
	{
		// Turning to the default heading and walking run side by side.
		StartCoroutine(FaceTargetAsync(null));
		StartCoroutine(DoWalk());
	}

	void TravelingExit()
	{
		StartCoroutine(DoIdle());
	}

	void MonsterActionExit()
	{
		// Restores normal speed after the monster's action, leaving a time scale of 0 untouched.
		if(Time.timeScale > 0) Time.timeScale = 1f;
	}

	void EnemyActionExit()
	{
		if (Time.timeScale > 0) Time.timeScale = 1f;
	}
	#endregion
	#endregion
}
