/*
 * Drives the in-match feedback text: pop-up numbers for damage or score, nuke charge and healing,
 * plus animated banners for waves, combos, match length and stage completion. Each Update*Display
 * method fills a label, activates its pop tween object and may replay the pop. FadeAndReset fades
 * the active pops out, and their callbacks restore the starting position and deactivate them;
 * DisableMatchMessages does the same at once, without fading. Start caches the health and nuke pop
 * positions those resets return to, and hooks the wave banner to combat entry. Banners run through
 * MessageAnimController, whose IsPlaying lets the coroutines wait for an animation to end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatchMessaging : MonoBehaviour
{
	[SerializeField]
	TweenController NukePowerTweenPop;
	[SerializeField]
	TweenController NukePowerTweenFade;
	[SerializeField]
	UILabel NukePowerLabel;

	[SerializeField]
	TweenController HealthTweenPop;
	[SerializeField]
	TweenController HealthTweenFade;
	[SerializeField]
	UILabel HealthLabel;

	[SerializeField]
	TweenController DamageTweenPop;
	[SerializeField]
	TweenController DamageTweenFade;
	[SerializeField]
	UILabel[] DamageLabels;
	[SerializeField]
	UILocalize DamageTextLoc;

	[SerializeField]
	UILabel[] ComboLabels;
	[SerializeField]
	MessageAnimController ComboAnimation;

	[SerializeField]
	UILabel[] WaveLabels;
	[SerializeField]
	MessageAnimController WaveAnimation;

	[SerializeField]
	int matchFeedbackIncrement;
	[SerializeField]
	MessageAnimController[] matchAnimations;

	[SerializeField]
	UILabel[] LevelCompleteLabels;
	[SerializeField]
	MessageAnimController LevelCompleteAnimation;

	/// <summary>
	/// Local positions captured in Start. The fade callbacks and DisableMatchMessages put the
	/// health and nuke pops back here, while the damage pop returns to zero instead.
	/// </summary>
	Vector3 OriginalHealthPosition;
	Vector3 OriginalNukePosition;

	bool attackDisplayed;
	bool healthDisplayed;
	bool nukePowerDisplayed;


	void Start()
	{
		OriginalHealthPosition = HealthTweenPop.transform.localPosition;
		OriginalNukePosition = NukePowerTweenPop.transform.localPosition;
		// The wave banner is refreshed each time combat is entered; nothing in this class removes
		// the handler.
		GameFSM.Inst.InCombatEnter += DisplayWaveMessage;
	}

	public void UpdateDamageDisplay(int damage, bool isCascade)
	{
		if (!attackDisplayed)
		{
			attackDisplayed = true;
		}

		for (int i = 0; i < DamageLabels.Length; ++i)
		{
			DamageLabels[i].color = Color.yellow;
		}

		DamageTextLoc.key = "title_damage";
		DamageTextLoc.Localize();

		// Outside a cascade, damage above a living target's remaining hit points is shown as those
		// hit points, truncated: 50 damage on a target with 30.7 HP reads 30. Cascades and targets
		// at zero HP show the raw figure.
		if (!isCascade && GameSystem.Inst.TargetEnemy &&
		    GameSystem.Inst.TargetEnemy.HitPoints > 0.0f &&
		    damage > GameSystem.Inst.TargetEnemy.HitPoints)
		{
			damage = (int)GameSystem.Inst.TargetEnemy.HitPoints;
		}

		DamageTweenPop.gameObject.SetActive(true);
		string damageText = damage.ToString();
		// The pop replays only when the shown number changes, so repeating a value leaves the
		// running tween alone. Only the first damage label gets the number, though all of them are
		// recoloured.
		bool diff = DamageLabels[0].text != damageText;
		DamageLabels[0].text = damageText;

		if(diff)
		{
			DamageTweenPop.ResetAndPlayAll(true);
		}
	}

	/// <summary>
	/// Shares the damage pop and labels with UpdateDamageDisplay; the two differ only in white text
	/// and the score title key.
	/// </summary>
	public void UpdateScoreDisplay(int value, bool isCascade)
	{
		if (!attackDisplayed)
		{
			attackDisplayed = true;
		}

		for (int i = 0; i < DamageLabels.Length; ++i)
		{
			DamageLabels[i].color = Color.white;
		}

		DamageTextLoc.key = "title_score";
		DamageTextLoc.Localize();

		DamageTweenPop.gameObject.SetActive(true);
		string numberText = value.ToString();
		bool diff = DamageLabels[0].text != numberText;
		DamageLabels[0].text = numberText;

		if(diff)
		{
			DamageTweenPop.ResetAndPlayAll(true);
		}
	}

	public void UpdateNuclearDisplay(int num, bool isCascade)
	{
		if (!nukePowerDisplayed)
		{
			nukePowerDisplayed = true;
		}

		// Caps the shown gain at the room left in the meter, whose ceiling is 100 per charge. With
		// one bonus charge and 150 already stored, the cap is 200 - 150 = 50, so 80 shows as 50.
		num = Mathf.Clamp(num, 0, (100 * (1 + PlayerProfile.Inst.MonsterBonusNukeCharges)) - GameMgr.Inst.CurrentNuclear);

		NukePowerTweenPop.gameObject.SetActive(true);
		NukePowerLabel.text = num.ToString();

		// Unlike damage and health, the nuke pop replays on every cascade call and never on a
		// non-cascade one, whether or not the number changed.
		if(isCascade)
		{
			NukePowerTweenPop.ResetAndPlayAll(true);
		}
	}

	public void UpdateHealthDisplay(int mainHeal, int overHeal, bool cascade)
	{
		if (!healthDisplayed)
		{
			healthDisplayed = true;
		}

		// Each part is limited to its own headroom and the sum is shown. With max 10, current 8
		// and bonus 3, a main heal of 5 becomes 2, an overheal of 9 becomes 7, and the label reads
		// 9.
		mainHeal = Mathf.Clamp(mainHeal, 0, GameSystem.Inst.pcControl.MaxHealth - GameSystem.Inst.pcControl.CurrentHealth);
		overHeal = Mathf.Clamp(overHeal, 0, GameSystem.Inst.pcControl.MaxHealth - GameSystem.Inst.pcControl.CurrentBonusHealth);
		mainHeal += overHeal;

		HealthTweenPop.gameObject.SetActive(true);
		bool diff = HealthLabel.text != mainHeal.ToString();
		HealthLabel.text = mainHeal.ToString();

		// Replays only when the total changed and the call comes from a cascade.
		if (diff && cascade)
		{
			HealthTweenPop.ResetAndPlayAll(true);
		}
	}

	void DisplayWaveMessage()
	{
		if (GameMgr.Inst.LevelEnd)
			return;

		// Waves are numbered from one, so with two objectives done this is wave 3.
		int waveNum = ObjectiveMgr.Inst.ObjectivesCompleted + 1;

		switch (GameMgr.Inst.LevelType)
		{
			case Defines.LevelType.Objective:
			case Defines.LevelType.Endless:
				// always show wave num
				WaveLabels[0].text = Localization.Localize("title_wave") + " " + ( ObjectiveMgr.Inst.ObjectivesCompleted + 1 ).ToString();
				break;
			
			case Defines.LevelType.Boss:
				// In boss levels the boss group takes priority, then the last objective gets the
				// final-wave title; other waves read like "wave 2 / 4", as in the default case.
				if (GameSystem.Inst.ClosestEnemyGroup.IsBossGroup())
					WaveLabels[0].text = Localization.Localize("title_bossfight");
				else if (waveNum == GameMgr.Inst.NumObjectives)
					WaveLabels[0].text = Localization.Localize("title_finalwave");
				else
					WaveLabels[0].text = Localization.Localize("title_wave") + " " + waveNum.ToString() + " / " + GameMgr.Inst.NumObjectives.ToString();
				break;
			
			default:
				if (waveNum == GameMgr.Inst.NumObjectives)
					WaveLabels[0].text = Localization.Localize("title_finalwave");
				else
					WaveLabels[0].text = Localization.Localize("title_wave") + " " + waveNum.ToString() + " / " + GameMgr.Inst.NumObjectives.ToString();
				break;
		}

		// Both wave labels carry the same text. The text is set either way, but the animation
		// plays only while this object is active in the hierarchy.
		WaveLabels[1].text = WaveLabels[0].text;
		if(gameObject.activeInHierarchy)
		{
			WaveAnimation.Play();
		}
	}

	public void DisableWaveAnimation()
	{
		WaveAnimation.Stop();
	}

	/// <summary>
	/// Waits for any combo banner to finish, then plays at most one match animation: the highest
	/// tier whose threshold matchLength reaches. Tier i needs matchFeedbackIncrement * (i + 1).
	/// With an increment of 3 and four tiers, the thresholds are 3, 6, 9 and 12, so a length of 7
	/// plays tier 1 and a length of 2 plays none.
	/// </summary>
	public IEnumerator DisplayMatchEndMessage(int matchLength)
	{
		while (ComboAnimation.IsPlaying)
			yield return null;

		int upperBound = matchFeedbackIncrement * matchAnimations.Length;
		for (int i = matchAnimations.Length - 1; i >= 0; --i)
		{
			if (matchLength >= upperBound)
			{
				matchAnimations[i].Play();
				break;
			}
			upperBound -= matchFeedbackIncrement;
		}
	}

	/// <summary>
	/// The four labels get two texts, one pair each. The coroutine ends when the banner stops, so
	/// callers can yield on it.
	/// </summary>
	public IEnumerator PlayLevelCompleteAnim()
	{
		LevelCompleteLabels[0].text = Localization.Localize("feedback_stage");
		LevelCompleteLabels[1].text = Localization.Localize("feedback_stage");
		LevelCompleteLabels[2].text = Localization.Localize("feedback_complete");
		LevelCompleteLabels[3].text = Localization.Localize("feedback_complete");

		LevelCompleteAnimation.Play();

		while (LevelCompleteAnimation.IsPlaying)
			yield return null;
	}

	/// <summary>
	/// Uses the same banner and labels as PlayLevelCompleteAnim with different texts, waiting the
	/// same way.
	/// </summary>
	public IEnumerator PlayCeremonyPrimer()
	{
		LevelCompleteLabels[0].text = Localization.Localize("feedback_smash");
		LevelCompleteLabels[1].text = Localization.Localize("feedback_smash");
		LevelCompleteLabels[2].text = Localization.Localize("feedback_time");
		LevelCompleteLabels[3].text = Localization.Localize("feedback_time");
		
		LevelCompleteAnimation.Play();
		
		while (LevelCompleteAnimation.IsPlaying)
			yield return null;
	}

	public void DisplayComboMessage(int comboNum)
	{
		// Combo and wave banners are suppressed once the level has ended.
		if (GameMgr.Inst.LevelEnd)
			return;

		foreach (UILabel label in ComboLabels)
		{
			label.text = Localization.Localize("feedback_combo") + " " + comboNum.ToString();
		}
		ComboAnimation.Play();
	}

	void HealthFadeCallback()
	{
		HealthTweenPop.transform.localPosition = OriginalHealthPosition;
		HealthTweenPop.gameObject.SetActive(false);
	}

	void NukePowerFadeCallback()
	{
		NukePowerTweenPop.transform.localPosition = OriginalNukePosition;
		NukePowerTweenPop.gameObject.SetActive(false);
	}

	/// <summary>
	/// The damage pop resets to the origin rather than to a cached position.
	/// </summary>
	void DamageFadeCallback()
	{
		DamageTweenPop.transform.localPosition = Vector3.zero;
		DamageTweenPop.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only pops that are currently active are faded, and each callback runs after its fade. The
	/// display flags are cleared at once, not after the fades.
	/// </summary>
	public void FadeAndReset()
	{
		if (HealthTweenPop.gameObject.activeSelf)
		{
			HealthTweenFade.ResetAndPlayAll(true, HealthFadeCallback);
		}
		if (NukePowerTweenPop.gameObject.activeSelf)
		{
			NukePowerTweenFade.ResetAndPlayAll(true, NukePowerFadeCallback);
		}
		if (DamageTweenPop.gameObject.activeSelf)
		{
			DamageTweenFade.ResetAndPlayAll(true, DamageFadeCallback);
		}

		attackDisplayed = false;
		healthDisplayed = false;
		nukePowerDisplayed = false;
	}

	/// <summary>
	/// The text is cleared, so the next update counts as a change and replays its pop. Both tweens
	/// are reset before hiding.
	/// </summary>
	public void DisableMatchMessages()
	{
		attackDisplayed = false;
		healthDisplayed = false;
		nukePowerDisplayed = false;

		DamageLabels[0].text = string.Empty;
		DamageTweenFade.ResetAll();
		DamageTweenPop.ResetAll();
		DamageTweenPop.transform.localPosition = Vector3.zero;
		DamageTweenPop.gameObject.SetActive(false);

		NukePowerLabel.text = string.Empty;
		NukePowerTweenFade.ResetAll();
		NukePowerTweenPop.ResetAll();
		NukePowerTweenPop.transform.localPosition = OriginalNukePosition;
		NukePowerTweenPop.gameObject.SetActive(false);

		HealthLabel.text = string.Empty;
		HealthTweenFade.ResetAll();
		HealthTweenPop.ResetAll();
		HealthTweenPop.transform.localPosition = OriginalHealthPosition;
		HealthTweenPop.gameObject.SetActive(false);
	}

	/// <summary>
	/// Stops every banner; the number pops are left to FadeAndReset or DisableMatchMessages.
	/// </summary>
	public void ClearAllText()
	{
		foreach (MessageAnimController matchAnim in matchAnimations)
		{
			matchAnim.Stop();
		}
		ComboAnimation.Stop();
		WaveAnimation.Stop();
		LevelCompleteAnimation.Stop();
	}
}
