// Stand-in for Holoville.HOTween: moves named float or Vector3 fields/properties of any object over scaled time.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public abstract class ABSTweenComponent
	{
		public bool isComplete { get; protected set; }
	}
}

namespace Holoville.HOTween
{
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseOutQuad, EaseOutQuart, EaseInCirc, EaseOutCirc }

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType ease = EaseType.EaseOutQuad;
		public TweenParms Prop(string p_propName, object p_endVal) { props.Add(new KeyValuePair<string, object>(p_propName, p_endVal)); return this; }
		public TweenParms Ease(EaseType p_easeType) { ease = p_easeType; return this; }
	}

	public class Tweener : ABSTweenComponent
	{
		class Prop { public FieldInfo f; public PropertyInfo p; public object from, to; }
		internal readonly object target;
		readonly float duration;
		readonly EaseType ease;
		readonly List<Prop> props = new List<Prop>();
		float elapsed;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target; this.duration = duration; ease = parms.ease;
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (KeyValuePair<string, object> kv in parms.props)
			{
				Prop p = new Prop { f = target.GetType().GetField(kv.Key, all), p = target.GetType().GetProperty(kv.Key, all) };
				if (p.f == null && p.p == null) throw new ArgumentException("HOTween: no field or property " + kv.Key + " on " + target);
				p.from = p.f != null ? p.f.GetValue(target) : p.p.GetValue(target);
				p.to = p.from is float ? Convert.ToSingle(kv.Value) : kv.Value;
				props.Add(p);
			}
		}

		static float Ease(EaseType e, float t)
		{
			switch (e)
			{
				case EaseType.EaseInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2);
				case EaseType.EaseInOutSine: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
				case EaseType.EaseOutQuad: return 1f - (1f - t) * (1f - t);
				case EaseType.EaseOutQuart: return 1f - (float)Math.Pow(1f - t, 4);
				case EaseType.EaseInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
				case EaseType.EaseOutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
				default: return t;
			}
		}

		internal void Step(float dt)
		{
			elapsed = Math.Min(elapsed + dt, duration);
			float e = Ease(ease, duration > 0f ? elapsed / duration : 1f);
			foreach (Prop p in props)
			{
				// Only float and Vector3 values are tweened in this stub: a field of any other
				// type fails this cast with an InvalidCastException, whereas HOTween itself also
				// tweens colours, quaternions and integers.
				object v = p.from is Vector3 a ? a + ((Vector3)p.to - a) * e : (object)((float)p.from + ((float)p.to - (float)p.from) * e);
				if (p.f != null) p.f.SetValue(target, v); else p.p.SetValue(target, v);
			}
			if (elapsed >= duration) isComplete = true;
		}

		public void Complete() { Step(duration); }
	}

	public static class HOTween
	{
		static HOTweenComponent driver;

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			if (!driver)
			{
				GameObject g = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(g);
				driver = g.AddComponent<HOTweenComponent>();
			}
			Tweener t = new Tweener(p_target, p_duration, p_parms);
			driver.tweens.Add(t);
			return t;
		}
	}

	// Runs the live tweens each frame; a tween whose target is destroyed is dropped.
	class HOTweenComponent : MonoBehaviour
	{
		internal readonly List<Tweener> tweens = new List<Tweener>();

		void Update()
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (!t.isComplete && !(t.target is UnityEngine.Object o && !o)) t.Step(Time.deltaTime);
				if (t.isComplete || t.target is UnityEngine.Object u && !u) tweens.Remove(t);
			}
		}
	}
}
