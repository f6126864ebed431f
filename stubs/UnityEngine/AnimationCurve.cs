// Stand-in for UnityEngine.AnimationCurve and Keyframe: Hermite curve through keys, clamped at the ends.
namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[System.Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// This is a plain array, so writing one element changes the curve at once, unlike Unity,
		/// whose keys getter hands back a copy.
		/// </summary>
		public Keyframe[] keys;
		public AnimationCurve() : this(new Keyframe[0]) { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				Keyframe a = keys[i - 1], b = keys[i];
				if (time > b.time) continue;
				float d = b.time - a.time, t = d > 0 ? (time - a.time) / d : 1, t2 = t * t, t3 = t2 * t;
				return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * d + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * d;
			}
			return keys[keys.Length - 1].value;
		}
	}
}
