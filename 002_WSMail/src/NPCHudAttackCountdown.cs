/*
 * Shows an enemy's turns until attack as a coloured number that flashes at 1. After an attack it
 * swaps the number for a target reticle, which Update hides again once SecondsEmptyAfterAttack
 * seconds have passed.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCHudAttackCountdown : MonoBehaviour 
{
	[SerializeField] float SecondsEmptyAfterAttack;
	[SerializeField] UILabel CountdownLabel;
	[SerializeField] List<Color> LabelColors;
	[SerializeField] UISprite TargetReticle;

	TweenColor LabelTween;
	TweenScale ReticleTween;

	float TimeLeftForTargetReticle;
	bool ShowingTargetReticle;

	void Awake()
	{
		ReticleTween = TargetReticle.gameObject.GetComponent<TweenScale>();
		LabelTween = CountdownLabel.GetComponent<TweenColor>();
	}

	public void UpdateAttackCountdown( int newCountdown )
	{
		CountdownLabel.text = newCountdown.ToString();

		// At 1 the label flashes and keeps its previous colour; other values pick a colour from
		// LabelColors.
		if (newCountdown == 1)
			StartFlashing();
		else
		{
			StopFlashing();
			UpdateLabelColor( newCountdown );
		}
	}

	public void ShowTargetReticle()
	{
		SetTargetReticleVisible( true );
		ShowingTargetReticle = true;
		TimeLeftForTargetReticle = SecondsEmptyAfterAttack;
		ReticleTween.Reset();
		ReticleTween.PlayForward();
	}

	void HideTargetReticle()
	{
		ShowingTargetReticle = false;
		SetTargetReticleVisible( false );
	}

	void SetTargetReticleVisible( bool visible )
	{
		TargetReticle.gameObject.SetActive( visible );
		// The reticle and the countdown label are never shown together.
		CountdownLabel.gameObject.SetActive( !visible );
	}

	void UpdateLabelColor( int countdown )
	{
		// Values beyond the list use the last colour: with four colours, a countdown of 7 uses
		// index 3.
		countdown = Mathf.Clamp( countdown, 0, LabelColors.Count-1 );
		CountdownLabel.color = LabelColors[countdown];
	}

	void StartFlashing()
	{
		LabelTween.PlayForward();
	}

	void StopFlashing()
	{
		LabelTween.enabled = false;
	}

	void Update()
	{
		if( ShowingTargetReticle )
		{
			TimeLeftForTargetReticle -= Time.deltaTime;
			if( TimeLeftForTargetReticle < 0.0f )
			{
				HideTargetReticle();
			}
		}
	}
}
