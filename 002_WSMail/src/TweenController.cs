using UnityEngine;
using System.Collections;

/// <summary>
///		This class is used to activate and deactivate tweens on gameobjects.
/// </summary>
/// 
public class TweenController : MonoBehaviour
{
    public bool CycleAnimation = false;

    public bool StartOnRun = false;

    public bool RunAsCoroutine = false;

    [SerializeField] private UITweener[] tweens = null;

    public bool ResetTweensOnCompletion = true;

    private System.Action CallBack;

    private int numFinished = 0;

	/// <summary>
	/// Raises the awake event.
	/// </summary>
	private void Awake()
    {
        // Loop through all the tweens and set them disabled.
        foreach (UITweener tween in tweens)
        {
            // Set the callback event that notifies the tween controller when finished.

            tween.eventReceiver = gameObject;
            // Each tween calls this method by name when it finishes, so renaming CallWhenFinished
            // stops completion counting.
            tween.callWhenFinished = "CallWhenFinished";

            // Set the tween as disabled.

            tween.enabled = false;
        }
    }

    private void Start()
    {
        if (StartOnRun)
            ResetAndPlayAll(true);
    }

    /// <summary>
    /// Resets and plays all the tweens on the game object.
    /// </summary>
    /// <param name="forward"> When set to true, the tweens are played forwards.</param>
    public void ResetAndPlayAll(bool forward, System.Action callBack = null)
    {
        if(RunAsCoroutine)
        {
            StartCoroutine(ResetAndPlayAllCoroutine(forward, callBack));
            return;
        }

        // Resets every TweenController on this object, this one included, so no sibling keeps
        // running or holds half-played values.
        foreach( TweenController controller in GetComponents<TweenController>() )
        {
            controller.ResetAll();
        }
        
        CallBack = callBack;
        // Restarts the count so the callback fires once all tweens of this run have finished.
        numFinished = 0;

        // Loop through all the tweens and play them.
        foreach (UITweener tween in tweens)
        {
            tween.enabled = true;
            // Reset before Play so each tween starts from its beginning, not from where it
            // stopped.
            tween.Reset();
            tween.Play(forward);
        }
    }

    private IEnumerator ResetAndPlayAllCoroutine(bool forward, System.Action callBack = null)
    {
        foreach( TweenController controller in GetComponents<TweenController>() )
        {
            controller.ResetAll();
        }
        
        CallBack = callBack;
        numFinished = 0;

        // Loop through all the tweens and play them.
        foreach (UITweener tween in tweens)
        {
            tween.enabled = true;
            tween.Reset();
            tween.Play(forward);
        }
		
		// Everything runs before this single yield, so the tweens start in the same frame as a
		// direct call.
		yield return null;
    }

    /// <summary>
    /// Resets all the tweens on the game object.
    /// </summary>
    public void ResetAll()
    {
        // Loop through all the tweens and reset them.
        foreach (UITweener tween in tweens)
        {
            tween.enabled = false;
            tween.Reset();
        }
    }

    /// <summary>
    /// Gets the calculated duration of the longest tween. Used to determine panel transition times. 
    /// </summary>
    public float GetDuration()
    {
        float max = 0;

        foreach (UITweener tween in tweens)
        {
            // Only durations count, not start delays. Returns 0 when there are no tweens.
            if (tween.duration > max)
                max = tween.duration;
        }

        return max;
    }

    /// <summary>
    /// Calls when finished.
    /// </summary>
    public void CallWhenFinished()
    {
        numFinished++;

        // Fires only once every tween has reported back. When cycling, the restart sets CallBack
        // to null before the check below, so the callback is not invoked.
        if(numFinished == tweens.Length)
        {
            if (CycleAnimation)
                ResetAndPlayAll(true);
            else if (ResetTweensOnCompletion)
                ResetAll();

            if (CallBack != null)
                CallBack();
        }
    }
}
