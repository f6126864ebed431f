/*
 * Builds a group of up to three enemies from an EnemySpawnInfo (optionally inside a loaded
 * vignette) and then runs their combat with the player: HUD binding, enemy turns, damage, kills,
 * scoring and the end of the wave. SpawnEnemies fills _initialEnemies and allocates the hit
 * counters, and ResetEnemies copies those into the live _enemies array, so both must run in that
 * order before EnterCombat, AttackAsync or DamageAsync. Slot index i is shared across _enemies,
 * NpcControl.GroupIndex, the vignette attach points and GameSystem's NPCHuds. A kill nulls its
 * live slot, and most queries treat a null slot as gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyGroup : MonoBehaviour
{
    public static int NUM_ENEMIES_PER_GROUP = 3;                    // total number of each enemy type to use per group
    private const float _lightReactThreshold = 10.0f;               // damage at or below which player doesn't hunker death
    /// <summary>
    /// Used only when no vignette was loaded; entry i is the local spot for the enemy spawned from
    /// prefab index i.
    /// </summary>
    private static Vector3[] LOCAL_ENEMY_POSITIONS = new Vector3[]  // default positions for each NPC location
    { 
        new Vector3(00.0f, 0.0f, 0.0f),
        new Vector3(10.0f, 20.0f, 40.0f),
        new Vector3(10.0f, 20.0f, -40.0f)
    };

    bool _inCombat;                                                 // if we're currently fighting in this group
    int _initialEnemyCount;                                         // enemy count at start of battle

    /// <summary>
    /// Filled only by ResetEnemies from _initialEnemies; DamageAsync sets a slot to null once its
    /// enemy has died and finished animating.
    /// </summary>
    NpcControl[] _enemies = new NpcControl[NUM_ENEMIES_PER_GROUP];  // current NPCs in this group - may have dead ones
    NpcControl[] _initialEnemies = new NpcControl[NUM_ENEMIES_PER_GROUP]; // original spawned enemies at start of combat
    /// <summary>
    /// Allocated in SpawnEnemies and zeroed per slot by ResetEnemies; only hits on the current
    /// target count, and the count scales that enemy's death score.
    /// </summary>
    int[] _enemyHitCounter;                                         // number of times each enemy in the group has been attacked
    VignetteControl _vignette;                                      // the vignette for this combat grouping
    EnemySpawnInfo _spawnInfo;                                      // the spawn info used to create this group
    int _playerReactIndex;                                          // index for which monster death reaction the player should use

    public bool InCombat { get { return _inCombat; } }
    public NpcControl[] InitialEnemies { get { return _initialEnemies; } }
    public VignetteControl Vignette { get { return _vignette; } }
    public EnemySpawnInfo SpawnInfo { get { return _spawnInfo; } }
    public int PlayerReactIndex { get { return _playerReactIndex; } }

    // Use this for initialization
    void Start()
    {
        // Only slots that spawned an enemy count, so GetRemainingHealthPercent divides by the
        // enemies that exist, not by NUM_ENEMIES_PER_GROUP.
        _initialEnemyCount = 0;

        for (int i=0; i<_initialEnemies.Length; i++)
        {
            if (_initialEnemies[i])
            {
                _initialEnemyCount++;
            }
        }
    }

    public void EnterCombat()
    {
        // don't and trigger combat if there are no enemies in the group
        if (GetEnemiesRemaining() > 0)
        {
            _inCombat = true;

            for (int i = 0; i < NUM_ENEMIES_PER_GROUP; i++)
            {
                // HUD i always belongs to enemy slot i, so HUDs for empty slots or slots without a
                // vignette attach point are hidden rather than left showing stale data.
                NPCHud enemyHud = GameSystem.Inst.NPCHuds[i];

                if (_enemies[i] && i < _vignette.EnemyAttach.Length && _vignette.EnemyAttach[i])
                {
                    enemyHud.Init(_vignette.HealthAttach[i].transform,
                                  _enemies[i].AttackCountdown,
                                  _enemies[i].Rank);
                }
                else
                {
                    enemyHud.Hide();
                }
            }

            // The first live slot becomes the target, and its HUD is selected while the others are
            // deselected.
            GameSystem.Inst.TargetEnemy = GetDefaultTarget();
            ShowEnemyHealthBar(GameSystem.Inst.TargetEnemy);
            GameBoard.Inst.SetMatchTypeToDamage();
        }
    }

    /// <summary>
    /// Prefab names map to Resources paths: a name containing "monster_" in any case, such as
    /// "Monster_A", loads from "Prefabs/Monsters/", and any other name loads from
    /// "Prefabs/Enemies/". An empty name or "none" leaves that slot null.
    /// </summary>
    public void SpawnEnemies(EnemySpawnInfo spawn_info)
    {
        // make the vignette
        if (spawn_info.VignettePrefab != string.Empty)
        {
            System.String vignettePath = "Prefabs/Vignettes/" + spawn_info.VignettePrefab;

            // The vignette must exist before the enemies are placed, because each enemy takes its
            // local position and rotation from EnemyAttach at its own index.
            _vignette = ((GameObject)Instantiate(Resources.Load(vignettePath))).GetComponent<VignetteControl>();
            _vignette.transform.parent = gameObject.transform;
            _vignette.ParentGroup = this;
        }

        // make the enemies, attach them to the vignette
        for (int i = 0; i < spawn_info.EnemyPrefabs.Length; i++)
        {
            if (spawn_info.EnemyPrefabs[i] == string.Empty || spawn_info.EnemyPrefabs[i] == "none")
            {
                continue;
            }
            
            bool isMonster = spawn_info.EnemyPrefabs[i].ToLower().Contains("monster_");
            System.String enemyPath = "Prefabs/" + (isMonster ? "Monsters/" : "Enemies/") + spawn_info.EnemyPrefabs[i];
            GameObject newEnemyObject = (GameObject)Instantiate(Resources.Load(enemyPath));
            // Each prefab index is also its slot, attach point and HUD index, so a skipped index
            // leaves a gap instead of shifting later enemies down.
            _initialEnemies[i] = newEnemyObject.GetComponent<NpcControl>();
           
            if (isMonster)
            {
                _initialEnemies[i].PlayBossEscapeAnim = spawn_info.BossEscape;
                _initialEnemies[i].SelectedAttackPattern = spawn_info.AttackPattern;
               
            }

            // set the local spawn position for this enemy
            if (_vignette)
            {
               _initialEnemies[i].gameObject.transform.localPosition = _vignette.EnemyAttach[i].transform.localPosition;
               _initialEnemies[i].gameObject.transform.localRotation = _vignette.EnemyAttach[i].transform.localRotation;
            }
            else
            {
               _initialEnemies[i].gameObject.transform.localPosition = LOCAL_ENEMY_POSITIONS[i];
            }

            // The parent, ParentGroup and GroupIndex are set here; DamageAsync later uses
            // GroupIndex to hide the right HUD and clear the right slot.
            _initialEnemies[i].gameObject.transform.parent = gameObject.transform;
            _initialEnemies[i].ParentGroup = this;
            _initialEnemies[i].GroupIndex = i;

            if (isMonster)
            {
                // Monster prefabs may carry a PcControl, which is turned off so that only
                // NpcControl drives them as enemies.
                PcControl enemyPcControl = _initialEnemies[i].GetComponent<PcControl>();
                if (enemyPcControl)
                {
                    enemyPcControl.enabled = false;
                }

                // Monsters get an extra 270-degree turn about local Y on top of the attach
                // rotation.
                Vector3 eul = _initialEnemies[i].gameObject.transform.localEulerAngles;
                eul.y += 270.0f;
                _initialEnemies[i].gameObject.transform.localEulerAngles = eul;
            }
        }

        // Hit counters are sized to NUM_ENEMIES_PER_GROUP, not to the number of prefabs, so
        // DamageAsync and ResetEnemies can index every slot.
        _enemyHitCounter = new int[NUM_ENEMIES_PER_GROUP];

        // keep the spawn info that was used to make this so if we repeat the debug the same pattern is used
        _spawnInfo = spawn_info;
    }

    public void ResetVignette()
    {
        _vignette.ResetObject();
    }

    /// <summary>
    /// Restores every slot from the spawned set, so enemies killed earlier come back and their hit
    /// counts restart at zero. SpawnEnemies must have run first, since it allocates
    /// _enemyHitCounter.
    /// </summary>
    public void ResetEnemies()
    {
        for (int i = 0; i < NUM_ENEMIES_PER_GROUP; i++)
        {
            _enemies[i] = _initialEnemies[i];
            _enemyHitCounter[i] = 0;
        }

        foreach (NpcControl enemy in _enemies)
        {
            if (enemy)
            {
                enemy.ResetObject();
            }
        }
    }

    public void HideEnemies()
    {
        foreach (NpcControl enemy in _enemies)
        {
            if (enemy)
            {
                enemy.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts each enemy's intro without waiting for it to finish, spacing starts 0.2 s apart;
    /// empty slots still take their 0.2 s, so slot timing stays fixed.
    /// </summary>
    public IEnumerator IntroAsync()
    {
        for (int i = 0; i < _enemies.Length; i++)
        {
            if (_enemies[i])
            {
                StartCoroutine(_enemies[i].DoIntro());
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// The result is stored as PlayerReactIndex. A boss reads the digit at the end of its next
    /// attack name minus one, so a name ending in "2" gives 1. Otherwise, two or more live enemies
    /// give 2. A single enemy gives 1 if its next attack deals more than 10 damage and 0 if it
    /// deals 10 or less: for example 12 gives 1 and 10 gives 0.
    /// </summary>
    int CalculatePlayerReactIndex()
    {
        int playerReactIndex = 0;

        if (Vignette.VignetteType == Defines.VignetteTypes.Boss)
        {
           // boss uses attack name to determine react bass on number at end of attack name
           playerReactIndex = (int)char.GetNumericValue(_enemies[0].NextAttackName[_enemies[0].NextAttackName.Length - 1]) - 1;
        }
        else
        {
           // default react to light, and see if we should only use light
           if (GetEnemiesRemaining() > 1)
           {
              // only light react if we have more than 1 enemy
              playerReactIndex = 2;
           }
           else
           {
              for(int i=0; i<_enemies.Length; i++)
              {
                 if (_enemies[i] && _enemies[i].NextAttackDamage > _lightReactThreshold)
                 {
                    playerReactIndex = 1;
                 }
              }
           }
        }

        return playerReactIndex;
    }

    /// <summary>
    /// Enemies take their turns one after another, each TakeTurn finishing before the next begins.
    /// The turns are skipped unless the board is in combat and the last monster action was neither
    /// ActivatePower nor FreeMove. The cleanup below always runs, including EndDimTiles, the
    /// animation wait and the flag resets.
    /// </summary>
    public IEnumerator AttackAsync()
    {
        //do not run in the tutorial
        if ((GameBoard.Inst.MatchState == GameBoard.MatchingState.InCombat) &&
            (CombatSystem.Inst.LastMonsterAction!=Defines.TileTypes.ActivatePower) &&
            (CombatSystem.Inst.LastMonsterAction!=Defines.TileTypes.FreeMove))
        {
            // lock out action until all enemies in the group are done
            // running their animations and attacks
            _playerReactIndex = CalculatePlayerReactIndex();

            for (int i = 0; i < _enemies.Length; i++)
            {
                if (_enemies[i])
                {
                    yield return StartCoroutine(_enemies[i].TakeTurn());
                }
            }
        }

        GameBoard.Inst.EndDimTiles();

        // Polls once per frame until no live enemy has LockAnimation set, so retargeting and
        // clearing IsAttacking wait for every enemy animation to finish.
        bool animating = true;
        while (animating)
        {
            animating = false;
            for (int i = 0; i < _enemies.Length; i++)
            {
                if (_enemies[i] && _enemies[i].LockAnimation)
                {
                    animating = true;
                }
            }
            yield return null;
        }

        // If the current target died during the enemy turns, the first remaining live enemy
        // becomes the new target.
        if (GameSystem.Inst.TargetEnemy.HealthPercent <= 0.0f)
        {
            GameSystem.Inst.TargetEnemy = GetDefaultTarget();
            ShowEnemyHealthBar(GameSystem.Inst.TargetEnemy);
        }

        // IsReacting is cleared only when the player character is not mid-animation; IsAttacking
        // is cleared regardless.
        if (!GameSystem.Inst.pcControl.LockAnimation)
        {
            CombatSystem.Inst.IsReacting = false;
        }
        

        CombatSystem.Inst.IsAttacking = false;
    }

    /// <summary>
    /// The current target takes mainDamage and has its hit counter raised. Every other live enemy
    /// takes splashDamage only when it is positive, and is skipped when it is zero. A stun is
    /// rolled for each hit enemy and is applied only if that enemy survives; for the target the
    /// roll also needs mainDamage &gt; 0. Killed enemies have their HUD hidden, award score, and
    /// are queued so their slots can be cleared after their death animations.
    /// </summary>
    public IEnumerator DamageAsync(Defines.AttackTypes attackType, int mainDamage, int splashDamage)
    {
        bool killedOne = false;
        NpcControl target = GameSystem.Inst.TargetEnemy;
        List<NpcControl> lockEnemyAnimations = new List<NpcControl>();
        for (int i = 0; i < NUM_ENEMIES_PER_GROUP; i++)
        {
            NpcControl enemy = _enemies[i];
            if (enemy == null) continue;

            bool stun = false;
            if (enemy == target)
            {
                stun = PlayerProfile.Inst.DetermineMonsterStunEnemies() && mainDamage > 0;
                enemy.Damage(mainDamage, attackType);
                _enemyHitCounter[i]++;
            }
            else if (splashDamage > 0)
            {
                stun = PlayerProfile.Inst.DetermineMonsterStunEnemies();
                enemy.Damage(splashDamage, attackType);
            }
            else continue;

            if (enemy.HitPoints <= 0.0f)
            {
                killedOne = true;

                // hide the hud for this one
                GameSystem.Inst.NPCHuds[enemy.GroupIndex].Hide();
                lockEnemyAnimations.Add(enemy);

                // Score is ScoreOnDeath times a multiplier chosen by how many times this slot was
                // hit as the target.
                GameMgr.Inst.AddScore((int)(enemy.ScoreOnDeath * PlayerProfile.Inst.GetEnemyScoreMult(_enemyHitCounter[i])), Defines.ScoreType.Points);
            }
            else if (stun)
            {
                enemy.Stun(1);
            }
        }

        // Frenzy is set on or off on every typed attack, depending on whether this hit killed
        // anything.
        if (attackType != Defines.AttackTypes.None)
        {
            PlayerProfile.Inst.SetFrenzyActive(killedOne);
        }

        // The all-dead check runs before killed slots are nulled, so enemies that were just killed
        // count as dead here through HealthPercent.
        bool dead = true;
        for (int i = 0; i < _enemies.Length; i++)
        {
            if (_enemies[i] && _enemies[i].HealthPercent > 0.0f)
            {
                dead = false;
            }
        }

        // if everything is dead, kick off the completion anim for the vignette
        if (dead)
        {
            GameSystem.Inst.CompleteObjective(IsBossGroup());
            ObjectiveMgr.Inst.CheckObjectivesComplete();

            // lerp to normal combat camera view
            StartCoroutine(GameCamera.Inst.StartCombatExitCameraAnim());
        }

        // Each killed enemy keeps its slot until both its own animation and the vignette's
        // animation are unlocked, one enemy after another. Only then is its slot nulled, so
        // GetEnemiesRemaining drops after the animations end.
        _vignette.Damage();

        foreach(NpcControl enemy in lockEnemyAnimations)
        {
            while (enemy.LockAnimation || _vignette.LockAnimation)
            {
                yield return null;
            }
            _enemies[enemy.GroupIndex] = null;
        }

        // if there are no enemies left in the group, show rewards and end combat
        if (GetEnemiesRemaining() == 0)
        {
            // Combat ends only once every slot has been cleared. The vignette's health attach
            // points are then hidden and one wave is added to the score.
            _inCombat = false;

            for (int i=0; i<_vignette.HealthAttach.Length; i++)
            {
                _vignette.HealthAttach[i].SetActive(false);
            }

            GameMgr.Inst.AddScore(1, Defines.ScoreType.Waves);
        }

        // lock animations on target so we have time to react to damage
        while (GameSystem.Inst.TargetEnemy.LockAnimation)
        {
            yield return null;
        }

        // Reached only after TargetEnemy's LockAnimation has been waited out, so the player's
        // reaction to the damage is not cut short.
        CombatSystem.Inst.IsReacting = false;
    }

    /// <summary>
    /// Applies the same stun duration to every live slot, with no chance roll, unlike the per-hit
    /// stun in DamageAsync.
    /// </summary>
    public void StunAllEnemies(int duration)
    {
        for (int i = 0; i < NUM_ENEMIES_PER_GROUP; i++)
        {
            NpcControl enemy = _enemies[i];
            if (enemy == null) continue;

            enemy.Stun(duration);
        }
    }

    /// <summary>
    /// Destroys each live enemy and hides its HUD, but leaves the slot references in _enemies as
    /// they are.
    /// </summary>
    public void DestroyAllEnemies()
    {
        for (int i = 0; i < NUM_ENEMIES_PER_GROUP; i++)
        {
            NpcControl enemy = _enemies[i];
            if (enemy == null) continue;

            enemy.DestroyImmediately();
            GameSystem.Inst.NPCHuds[enemy.GroupIndex].Hide();
        }
    }

    /// <summary>
    /// Passing null, or an enemy not in this group, deselects every live HUD and does not turn the
    /// player.
    /// </summary>
    public void ShowEnemyHealthBar(NpcControl enemy)
    {
        for (int i = 0; i < NUM_ENEMIES_PER_GROUP; i++)
        {
            if (_enemies[i] == null) continue;
            NPCHud enemyHud = GameSystem.Inst.NPCHuds[i];

            if (enemy == _enemies[i])
            {
                StartCoroutine(GameSystem.Inst.pcControl.FaceTargetAsync(enemy));
                enemyHud.OnSelected(enemy.PerformAttacks);
            }
            else
            {
                enemyHud.OnDeselected();
            }
        }
    }

    /// <summary>
    /// Returns the lowest-index live slot, or null when every slot is empty.
    /// </summary>
    public NpcControl GetDefaultTarget()
    {
        for (int i = 0; i < _enemies.Length; i++)
        {
            // just return the first valid enemy
            if (_enemies[i])
            {
                return _enemies[i];
            }
        }

        return null;
    }

    public int GetEnemiesRemaining()
    {
        int remainingEnemies = 0;

        for (int i = 0; i < _enemies.Length; i++)
        {
            if (_enemies[i])
            {
                remainingEnemies++;
            }
        }

        return remainingEnemies;
    }

    /// <summary>
    /// Sums the health of the enemies still in slots and divides by the count at Start, so killed
    /// and cleared enemies count as zero: with 3 initial enemies at 0.5, 1.0 and none, the result
    /// is 1.5 / 3 = 0.5. If the count was 0, the result is 0.
    /// </summary>
    public float GetRemainingHealthPercent()
    {
        float remainingHealthPercent = 0.0f;

        for (int i = 0; i < _enemies.Length; i++)
        {
            if (_enemies[i])
            {
                remainingHealthPercent += _enemies[i].HealthPercent;
            }
        }

        return _initialEnemyCount > 0 ? remainingHealthPercent / _initialEnemyCount : 0.0f;
    }

    /// <summary>
    /// Unlike GetEnemiesRemaining, a slot that still holds an enemy at zero health counts as
    /// destroyed here.
    /// </summary>
    public bool AllEnemiesDestroyed()
    {
        foreach (NpcControl enemy in _enemies)
        {
            if (enemy != null && enemy.HealthPercent > 0.0f)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Shows the predicted hit on the current target and the predicted splash on every other live
    /// enemy.
    /// </summary>
    public void OnPredictedDamageChanged(int predictedDamage, int predictedSplash)
    {
        foreach (NpcControl enemy in _enemies)
        {
            if (enemy != null)
            {
                if (enemy == GameSystem.Inst.TargetEnemy)
                {
                    enemy.ThreatenDamage(predictedDamage);
                }
                else
                {
                    enemy.ThreatenDamage(predictedSplash);
                }
            }
        }
    }

    public void SetupVigneteCameraOverrides(string inCam, string outCam)
    {
        _vignette.CombatInCameraOverride = inCam;
        _vignette.CombatOutCameraOverride = outCam;
    }

    /// <summary>
    /// Checks only slot 0's object name for the case-sensitive text "Monster".
    /// </summary>
    public bool IsBossGroup()
    {
        return _enemies[0] != null && _enemies[0].name.Contains("Monster");
    }

    /// <summary>
    /// Requires GameSystem's closest group to have exactly one live enemy, then compares this
    /// group's first live enemy's hit points against MonsterBreathDamage, using a strict less-than.
    /// </summary>
    public bool CanBeDefeatedByNuke()
    {
        if (GameSystem.Inst.ClosestEnemyGroup.GetEnemiesRemaining() != 1)
        {
            return false;
        }

        foreach (NpcControl enemy in _enemies)
        {
            if (enemy != null)
            {
                return enemy.HitPoints < PlayerProfile.Inst.MonsterBreathDamage;
            }
        }

        return false;
    }
}
