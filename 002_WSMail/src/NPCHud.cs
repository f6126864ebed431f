/*
 * Enemy HUD that follows an NPC's transform and shows its health bar, rank icon, attack countdown
 * and floating text for damage, stuns and criticals. Init wires the follow target and shows the
 * HUD. Awake fetches the scale and alpha tweens and the countdown component from the same object,
 * which the RequireComponent attributes ensure are present. Predicted health only moves the bar's
 * destination and flashes at zero, while actual damage also tweens the bar there.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(TweenAlpha))]
[RequireComponent(typeof(NPCHudAttackCountdown))]
[RequireComponent(typeof(TweenScale))]

public class NPCHud : MonoBehaviour 
{
	[SerializeField] float FloatingTextDuration = 0.1f;

	[SerializeField] PredictiveSlider HPBar;
	[SerializeField] UIFollowTarget FollowTarget;
	[SerializeField] HUDText FloatingText;
	[SerializeField] UISprite[] RankIcons;

	[SerializeField] string StunnedLocId = "feedback_stun";
	[SerializeField] string CriticalLocId = "title_critical";

	[SerializeField] Color DamagedFloatingTextColor = Color.red;
	[SerializeField] Color StunnedFloatingTextColor = Color.yellow;
	[SerializeField] Color CriticalFloatingTextColor = Color.blue;

	[SerializeField] UITweener OnPredictLethal;
	[SerializeField] UISprite BackgroundSlider;

	TweenScale OnSelectTweenScale;
	TweenAlpha OnSelectTweenAlpha;
	NPCHudAttackCountdown CountdownDisplay;
	Color OriginalSliderColor;

	void Awake()
	{
		OnSelectTweenScale = GetComponent<TweenScale>();
		OnSelectTweenAlpha = GetComponent<TweenAlpha>();
		CountdownDisplay = GetComponent<NPCHudAttackCountdown>();
		OriginalSliderColor = BackgroundSlider.color;
	}

	public void Init( Transform followTarget, int attackCountdown, Defines.NPCRank rank )
	{
		FollowTarget.target = followTarget;
		FollowTarget.manageChildObjectVisibility = false;
		FollowTarget.enabled = true;
		gameObject.SetActive(true);
		// The bar starts at 1, full on the same normalized scale that UpdatePredictedHealth uses.
		HPBar.Initialize(1f);
		ShowRankSprite( rank );
		Show();
		UpdateAttackCountdown( attackCountdown );
	}

	void ShowRankSprite( Defines.NPCRank rank )
	{
		// One icon per enum value. RankIcons needs at least as many entries as NPCRank has names,
		// and only the icon whose index equals the rank stays active.
		int numRanks = Enum.GetNames( typeof( Defines.NPCRank ) ).Length;
		for (int i = 0; i < numRanks; ++i)
		{
			RankIcons[i].gameObject.SetActive( i == (int)rank );
		}
	}

	public void OnSelected(bool tweenAlpha = true )
	{
		FollowTarget.transform.gameObject.SetActive(true);
		if(tweenAlpha)
			OnSelectTweenAlpha.PlayForward();
		OnSelectTweenScale.PlayForward();
	}

	public void OnDeselected()
	{
		OnSelectTweenAlpha.PlayReverse();
		OnSelectTweenScale.PlayReverse();
	}

	public void OnStun()
	{
		FloatingText.Add(Localization.Localize(StunnedLocId), StunnedFloatingTextColor, FloatingTextDuration );
	}
	
	public void OnCritical()
	{
		FloatingText.Add(Localization.Localize(CriticalLocId), CriticalFloatingTextColor, FloatingTextDuration );
	}

	public void OnDamageTaken( int damageTaken, float newPercentHealth )
	{
		// Damage is shown as a negative number.
		FloatingText.Add( (float)-damageTaken, DamagedFloatingTextColor, FloatingTextDuration );
		HPBar.SetDestinationPos( newPercentHealth );
		HPBar.TweenToDestination(-1.0f); // use default duration
	}

	public void UpdateAttackCountdown( int newCountdown )
	{
		CountdownDisplay.UpdateAttackCountdown( newCountdown );
	}

	public void OnAttack()
	{
		CountdownDisplay.ShowTargetReticle();
	}

	public void Show()
	{
		SetVisible( true );
	}

	public void Hide()
	{
		SetVisible( false );
	}

	public void SetVisible( bool visible )
	{
		// Only the health bar follows visible; the floating text object is activated either way.
		HPBar.gameObject.SetActive( visible );
		FloatingText.gameObject.SetActive( true );
	}

	public void UpdatePredictedHealth( float newNormalizedHealth )
	{
		HPBar.SetDestinationPos(newNormalizedHealth);

		if (newNormalizedHealth <= 0)
			StartFlashing();
		else
			StopFlashing();
	}

	private void StartFlashing()
	{
		OnPredictLethal.enabled = true;
		OnPredictLethal.PlayForward();
	}

	private void StopFlashing()
	{
		// Disabling the tween leaves the slider at whatever colour the flash reached, so the
		// colour captured in Awake is restored first.
		BackgroundSlider.color = OriginalSliderColor;
		OnPredictLethal.enabled = false;
	}
}
