// Stand-in for UnityEngine.ParticleSystem: no particles; it plays for its duration (forever when looping) and keeps its values.
namespace UnityEngine
{
	public class ParticleSystem : Component, IFrameTick
	{
		[SerializeField] float m_Duration = 5f;
		[SerializeField] bool m_Loop = true;
		[System.NonSerialized] float playedFor = -1f;
		public float duration => m_Duration;
		public bool loop { get => m_Loop; set => m_Loop = value; }
		public Color startColor = Color.white;
		public bool isPlaying => playedFor >= 0f;
		public void Play() => playedFor = 0f;
		public void Stop() => playedFor = -1f;
		public void Clear() { }
		void IFrameTick.FrameTick()
		{
			if (isPlaying && (playedFor += Time.deltaTime) >= m_Duration && !m_Loop) Stop();
		}
	}
}
