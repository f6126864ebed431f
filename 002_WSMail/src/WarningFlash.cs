/*
 * Makes a widget's TweenColor pulse between two configured colors while a watched slider is at or
 * below the player's critical health threshold. Start waits for GameMgr and copies the colors and
 * curve from the config. Update polls the slider every frame. A lower value shortens the flash
 * duration, and leaving the range restores the original color.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(TweenColor))]
public class WarningFlash : MonoBehaviour
{
	[SerializeField] UISlider OptionalSlider;
	[SerializeField] PredictiveSlider OptionalPredictiveSlider;

	TweenColor Tween;
	Color InitialColor;

	bool UsingSlider { get { return OptionalSlider != null; } }
	bool UsingPredictiveSlider { get { return OptionalPredictiveSlider != null; } }
	GlobalConfig Config { get { return GameMgr.Inst.Config; } }

	void Awake()
	{
		Tween = GetComponent<TweenColor>();
		// Saved so the widget can return to its original color when flashing stops.
		InitialColor = Tween.GetComponent<UIWidget>().color;
	}

	IEnumerator Start()
	{
		// Config is read through GameMgr.Inst, so setup waits until it exists.
		while(GameMgr.Inst == null)
		{
			yield return null;
		}

		Tween.from = Config.WarningFlash.Color1;
		Tween.to = Config.WarningFlash.Color2;
		Tween.animationCurve = Config.WarningFlash.ColorAnimation;
		Tween.style = UITweener.Style.Loop;
	}
	
	void Update()
	{
		if(GameMgr.Inst == null)
		{
			return;
		}
		if(UsingSlider)
		{
			OnValueChanged(OptionalSlider.value, PlayerProfile.Inst.CriticalHealthThreshold);
		}
		else if(UsingPredictiveSlider)
		{
			OnValueChanged(OptionalPredictiveSlider.CurrentValue, PlayerProfile.Inst.CriticalHealthThreshold);
		}
	}

	public void OnValueChanged(float currentValue, float threshold)
	{
		// Example: threshold 0.25 and value 0.125 give a controlValue of 0.5, so the duration sits
		// halfway between MinDuration and MaxDuration. A value of 0 gives MinDuration. Negative
		// values stop the flash.
		if(currentValue <= threshold && currentValue >= 0)
		{
			GlobalConfig.WarningFlashConfig config = Config.WarningFlash;
			// Value ranges from 0 to 1, where 1 is on the threshold and 0 is on the minimum
			float controlValue = (1f - (threshold - currentValue) / threshold);
			Tween.duration = config.MinDuration + (config.MaxDuration - config.MinDuration) * controlValue;
			// The tween restarts only when it is off, so continuous frames do not reset it.
			if(!Tween.enabled)
			{
				Tween.enabled = true;
				Tween.Reset();
				Tween.PlayForward();
			}
		}
		else
		{
			Tween.color = InitialColor;
			Tween.enabled = false;
		}
	}
}
