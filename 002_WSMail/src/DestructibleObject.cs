/*
 * Animates a destructible object through damage states driven by a health fraction. SetDamageState
 * maps the fraction to a state and starts a death, damage or react coroutine. These coroutines
 * play inspector-configured clips on the pristine mesh's legacy Animation component and hold
 * LockAnimation while some clips run. They also flicker light renderers by shifting texture
 * offsets and fall back to the idle clip. ResetObject restores the pristine look; DemolishTile
 * jumps to the end of the exit clip.
 */
using System.Collections;
using UnityEngine;

public class DestructibleObject : MonoBehaviour
{
    /// <summary>
    /// SetDamageState compares with strict greater-than, so exactly 0.67 counts as light damage and
    /// exactly 0.34 as heavy.
    /// </summary>
    const float _lightDamageThreshold = 0.67f; // light when we get here
    const float _heavyDamageThreshold = 0.34f; // heavy when we get here

    [SerializeField]
    GameObject _pristineMesh;
    public GameObject PristineMesh { get { return _pristineMesh; } }
    
    // Intro
    [SerializeField]
    Defines.AnimationInfo _introAnim;

    /// <summary>
    /// This is what is played when the object is created (the TILEs), and possibly at the end/start of an anim cycle
    /// </summary>
    [SerializeField] 
    Defines.AnimationInfo _idleAnim;
    
    /// <summary>
    /// GetReact picks the index; outside boss vignettes only element 0 is used.
    /// </summary>
    [SerializeField] 
    Defines.AnimationInfo[] _reactAnims;
    
    /// <summary>
    /// The transition clips are named by health ranges: DoDamage chooses among 100_to_67, 67_to_33
    /// and 100_to_33, and DoDeath among 100_to_0, 67_to_0 and 33_to_0.
    /// </summary>
    [SerializeField]
    Defines.AnimationInfo _anim_100_to_67;

    [SerializeField]
    Defines.AnimationInfo _anim_67_to_33;
    
    [SerializeField]
    Defines.AnimationInfo _anim_33_to_0;

    [SerializeField]
    Defines.AnimationInfo _anim_100_to_33;

    [SerializeField]
    Defines.AnimationInfo _anim_67_to_0;

    [SerializeField]
    Defines.AnimationInfo _anim_100_to_0;
    
    /// <summary>
    /// The exit clip is used in four places: as ResetObject's fallback when the intro name is
    /// empty, as the death clip when the boss escape flag is set, by DoExitTile, and by
    /// DemolishTile.
    /// </summary>
    [SerializeField]
    Defines.AnimationInfo _exitTileAnim;
    
    [SerializeField]
    bool _hideEnemiesOnExit; // turn off other objects (Dome) on exit-tile anim

    [SerializeField]
    Renderer[] _lightRenderers;
    /// <summary>
    /// ResetObject sets this true only when light renderers exist; FlickerLights clears it at heavy
    /// damage or worse.
    /// </summary>
    bool _lightsEnabled;

    const int _minFlickers = 3;
    const int _maxFlickers = 9;
    const float _minTimeBetweenFlickers = .02f;
    const float _maxTimeBetweenFlickers = .02f;

    protected Defines.DamageStates _damageState;

    /// <summary>
    /// Write-only from outside; when true, DoDeath plays the exit clip instead of a death clip.
    /// </summary>
    bool _playBossEscapeAnim;
    public bool PlayBossEscapeAnim { set { _playBossEscapeAnim = value; } }

    EnemyGroup _parentGroup;
    public EnemyGroup ParentGroup { get { return _parentGroup; } set { _parentGroup = value; } }
    
    /// <summary>
    /// True while a react, damage or final group death clip is playing.
    /// </summary>
    protected bool _lockAnimation;
    public bool LockAnimation { get { return _lockAnimation; } set { _lockAnimation = value; } }

