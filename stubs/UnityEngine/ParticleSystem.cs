// Stand-in for UnityEngine.ParticleSystem: no particles; it plays (looping) until stopped and keeps its values.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[SerializeField] float m_Duration = 5f;
		public float duration => m_Duration;
		public Color startColor = Color.white;
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void Clear() { }
	}
}
