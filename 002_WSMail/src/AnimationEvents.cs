using UnityEngine;

/// <summary>
/// Receives the events of the animation clips on its object: AttackHit (the moment the monster's
/// attack lands) and the effects that run alongside an object's animations.
/// </summary>
public class AnimationEvents : MonoBehaviour
{
	// Particle systems that play for as long as the object stands.
	[SerializeField] private ParticleSystem[] _ongoingEffects = new ParticleSystem[0];

	public void AttackHit()
	{
		CombatSystem.Inst.StartCoroutine(CombatSystem.Inst.PlayerAttackEnd());
	}

	public void startOngoingEffects()
	{
		foreach (ParticleSystem ps in _ongoingEffects)
			ps.Play();
	}

	public void stopAllEffects()
	{
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
			ps.Stop();
	}
}
