/*
 * Shows one bound timed boost as a tile with its icon, its value or an infinity symbol, and a
 * countdown refreshed about once a second. BindTo attaches a boost, refreshes every part and moves
 * the tile, animated when asked; the countdown starts pulsing once fewer than SecondsLeftToPulse
 * seconds remain. FadeOut only scales the tile down and keeps the bound boost, so the countdown
 * keeps updating.
 */
using UnityEngine;
using System;

public class TimedBoostShellUI : MonoBehaviour {
	
	[SerializeField]
	UISprite IconSprite;
	[SerializeField]
	UILabel BoostValueLabel;
	[SerializeField]
	GameObject InfiniteSymbol;
	[SerializeField]
	UILabel DurationLabel;
	[SerializeField]
	TweenScale RootScaleTween;
	[SerializeField]
	TweenPosition RootPosTween;
	[SerializeField]
	TweenAlpha DurationAlphaTween;
	[SerializeField]
	int SecondsLeftToPulse;
	
	const float UPDATE_INCREMENT = 1f;
	/// <summary>
	/// Starting below zero makes the first Update after binding refresh the countdown at once.
	/// </summary>
	float timer = -1;
	
	TimedBoost MyBoost;
	
	public TimedBoost.BoostType CurrentType
	{
		get { return MyBoost == null ? TimedBoost.BoostType.None : MyBoost.Type; }
	}
		
	public void BindTo( TimedBoost boost, Vector3 pos, bool doAnims)
	{
		// The scale-up plays only on a first bind; a rebind just moves on from the tile's current
		// tween position.
		bool wasNull = MyBoost == null;
		MyBoost = boost;
		UpdateDuration();
		UpdateIcon();
		UpdateValue();
		gameObject.SetActive(true);
		if ( doAnims ) {
			// scale up + continue pos if it was previously active
			if ( wasNull ) {
				RootScaleTween.from = transform.localScale;
				RootScaleTween.to = Vector3.one;
				RootScaleTween.Reset();
				RootScaleTween.PlayForward();
			}
			
			RootPosTween.from = RootPosTween.position;
			RootPosTween.to = pos;
			RootPosTween.Reset();
			RootPosTween.PlayForward();
		} else {
			// reset to desired pos
			transform.localPosition = pos;
		}
	}
	
	public void FadeOut()
	{
		// scale down
		RootScaleTween.from = transform.localScale;
		RootScaleTween.to = Vector3.zero;
		RootScaleTween.Reset();
		RootScaleTween.PlayForward();
	}
	
	// Update is called once per frame
	void Update () {
		timer -= Time.deltaTime;
		if ( timer < 0 && MyBoost != null ) {
			UpdateDuration();
			timer = UPDATE_INCREMENT;
		}
	}
	
	void UpdateDuration()
	{
		TimeSpan span = MyBoost.GetRemainingDuration();
		if (span.TotalSeconds >= SecondsLeftToPulse) {
			DurationAlphaTween.enabled = false;
		} else if (!DurationAlphaTween.enabled) {
			DurationAlphaTween.Reset();
			DurationAlphaTween.PlayForward();
		}

		// Hours and minutes while a minute or more remains, so 1h05m reads "1:05"; whole days count
		// as hours, so a day and two hours reads "26:00".
		if ( (int)span.TotalHours > 0 || span.Minutes > 0 ) {
			DurationLabel.text = ((int)span.TotalHours).ToString() + ":" + span.Minutes.ToString("D2");
		} else {
			// For example 29.4 seconds left gives Seconds 29 and shows ":30".
			DurationLabel.text = ":" + (span.Seconds+1).ToString("D2");		// always round up		
		}		
	}
	
	void UpdateIcon()
	{
		IconSprite.spriteName = MyBoost.GetTimedBoostCommonIcon();		
	}
	
	void UpdateValue()
	{
		if (MyBoost.InfiniteValue) {
			BoostValueLabel.gameObject.SetActive(false);
			InfiniteSymbol.SetActive(true);
		} else {
			BoostValueLabel.gameObject.SetActive(true);
			InfiniteSymbol.SetActive(false);		
			BoostValueLabel.text = MyBoost.GetTimedBoostValue();
		}	
	}
	
}
