using UnityEngine;
using System.Collections;

/// <summary>
/// An extension of a particle system that allows the user to set the color of the particles based on an index.
/// </summary>
public class UIEffectsColor : MonoBehaviour
{
    [SerializeField]
    private Color[] Colors = null;                      // The list of all the colors.

    [SerializeField]
    private ParticleSystem[] Exclude = null;            // The list of all particles to exclude.

    private ParticleSystem[] Particles = null;          // The list of all particles attached.

    public void Initialize()
    {
        // Must run before StartEffect, which reads Particles.
        Particles = GetComponentsInChildren<ParticleSystem>();

        // Excluded systems are set to null in place rather than removed, so later loops must skip
        // nulls.
        for(int x = 0; x < Particles.Length; x++)
        {
            foreach(ParticleSystem ex in Exclude)
            {
                if(ex == Particles[x])
                    Particles[x] = null;
            }
        }
    }

    /// <summary>
    /// Start the effect.
    /// </summary>
    /// <param name="colorIndex"> The color index. </param>
    public void StartEffect(int colorIndex = -1)
    {
        // An out-of-range index, including the default -1, leaves the colours unchanged but still
        // plays.
        if (colorIndex < Colors.Length && colorIndex >= 0)
        {
            foreach(ParticleSystem ps in Particles)
            {
                if(ps != null)
                    ps.startColor = Colors[colorIndex];
            }
        }

        this.particleSystem.Play();
    }

    public IEnumerator StartAndWaitEffect(int colorIndex = -1)
    {
        StartEffect(colorIndex);
        // Waits for the configured duration only, not for live particles to fade.
        yield return new WaitForSeconds(this.particleSystem.duration);
    }
}
