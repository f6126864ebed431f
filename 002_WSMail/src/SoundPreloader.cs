using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundPreloader : MonoBehaviour
{
    private const int LoadsPerYield = 5; // leave room for other tasks
    [SerializeField]
    private string[] PreloadEvents;

    public IEnumerator PreloadSounds()
    {
        for(int i=0; i<PreloadEvents.Length; i++)
        {
            // Yields before items 0, 5, 10 and so on, so the first sound waits a frame and at most
            // five Play calls run per frame.
            if (i % LoadsPerYield == 0)
                yield return null;  // wait a frame before loading the rest

            AudioController.Play(PreloadEvents[i]);
        }
    }
}
