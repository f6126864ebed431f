/*
 * Controls one combat vignette on the player's path. Each frame it checks the player's distance to
 * trigger, once per reset, the enemy group's intro and the combat camera entry. After its group is
 * destroyed, it marks itself walked through and runs the exit routine. ResetObject clears both
 * one-shot flags.
 */
using UnityEngine;

public class VignetteControl : DestructibleObject
{
	[SerializeField]
	private float _enemyIntroDist = 120f;
    [SerializeField]
    private float _cameraInDist = 60f;
    [SerializeField]
    private GameObject[] _enemyAttach;
    [SerializeField]
    private GameObject[] _healthAttach;
    [SerializeField]
    private Defines.VignetteTypes _vignetteType;
    [SerializeField]
    string _combatInCameraOverride, _combatOutCameraOverride;
    [SerializeField]
    float _walkDelay;

    private bool _enemyIntroDone;
    private bool _cameraInDone;

    private float _enterDist = 120f;
    private float _exitDist = 115f;

    public GameObject[] EnemyAttach
    {
        get { return _enemyAttach; }
    }
    public GameObject[] HealthAttach
    {
        get { return _healthAttach; }
    }
    public Defines.VignetteTypes VignetteType
    {
        get { return _vignetteType; }
    }
    public string CombatInCameraOverride
    {
        get { return _combatInCameraOverride; }
        set { _combatInCameraOverride = value; }
    }
    public string CombatOutCameraOverride
    {
        get { return _combatOutCameraOverride; }
        set { _combatOutCameraOverride = value; }
    }
    public float WalkDelay
    {
        get {return _walkDelay;}
    }
    public override void ResetObject()
    {
        _enemyIntroDone = false;
        _cameraInDone = false;

        base.ResetObject();
    }

    private void Update()
    {
        // enemy spawning
		if(!GameMgr.Inst.LevelEnd && !GameCamera.Inst.LeavingCombat && GameSystem.Inst.ClosestEnemyGroup != null && GameSystem.Inst.ClosestEnemyGroup.Vignette == this)
		{
			float myDist = Vector3.Distance(GameSystem.Inst.pcControl.transform.position, transform.position);
			// With default values, the intro fires within 120 + 120 = 240 units and the camera
			// within 60 + 120 = 180 units. The intro therefore usually starts before the camera
			// moves in.
			if(!_enemyIntroDone && myDist < _enemyIntroDist + _enterDist)
			{
				_enemyIntroDone = true;
                GameSystem.Inst.TargetEnemy = GameSystem.Inst.ClosestEnemyGroup.GetDefaultTarget();
                StartCoroutine(GameSystem.Inst.ClosestEnemyGroup.IntroAsync());
			}
            if (!_cameraInDone && myDist < _cameraInDist + _enterDist)
            {
                _cameraInDone = true;
                // During credits the camera moves directly instead of running the combat entry
                // coroutine.
                if (GameMgr.Inst.PlayingCredits)
                {
                    GameCamera.Inst.MoveCreditsCamera(_vignetteType);
                }
                else
                {
                    StartCoroutine(GameCamera.Inst.StartCombatEnterCameraAnim(_vignetteType));
                }
            }
		}
        // vignette exiting
        if (GameSystem.Inst.ClosestDestroyedEnemyGroup != null && GameSystem.Inst.ClosestDestroyedEnemyGroup.Vignette == this)
        {
			float myDist = Vector3.Distance(GameSystem.Inst.pcControl.transform.position, transform.position);
			// Setting the state before starting DoExitTile keeps the exit from starting again on
			// later frames. With defaults it triggers within 115 units.
			if(_damageState != Defines.DamageStates.WalkedThrough && myDist < _exitDist)
			{
                _damageState = Defines.DamageStates.WalkedThrough;
                StartCoroutine(DoExitTile());
			}
        }
    }

    /// <summary>
    /// Maps the parent group's remaining health percentage onto this object's damage state.
    /// </summary>
    public void Damage()
    {
        SetDamageState(ParentGroup.GetRemainingHealthPercent(), false);
    }
}
