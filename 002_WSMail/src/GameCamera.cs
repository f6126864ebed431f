/*
 * Drives the gameplay camera through its Animation component, picking and cross-fading clips for
 * the intro, entering and leaving combat, winning, losing and credits cuts. Each coroutine yields
 * for the clip's length, so callers can yield on it to wait for the shot to end. Entering combat
 * records the vignette type and, for Low, Mid and High, the chosen clip index; exiting reads both
 * to pick the matching out clip, so an exit should follow the enter it belongs to. While an exit
 * plays, the enter and win coroutines wait on the _leavingCombat flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameCamera : MonoBehaviour {
		
	const float CreditsCameraCutDelay = 9.0f;
	
	#region Members
		
	static GameCamera             _inst;
	[SerializeField] Camera       _mainCamera;
	
	[SerializeField] float        _animBlendTime   = 0.2f;
	[SerializeField] string       _introCameraAnim;
	/// <summary>
	/// Paired arrays: the out clip is taken at the same index as the chosen in clip, so each Out
	/// array needs at least as many entries as its In array.
	/// </summary>
	[SerializeField] string[]     _LowInCameraAnims, _LowOutCameraAnims;
	[SerializeField] string[]     _MidInCameraAnims, _MidOutCameraAnims;
	[SerializeField] string[]     _HighInCameraAnims, _HighOutCameraAnims;
    
	[SerializeField] List<string> _LowCreditsCameraAnims, _MidCreditsCameraAnims, _HighCreditsCameraAnims, _BuildingCreditsCameraAnims;
	[SerializeField] string       _BuildingInCameraAnim, _BuildingOutCameraAnim;
	[SerializeField] string       _BossInCameraAnim, _BossOutCameraAnim;
	
	[SerializeField] string       _winCameraAnim;
	[SerializeField] string       _loseCameraAnim;
	
	/// <summary>
	/// Index picked by the last Low, Mid or High enter, reused by SelectCombatOutCameraAnim to
	/// choose the paired out clip.
	/// </summary>
	int           _curVignetteCameraIndex   = 0;
	/// <summary>
	/// Set for the whole length of an exit clip; StartCombatEnterCameraAnim and StartWinCameraAnim
	/// poll it once per frame before starting.
	/// </summary>
	bool          _leavingCombat            = false;
	
	Defines.VignetteTypes _curVignetteCamera = Defines.VignetteTypes.None;
	
	/// <summary>
	/// -1 means no override; any value outside the selected In array's range also falls back to a
	/// random pick.
	/// </summary>
	int                  _cameraIndexOverride      = -1;
	/// <summary>
	/// Starts false, so the first credits cut shows a clip's last frame, the next its first, and so
	/// on alternately.
	/// </summary>
	bool                 _showFirstFrameInNextCutOfCreditsCam = false;
	
	#endregion
	
	#region Properties
	
	public static GameCamera Inst			{ get { return _inst; } }
	public Camera            MainCamera		{ get { return _mainCamera; } }
	
	public bool              LeavingCombat  { get { return _leavingCombat; } }
	
	public int               CameraIndexOverride { get { return _cameraIndexOverride; } set { _cameraIndexOverride = value; } }
	
	#endregion
	
	#region MonoBehaviour functions
	
	void Awake()
	{
		_inst = this;
	}
	
	#endregion
	
	#region Coroutines
	
	public IEnumerator StartIntroCameraAnim()
	{
		//Play cool camera start sequence
		if (animation[_introCameraAnim])
		{
			animation.CrossFade(_introCameraAnim, _animBlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[_introCameraAnim].length);
		}
	}
	
	/// <summary>
	/// Shows one frozen pose rather than playing the clip: speed 0 holds the frame chosen by
	/// normalizedTime, 1.0 for the end on the first call, 0.0 for the start on the second.
	/// </summary>
	public void MoveCreditsCamera( Defines.VignetteTypes vignette_type ) {
		
		string creditsCamAnim = SelectCreditsCameraAnim( vignette_type );
		AnimationState state = this.animation[creditsCamAnim];
		state.speed = 0.0f;
		
		if ( _showFirstFrameInNextCutOfCreditsCam ) {
			state.normalizedTime = 0.0f;
		} else {
			state.normalizedTime = 1.0f;
		}
		
		_showFirstFrameInNextCutOfCreditsCam = !_showFirstFrameInNextCutOfCreditsCam;
		
		this.animation.Play( creditsCamAnim );
	}
	
	/// <summary>
	/// Picks a random clip from the list for the tier; Boss, None and any other type yield an empty
	/// string.
	/// </summary>
	private string SelectCreditsCameraAnim( Defines.VignetteTypes vignette ) {
		
		switch ( vignette ) {
		case Defines.VignetteTypes.Low:
			return _LowCreditsCameraAnims.PickRandom<string>();
		case Defines.VignetteTypes.Mid:
			return _MidCreditsCameraAnims.PickRandom<string>();
		case Defines.VignetteTypes.High:
			return _HighCreditsCameraAnims.PickRandom<string>();
		case Defines.VignetteTypes.Building:
			return _BuildingCreditsCameraAnims.PickRandom<string>();
		default:
			return string.Empty;
		}
	}
	
	public IEnumerator StartCombatEnterCameraAnim(Defines.VignetteTypes vignette_type)
	{
		// Waits for any running exit clip to finish so the enter cross-fade does not cut it short.
		while(_leavingCombat)
			yield return null;
		
		//Play a combat start sequence
		string anim_name = SelectCombatInCameraAnim(vignette_type);
		
		// Recorded even when no clip is found, so the next exit still resolves its out clip from
		// this type.
		_curVignetteCamera = vignette_type;
		
		if(animation[anim_name])
		{
			animation.CrossFade(anim_name, _animBlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[anim_name].length);
		}
	}
	
	public IEnumerator StartCombatExitCameraAnim()
	{	
		// Raised first so that enter or win calls made while this runs block until the exit clip
		// has finished.
		_leavingCombat = true;
		
		string anim_name = SelectCombatOutCameraAnim();
		
		// Must stay after SelectCombatOutCameraAnim, which reads the type before it is cleared.
		_curVignetteCamera = Defines.VignetteTypes.None;
		
		if(animation[anim_name]) {
			animation.CrossFade(anim_name, _animBlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[anim_name].length);
		}

		_leavingCombat = false;
	}
	
	public IEnumerator StartWinCameraAnim()
	{
		while(_leavingCombat)
			yield return null;
		
		//Play a combat winning sequence
		StartCoroutine(GameSystem.Inst.pcControl.DoVictory());
		
		string anim_name = _winCameraAnim;
		if(animation[anim_name])
		{
			animation.CrossFade(anim_name, _animBlendTime, PlayMode.StopAll);
			yield return new WaitForSeconds(animation[anim_name].length);
		}
	}
	
	public IEnumerator StartLoseCameraAnim()
	{
		//Play a combat losing sequence
		string anim_name = _loseCameraAnim;
		if(animation[anim_name])
		{
			// Uses Play instead of CrossFade, so the lose clip starts with no blend from the
			// current shot.
			animation.Play(anim_name);
			yield return new WaitForSeconds(animation[anim_name].length);
		}
	}
	
	#endregion
	
	#region Utility Function
		
	/// <summary>
	/// Precedence: a non-empty override on the closest enemy group's vignette wins, then Boss, then
	/// Building, then a Low, Mid or High pick. With three Low clips, an override of 2 picks index
	/// 2, while an override of 5 falls back to Random.Range(0, 3), which returns 0, 1 or 2 because
	/// the upper bound is exclusive.
	/// </summary>
	private string SelectCombatInCameraAnim(Defines.VignetteTypes vignette_type)
	{
		if( GameSystem.Inst.ClosestEnemyGroup.Vignette.CombatInCameraOverride != string.Empty )
		{
			return GameSystem.Inst.ClosestEnemyGroup.Vignette.CombatInCameraOverride;
		}
		else if(vignette_type == Defines.VignetteTypes.Boss)
		{
			return _BossInCameraAnim;
		}
		else if(vignette_type == Defines.VignetteTypes.Building)
		{
			return _BuildingInCameraAnim;
		}
		else if(vignette_type == Defines.VignetteTypes.Low)
		{
			//Select the camera to use
			if(_cameraIndexOverride >= 0 && _cameraIndexOverride < _LowInCameraAnims.Length)
				_curVignetteCameraIndex = _cameraIndexOverride;
			else
				_curVignetteCameraIndex = Random.Range(0, _LowInCameraAnims.Length);
			
			return _LowInCameraAnims[_curVignetteCameraIndex];
		}
		else if(vignette_type == Defines.VignetteTypes.Mid)
		{
			//Select the camera to use
			if(_cameraIndexOverride >= 0 && _cameraIndexOverride < _MidInCameraAnims.Length)
				_curVignetteCameraIndex = _cameraIndexOverride;
			else
				_curVignetteCameraIndex = Random.Range(0, _MidInCameraAnims.Length);
			
			return _MidInCameraAnims[_curVignetteCameraIndex];
		}
		else if(vignette_type == Defines.VignetteTypes.High)
		{
			//Select the camera to use
			if(_cameraIndexOverride >= 0 && _cameraIndexOverride < _HighInCameraAnims.Length)
				_curVignetteCameraIndex = _cameraIndexOverride;
			else
				_curVignetteCameraIndex = Random.Range(0, _HighInCameraAnims.Length);
			
			return _HighInCameraAnims[_curVignetteCameraIndex];
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Reads the type and index stored by the last enter; after an exit has cleared the type to
	/// None, no override applies and an empty name comes back, so no clip plays.
	/// </summary>
	private string SelectCombatOutCameraAnim()
	{
		if( GameSystem.Inst.ClosestEnemyGroup.Vignette.CombatOutCameraOverride != string.Empty )
		{
			return GameSystem.Inst.ClosestEnemyGroup.Vignette.CombatOutCameraOverride;
		}
		else if(_curVignetteCamera == Defines.VignetteTypes.Boss)
		{
			return _BossOutCameraAnim;
		}
		else if(_curVignetteCamera == Defines.VignetteTypes.Building)
		{
			return _BuildingOutCameraAnim;
		}
		else if(_curVignetteCamera == Defines.VignetteTypes.Low)
		{
			return _LowOutCameraAnims[_curVignetteCameraIndex];
		}
		else if(_curVignetteCamera == Defines.VignetteTypes.Mid)
		{
			return _MidOutCameraAnims[_curVignetteCameraIndex];
		}
		else if(_curVignetteCamera == Defines.VignetteTypes.High)
		{
			return _HighOutCameraAnims[_curVignetteCameraIndex];
		}
		
		return string.Empty;
	}
	
	#endregion
}
