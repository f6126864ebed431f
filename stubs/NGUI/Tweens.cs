// Stand-in for the UI kit's tweeners and event delegates: values move over the frames, then the finish calls run.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();
	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public bool Execute()
	{
		if (mCallback != null) { mCallback(); return true; }
		if (!mTarget || string.IsNullOrEmpty(mMethodName)) return false;
		MethodInfo m = mTarget.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		m?.Invoke(mTarget, null);
		return m != null;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list != null) foreach (EventDelegate d in list.ToArray()) d.Execute();
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		EventDelegate d = list.Find(e => e.mCallback == callback);
		if (d == null) list.Add(d = new EventDelegate(callback));
		return d;
	}
}

public abstract class UITweener : MonoBehaviour
{
	/// <summary>
	/// NGUI's UITweener also has a PingPong style; this stub knows only Once and Loop.
	/// </summary>
	public enum Style { Once, Loop }
	public Style style = Style.Once;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mFactor, mDir = 1f, mLast;

	public float tweenFactor => mFactor;

	void OnEnable() { mLast = Time.realtimeSinceStartup; }

	// Tweens run on real time, whatever the time scale.
	void Update()
	{
		float now = Time.realtimeSinceStartup, dt = now - mLast;
		mLast = now;
		mFactor += (duration > 0f ? dt / duration : 1f) * mDir;
		bool done = false;
		if (style == Style.Loop) mFactor -= Mathf.FloorToInt(mFactor);
		else if (mDir > 0f ? mFactor >= 1f : mFactor <= 0f) { mFactor = Mathf.Clamp01(mFactor); done = true; }
		Sample();
		if (!done) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
		if (eventReceiver && !string.IsNullOrEmpty(callWhenFinished)) eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	void Sample() { OnUpdate(animationCurve != null ? animationCurve.Evaluate(mFactor) : mFactor); }
	protected abstract void OnUpdate(float factor);

	public void Play(bool forward) { mDir = forward ? 1f : -1f; enabled = true; }
	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	// Back to the start of the current direction.
	public void Reset()
	{
		mFactor = mDir < 0f ? 1f : 0f;
		Sample();
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;
	protected override void OnUpdate(float f)
	{
		float a = from + (to - from) * f;
		UIWidget w = GetComponent<UIWidget>();
		UIPanel p = GetComponent<UIPanel>();
		if (w) w.alpha = a; else if (p) p.alpha = a;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;
	/// <summary>
	/// This stub colours only a UIWidget on the same object and reads white when there is none;
	/// NGUI's TweenColor can also drive a light or a renderer's material.
	/// </summary>
	public Color color
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w ? w.color : Color.white; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w) w.color = value; }
	}
	protected override void OnUpdate(float f) { color = Color.Lerp(from, to, f); }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	protected override void OnUpdate(float f) { transform.localScale = from + (to - from) * f; }
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	public Vector3 position { get { return transform.localPosition; } set { transform.localPosition = value; } }
	protected override void OnUpdate(float f) { position = from + (to - from) * f; }
}
