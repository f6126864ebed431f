// Stand-in for UnityEngine's audio clips and sources: nothing sounds.
namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour { }
}