    /// <summary>
    /// GetComponentsInChildren includes go itself, so the root renderer is toggled too.
    /// </summary>
    void EnableMeshRenderers(GameObject go, bool enable)
    {
        foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>())
        {
            mr.enabled = enable;
        }
    }

    public virtual void ResetObject()
    {
        // Restores the collider that DoDeath disables.
        if (_pristineMesh && _pristineMesh.collider)
        {
            _pristineMesh.collider.enabled = true;
        }

        // enable meshes
        EnableMeshRenderers(gameObject, true);

        // do tile intro
        if (_pristineMesh && _pristineMesh.animation)
        {
            // Uses the intro clip if it is named; otherwise falls back to the exit clip.
            string anim_name = _exitTileAnim.Name;
            if (_introAnim.Name != string.Empty)
            {
                anim_name = _introAnim.Name;
            }

            if (_pristineMesh.animation[anim_name])
            {
                // Time 0 with speed 0 freezes the clip on its first frame; DoIntro later sets
                // speed 1 to run it.
                _pristineMesh.animation[anim_name].time = 0;
                _pristineMesh.animation[anim_name].speed = 0;
                _pristineMesh.animation.Play(anim_name);
            }
			
			AnimationEvents ae = GetComponentInChildren<AnimationEvents>();
			if(ae != null)
			{
				ae.stopAllEffects();
				ae.startOngoingEffects();
			}
        }
        // Baseline for the next SetDamageState comparison.
        _damageState = Defines.DamageStates.Pristine;

        // turn off the lights
        _lightsEnabled = _lightRenderers.Length > 0;
        if (_lightsEnabled)
        {
			foreach (Renderer rndr in _lightRenderers)
            {
                // Offset zero is the unflickered frame; FlickerLights steps the x offset by 0.5
                // each flicker.
                rndr.material.SetTextureOffset("_MainTex", new Vector2(0, 0));
            }
        }
    }

    /// <summary>
    /// Sets the damage state according to the the health.
    /// </summary>
    /// <param name="health_percent"></param>
    /// <param name="disable_on_death">does it immediately clear the gameobject</param>
    protected void SetDamageState(float health_percent, bool disable_on_death)
    {
        // Kept both to detect a change and to choose which transition clip to play.
        Defines.DamageStates prev_state = _damageState;

        // set new state
        if (health_percent > _lightDamageThreshold)
        {
            _damageState = Defines.DamageStates.Pristine;
        }
        else if (health_percent > _heavyDamageThreshold)
        {
            _damageState = Defines.DamageStates.LightDamage;
        }
        else if (health_percent > 0.0f)
        {
            _damageState = Defines.DamageStates.HeavyDamage;
        }
        else if (_damageState == Defines.DamageStates.Destroyed)
        {
            _damageState = Defines.DamageStates.WalkedThrough;
        }
        else
        {
            _damageState = Defines.DamageStates.Destroyed;
        }

        // if changed
        if (_damageState != prev_state)
        {
            // For example, 0.5 coming from Pristine becomes LightDamage and starts DoDamage. Calls
            // at or below zero alternate the state between Destroyed and WalkedThrough, and each
            // change starts DoDeath again.
            if (health_percent <= 0)
            {
                StartCoroutine(DoDeath(prev_state, disable_on_death));
            }
            else if (_damageState != Defines.DamageStates.Pristine)
            {
                StartCoroutine(DoDamage(prev_state));
            }
            else
            {
                // Reached when health rises back above 0.67 from a damaged state.
                StartCoroutine(DoReact());
            }
        }
        else
        {
            // An unchanged state, such as 0.8 while already Pristine, only reacts.
            StartCoroutine(DoReact());
        }
    }

    IEnumerator FlickerLights()
    {
        if (!_lightsEnabled)
        {
            yield break;
        }

        // when heavily damaged turn off
        if (_damageState != Defines.DamageStates.Pristine 
            && _damageState != Defines.DamageStates.LightDamage)
        {
            _lightsEnabled = false;
        }

        // flicker the lights n times
        int num_flickers = Random.Range(_minFlickers, _maxFlickers);
        // Lights that stay on get an even count and lights going off get an odd one, so the final
        // x offset ends on a whole number or on a half. For example, rolling 5 with lights on
        // becomes 6 and ends at 3.0.
        if (_lightsEnabled && (num_flickers % 2) == 1) num_flickers++;
        else if (!_lightsEnabled && (num_flickers % 2) == 0) num_flickers++; // make sure we're in the correct state

        for (int i = 1; i < (num_flickers + 1); ++i)
        {
			foreach (Renderer rndr in _lightRenderers)
            {
                rndr.material.SetTextureOffset("_MainTex", new Vector2((float)i * 0.5f, 0));
            }
            // Each step waits between 0.02 and 0.3 seconds.
            yield return new WaitForSeconds(Random.Range(_minTimeBetweenFlickers, 0.3f));
        }
    }

    public IEnumerator DoIntro()
    {
        // anim forward
        if(_pristineMesh && _pristineMesh.animation && _pristineMesh.animation[_introAnim.Name])
        {
            // Speed 1 undoes the freeze set in ResetObject.
            _pristineMesh.animation[_introAnim.Name].speed = 1;
            _pristineMesh.animation.CrossFadeQueued(_introAnim.Name, _introAnim.BlendTime, QueueMode.PlayNow, PlayMode.StopSameLayer);
            yield return new WaitForSeconds(_pristineMesh.animation[_introAnim.Name].length - _introAnim.WaitTimeReduction);
        }
        
        // Idle is started separately, not awaited, so DoIntro finishes here.
        StartCoroutine(DoIdle());
    }

    public IEnumerator DoIdle()
    {
        // Only Destroyed suppresses idle; other states still loop back to it.
        if (_damageState == Defines.DamageStates.Destroyed) yield break;

        if (_pristineMesh && _pristineMesh.animation && _pristineMesh.animation[_idleAnim.Name])
        {
            _pristineMesh.animation.CrossFade(_idleAnim.Name, _idleAnim.BlendTime, PlayMode.StopSameLayer);
            yield return new WaitForSeconds(_pristineMesh.animation[_idleAnim.Name].length - _idleAnim.WaitTimeReduction);
        }
    }
    
    Defines.AnimationInfo GetReact()
    {
        int animationIndex = 0;

        if (_parentGroup.Vignette.VignetteType == Defines.VignetteTypes.Boss)
        {
            // On boss vignettes, the last character of the previous attack name is read as a
            // digit, minus one; a name ending in '3' selects index 2.
            animationIndex = (int)char.GetNumericValue(GameSystem.Inst.pcControl.PrevAttackName[GameSystem.Inst.pcControl.PrevAttackName.Length-1]) -1 ;
        }

        // Null when the array is too short; DoReact then skips the clip and goes straight to idle.
        return _reactAnims.Length > animationIndex ? _reactAnims[ animationIndex ] : null;
    }

    IEnumerator DoReact()
    {
        // animate
        StartCoroutine(FlickerLights());

        // different react based on the last attack
        Defines.AnimationInfo react_anim = GetReact();
        if (_pristineMesh && _pristineMesh.animation && react_anim != null && _pristineMesh.animation[react_anim.Name])
        {
            _lockAnimation = true;
            _pristineMesh.animation.CrossFade(react_anim.Name, react_anim.BlendTime, PlayMode.StopSameLayer);
            yield return new WaitForSeconds(_pristineMesh.animation[react_anim.Name].length - react_anim.WaitTimeReduction);
            _lockAnimation = false;
        }

        StartCoroutine(DoIdle());
    }

    IEnumerator DoDamage(Defines.DamageStates prev_state)
    {
        // animate
        StartCoroutine(FlickerLights());

        // Light damage always uses 100_to_67. Heavy damage uses 67_to_33 when coming from light,
        // otherwise 100_to_33.
        Defines.AnimationInfo damage_anim = _anim_100_to_67;
        if (_damageState == Defines.DamageStates.HeavyDamage)
        {
            if (prev_state == Defines.DamageStates.LightDamage)
            {
                damage_anim = _anim_67_to_33;
            }
            else
            {
                damage_anim = _anim_100_to_33;
            }
        }

        // if no anim, do react instead
        if (damage_anim.Name == string.Empty)
        {
            // An unnamed clip falls back to the react sequence and waits for it to finish.
            yield return StartCoroutine(DoReact());
        }
            // else play it
        else if (_pristineMesh && _pristineMesh.animation && _pristineMesh.animation[damage_anim.Name])
        {
            _lockAnimation = true;
            _pristineMesh.animation.CrossFade(damage_anim.Name, damage_anim.BlendTime, PlayMode.StopSameLayer);
            yield return new WaitForSeconds(_pristineMesh.animation[damage_anim.Name].length - damage_anim.WaitTimeReduction);
            _lockAnimation = false;
        }
    }

    protected virtual IEnumerator DoDeath(Defines.DamageStates prev_state, bool disable_on_death)
    {
        if (_pristineMesh.collider)
        {
            // ResetObject turns this back on.
            _pristineMesh.collider.enabled = false;
        }

        // animate
        StartCoroutine(FlickerLights());

        Defines.AnimationInfo death_anim = _anim_100_to_0;

        // special case -- on the last anim, 1 attack can kill the tile and skip the damaged anim
        if (_damageState == Defines.DamageStates.Destroyed)
        {
            // One hit from a damaged state may jump straight to death; a named 67_to_0 or 33_to_0
            // clip replaces 100_to_0.
            if (prev_state == Defines.DamageStates.LightDamage)
            {
                if (_anim_67_to_0.Name != string.Empty) death_anim = _anim_67_to_0;
            }
            else if (prev_state == Defines.DamageStates.HeavyDamage)
            {
                if (_anim_33_to_0.Name != string.Empty) death_anim = _anim_33_to_0;
            }
        }
        
        if (_playBossEscapeAnim)
        {
            death_anim = _exitTileAnim;
        }

        if (_pristineMesh && _pristineMesh.animation && _pristineMesh.animation[death_anim.Name])
        {
            // The lock is taken only when this death finishes the whole group.
            if (_parentGroup.AllEnemiesDestroyed())
            {
                _lockAnimation = true;
            }
            _pristineMesh.animation[death_anim.Name].speed = 1;
            _pristineMesh.animation.CrossFadeQueued(death_anim.Name, death_anim.BlendTime, QueueMode.PlayNow, PlayMode.StopSameLayer);
            yield return new WaitForSeconds(_pristineMesh.animation[death_anim.Name].length - death_anim.WaitTimeReduction);
            _lockAnimation = false;
        }

        // Together with the shortened wait above, this waits the full clip length before the
        // meshes are hidden.
        yield return new WaitForSeconds(death_anim.WaitTimeReduction);
        if (disable_on_death)
        {
            EnableMeshRenderers(gameObject, false);
        }
    }

    protected IEnumerator DoExitTile()
    {
        Defines.AnimationInfo exit_anim = _exitTileAnim;

        if (_pristineMesh && _pristineMesh.animation && _pristineMesh.animation[exit_anim.Name])
        {
            // When the flag is set, the group's initial enemies are hidden before the exit clip
            // starts.
            if (_hideEnemiesOnExit)
            {
                foreach (NpcControl enemy in _parentGroup.InitialEnemies)
                {
                    if (enemy)
                    {
                        EnableMeshRenderers(enemy.gameObject, false);
                    }
                }
            }
            _pristineMesh.animation[exit_anim.Name].speed = 1;
            _pristineMesh.animation.CrossFadeQueued(exit_anim.Name, exit_anim.BlendTime, QueueMode.PlayNow, PlayMode.StopSameLayer);
            yield return new WaitForSeconds(_pristineMesh.animation[exit_anim.Name].length - exit_anim.WaitTimeReduction);
        }
    }
    
    public void DemolishTile()
    {
        // The state is set directly, with no clip coroutine or light flicker.
        _damageState = Defines.DamageStates.WalkedThrough;
        
        Defines.AnimationInfo exit_anim = _exitTileAnim;
        if (_pristineMesh && _pristineMesh.animation && _pristineMesh.animation[exit_anim.Name])
        {
            _pristineMesh.animation.Play(exit_anim.Name);
            // Setting the time to the clip length after Play shows the final pose without visible
            // playback.
            _pristineMesh.animation[exit_anim.Name].time = _pristineMesh.animation[exit_anim.Name].length;
        }
    }
}
