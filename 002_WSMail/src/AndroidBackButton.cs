/*
 * Turns an Escape press into a call of every registered callback, unless Chartboost's back
 * handling consumes the press or the notification dialog is open.
 */
using UnityEngine;

public class AndroidBackButton : MonoBehaviour
{
	public delegate void ButtonCallback();

	private static AndroidBackButton _inst;
	private ButtonCallback ButtonEvent;

	public static AndroidBackButton Inst
	{
		get
		{
			return _inst;
		}
	}

	void Awake()
	{
		_inst = this;
		DontDestroyOnLoad(this);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) &&
			!Chartboost.CBBinding.onBackPressed() &&
			!CommonScreensMgr.Inst.IsPanelActive("NotificationDialog"))
		{
			if (ButtonEvent != null)
			{
				ButtonEvent();
			}
		}
	}

	/// <summary>
	/// The Conditional attribute drops calls to these three methods unless UNITY_ANDROID is
	/// defined, so on other builds no callback registers and Escape does nothing.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_ANDROID")]
	public void ClearCallbacks() 
	{
		ButtonEvent = null;
	}

	[System.Diagnostics.Conditional("UNITY_ANDROID")]
	public void RegisterCallback(ButtonCallback callback)
	{
		ButtonEvent += callback;
	}

	[System.Diagnostics.Conditional("UNITY_ANDROID")]
	public void UnregisterCallback(ButtonCallback callback)
	{
		ButtonEvent -= callback;
	}
}
