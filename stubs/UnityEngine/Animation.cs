// Stand-in for UnityEngine's legacy animation: Animation, AnimationState, AnimationClip, AnimationEvent.
// Clips are blank; a state's time runs by Time.deltaTime * speed, and clip events are sent as messages.
// Layout form of the clips: `.clips = Name [length] [loop] [Function@time[:param]] ..., Name2 ...` (first is the default clip; length defaults to 1 s).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	/// <summary>Components the frame loop ticks once a frame after Update.</summary>
	internal interface IFrameTick { void FrameTick(); }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 } // one layer here, so both stop every other state
	public enum QueueMode { PlayNow = 2 } // CrossFadeQueued starts at once

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName, stringParameter;
	}

	public sealed class AnimationClip : Object
	{
		public float length = 1f;
		internal bool loop;
		internal readonly List<AnimationEvent> evs = new List<AnimationEvent>();
	}

	public sealed class AnimationState : TrackedReference
	{
		internal Animation owner;
		public string name;
		public AnimationClip clip;
		public float time, speed = 1f;
		public bool enabled;
		public float length => clip.length;
		public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }

		internal void Advance(float dt)
		{
			float from = time, to = time + dt * speed;
			if (to <= from || length <= 0) { time = to; return; }
			if (to < length) { time = to; Fire(from, to); return; }
			Fire(from, length);
			if (clip.loop) { time = to % length; Fire(-1f, time); }
			else { time = 0; enabled = false; }
		}
		void Fire(float from, float to)
		{
			foreach (AnimationEvent e in clip.evs.ToArray())
				if (e.time > from && e.time <= to || e.time == 0 && from == 0)
					owner.gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
		}
	}

	public sealed class Animation : Behaviour, IFrameTick
	{
		[SerializeField] string clips;
		[NonSerialized] List<AnimationState> _states;
		[NonSerialized] AnimationClip _clip;

		List<AnimationState> States
		{
			get
			{
				if (_states != null) return _states;
				_states = new List<AnimationState>();
				foreach (string spec in (clips ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
				{
					string[] p = spec.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					AnimationClip c = new AnimationClip { name = p[0] };
					foreach (string tok in p.Skip(1))
					{
						int at = tok.IndexOf('@');
						if (tok == "loop") c.loop = true;
						else if (at < 0) c.length = F(tok);
						else
						{
							string[] tp = tok.Substring(at + 1).Split(':');
							c.evs.Add(new AnimationEvent { functionName = tok.Substring(0, at), time = F(tp[0]), stringParameter = tp.Length > 1 ? tp[1] : null });
						}
					}
					_clip ??= c;
					AddClip(c, c.name);
				}
				return _states;
			}
		}
		static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		public AnimationClip clip { get { _ = States; return _clip; } set { _ = States; _clip = value; } }
		public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);
		public bool IsPlaying(string name) => this[name]?.enabled == true;

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) return;
			AnimationState s = this[newName];
			if (s == null) States.Add(s = new AnimationState { owner = this, name = newName });
			s.clip = clip;
		}
		public AnimationClip GetClip(string name) => this[name]?.clip;

		public bool Play() => clip != null && Play(clip.name);
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in States) if (o != s) { o.enabled = false; o.time = 0; }
			s.enabled = true;
			return true;
		}
		/// <summary>
		/// The fadeLength is ignored and the switch happens at once, unlike Unity, which blends the
		/// two states over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
		/// <summary>
		/// This rewinds and plays the named state itself and returns it, or null if there is none,
		/// unlike Unity, which queues and returns a new duplicate of the state.
		/// </summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s != null) { s.time = 0; Play(animation, mode); }
			return s;
		}
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
		public void Rewind() { foreach (AnimationState s in States) s.time = 0; }

		void IFrameTick.FrameTick()
		{
			foreach (AnimationState s in States.ToArray()) if (s.enabled) s.Advance(Time.deltaTime);
		}
	}
}
