/*
 * Plays a banner's legacy animation clip on real time, showing its child objects for the clip's
 * length and hiding them when the latest play finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MessageAnimController : MonoBehaviour
{
	AnimationState AnimState;
	int _animID = 0;

	public bool IsPlaying { get; private set; }

	/// <summary>
	/// The clip is kept playing at speed zero so DoAnimation can set its position by hand.
	/// </summary>
	void Awake()
	{
		AnimState = animation[animation.clip.name];
		AnimState.time = 0.0f;
		AnimState.speed = 0.0f;
		AnimState.enabled = true;
		animation.Play();
	}

	public void Play()
	{
		CoroutineMgr.Inst.StartCoroutine(DoAnimation());
	}

	public void Stop()
	{
		SetChildrenActive(false);
	}

	IEnumerator DoAnimation()
	{
		// Each play takes a new id. An older loop that ends later leaves the children to the newer
		// play.
		int anim_id = ++_animID;

		SetChildrenActive(true);
		animation.Rewind();
		animation.Play();

		float totalTime = 0;
		float lastTime = Time.realtimeSinceStartup;
		while (totalTime < animation.clip.length)
		{
			// Real time is used, so the clip advances even when Time.timeScale is zero.
			totalTime += Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
			AnimState.normalizedTime = (totalTime / AnimState.length);
			yield return null;
		}
		
		if(anim_id == _animID)
			SetChildrenActive(false);
	}

	void SetChildrenActive(bool active)
	{
		IsPlaying = active;
		for (int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(active);
		}
	}
}
