using UnityEngine;
using System.Collections;

/// <summary>
/// Plays every particle system under this object, switching them on first.
/// </summary>
public class ForceParticleAnimator : MonoBehaviour
{
	public IEnumerator PlayFX()
	{
		gameObject.SetActive(true);
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.gameObject.SetActive(true);
			ps.Play();
		}
		yield break;
	}
}
