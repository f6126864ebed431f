using UnityEngine;

/// <summary>
/// The real time (Time.realtimeSinceStartup) at which an interval started now ends.
/// </summary>
public class WaitTime
{
	public float EndTime;

	public WaitTime(float interval)
	{
		EndTime = Time.realtimeSinceStartup + interval;
	}
}
