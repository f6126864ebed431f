using System;
using System.Collections;
using UnityEngine;

public class WebService : MonoBehaviour
{
	public enum CompletionState
	{
		COMP_FALSE,
		COMP_TRUE,
		COMP_FAIL,
		COMP_TIMEOUT
	}
	
	public float WaitInterval = 0.1f;
	const float DefaultTimeout = 10f;
	
	// polls handler(arg) every interval of real time until it leaves COMP_FALSE or timeout passes
	public IEnumerator WaitForCompletion(Func<object, CompletionState> handler, Action<CompletionState> state, object arg, float interval, float timeout)
	{
		float end = Time.realtimeSinceStartup + timeout;
		CompletionState result;
		while((result = handler(arg)) == CompletionState.COMP_FALSE)
		{
			if(Time.realtimeSinceStartup >= end)
			{
				result = CompletionState.COMP_TIMEOUT;
				break;
			}
			yield return StartCoroutine(WaitRealUnsuspendedTime(interval));
		}
		if(state != null) state(result);
	}
	
	public IEnumerator WaitForCompletion(Func<object, CompletionState> handler, string name, object arg, Action<CompletionState> state, float interval = -1f, float timeout = -1f)
	{
		return WaitForCompletion(handler, state, arg, interval < 0f ? WaitInterval : interval, timeout < 0f ? DefaultTimeout : timeout);
	}
	
	public IEnumerator WaitForCompletionIndefinitely(Func<object, CompletionState> handler, Action<CompletionState> state)
	{
		return WaitForCompletion(handler, state, null, WaitInterval, float.PositiveInfinity);
	}
	
	// waits on the real clock, so a paused timeScale does not stall it; at least one frame
	public IEnumerator WaitRealUnsuspendedTime(float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		do
		{
			yield return null;
		}
		while(Time.realtimeSinceStartup < end);
	}
}
