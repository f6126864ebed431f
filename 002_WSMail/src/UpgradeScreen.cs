/*
 * Runs a panel where the player spends perk points on three upgrade tracks: attack, defense and
 * nuclear. TransitionIn fills the level and experience display, then SetupButtons fetches each
 * track's next upgrade from PlayerProfile, sets its title, description, icon and progress slider,
 * and RefreshPerkState tints everything by whether perks remain. Clicking an upgrade button checks
 * the level cap, the cost and the level requirement, stores the track in UpgradeCategory and opens
 * a confirmation popup. Accepting applies that track's upgrade, redraws it with an animated slider
 * and saves the profile. Reset goes through the purchase screen, and upgrades are cleared only in
 * its success callback.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UpgradeScreen : GUIPanel
{
	public Color SpriteFadeColor;
	public Color TextFadeColor;
	public Color TextActiveColor;

	/// <summary>
	/// SetButtonColors detects a locked track by comparing spriteName with this constant, so each
	/// Set*Button locked branch must assign exactly this name.
	/// </summary>
	private const string LockIconName = "icon_lock";
	
	/// <summary>
	/// Seconds the HOTween fill runs when UpdateProgressSlider is asked to animate.
	/// </summary>
	[SerializeField] float SliderFillTime = 0.5f;
	[SerializeField] UILabel AttackTitleLabel;
	[SerializeField] UILabel DefenseTitleLabel;
	[SerializeField] UILabel NuclearTitleLabel;
	[SerializeField] UILabel AttackDescriptionLabel;
	[SerializeField] UILabel DefenseDescriptionLabel;
	[SerializeField] UILabel NuclearDescriptionLabel;

	//icons
	[SerializeField] UISprite AttackUpgradeSprite;
	/// <summary>
	/// Shown in place of AttackUpgradeSprite when the attack upgrade's icon name is "ATTACK".
	/// RefreshPerkState tints every child sprite under it.
	/// </summary>
	[SerializeField] GameObject AttackDamageObject;
	[SerializeField] UISprite DefenseUpgradeSprite;
	[SerializeField] UISprite NuclearUpgradeSprite;
	[SerializeField] GameObject AttackIconBg;
	[SerializeField] GameObject DefenseIconBg;
	[SerializeField] GameObject NuclearIconBg;

	//button sprites
	[SerializeField] UISprite AttackBtnSprite;
	[SerializeField] UISprite DefenseBtnSprite;
	[SerializeField] UISprite NuclearBtnSprite;
	/// <summary>
	/// Tint for buttons when no perks can be spent. Its alpha is also applied to the reset label
	/// when nothing has been spent.
	/// </summary>
	[SerializeField] Color FadedButtonColor = Color.gray;

	//sliders and lock colors
	[SerializeField] UISlider AttackSlider;
	[SerializeField] UISlider DefenseSlider;
	[SerializeField] UISlider NuclearSlider;
	/// <summary>
	/// Colors a locked track (lock icon) while perks are available. LevelLimitFadeColor below is
	/// used for a locked track when they are not.
	/// </summary>
	[SerializeField] Color LevelLimitActiveColor = Color.red;
	[SerializeField] Color LevelLimitFadeColor;

	//stats on the bottom left
	[SerializeField] UISprite ResetButton;
	[SerializeField] UIWidget ResetBtnLbl;
	[SerializeField] UILabel LevelLabel;
	[SerializeField] UILabel ExpLabel;
	[SerializeField] UISlider ExpSlider;
	[SerializeField] UILabel PerkPointsLabel;

	//confirmation popup
	[SerializeField] GameObject ConfirmationObject;
	[SerializeField] UILabel ConfirmationTitle;
	/// <summary>
	/// Written when an upgrade button passes its checks, and read when the accept button is
	/// clicked. It is the only state carried between those two clicks.
	/// </summary>
	UpgradeType UpgradeCategory;
	
	enum UpgradeType
	{
		Attack,
		Defense,
		Nuclear
	}

	/// <summary>
	/// True when any of the three track levels is above zero. It gates the reset button's tint, its
	/// click and its press tween.
	/// </summary>
	private bool HasSpentPerks{get{return (PlayerProfile.Inst.MonsterAttackLevel + PlayerProfile.Inst.MonsterDefenseLevel + PlayerProfile.Inst.MonsterNuclearLevel) > 0;}}
	
	/// <summary>
	/// Experience progress is measured within the current level. Example: 1000 XP to reach this
	/// level, 1300 current and 1500 returned for -1 give currLevelXp 300, diffLevelXp 500, a label
	/// of 200 and a slider of 0.6.
	/// </summary>
	public override void TransitionIn()
	{
		LevelLabel.text = Localization.Localize("title_level") + " " + PlayerProfile.Inst.CurrentMonsterLevel.ToString();
		int prevLevelXp = PlayerProfile.Inst.GetExperienceToLevel(PlayerProfile.Inst.CurrentMonsterLevel);
		int currLevelXp = PlayerProfile.Inst.CurrentExperience - prevLevelXp;
		int diffLevelXp = PlayerProfile.Inst.GetExperienceToLevel(-1) - prevLevelXp;
		// The experience block is hidden when diffLevelXp comes out as exactly -1. The label is
		// written only in the other case.
		ExpLabel.transform.parent.gameObject.SetActive(diffLevelXp != -1);
		if(diffLevelXp != -1)
		{
			ExpLabel.text = (diffLevelXp - currLevelXp).ToString();
		}
		ExpSlider.value = (float)currLevelXp / (float)diffLevelXp;
		
		// Buttons are set up before the tutorial check, so the panel already shows current values
		// under any tutorial.
		SetupButtons();
		AudioController.Play("sfx_ui_menu_dropin");

		// The upgrade tutorial runs once: only when perks are available and the "upgdScreen" key
		// is not yet recorded. Adding the key afterwards stops it from repeating.
		if(PlayerProfile.Inst.CurrentMonsterPerks > 0 && !PlayerProfile.Inst.PlayerHasFTUKey("upgdScreen"))
		{
			TutorialScreen.ActivateTutorial("Upgrades");
			PlayerProfile.Inst.AddFTUKey("upgdScreen");
		}
		((PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader")).UpdateUpgradeDisplay(false);

		// The base transition runs last, after every widget has been filled.
		base.TransitionIn();
	}

	/// <summary>
	/// Passes true to the header's upgrade display, the reverse of the false passed in
	/// TransitionIn.
	/// </summary>
	public override void TransitionOut()
	{
		((PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader")).UpdateUpgradeDisplay(true);
		base.TransitionOut();
	}
	
	/// <summary>
	/// Each track's current level selects its next upgrade. A null result is drawn as the maxed-out
	/// state by the Set*Button methods. The sliders are set without animation here.
	/// </summary>
	private void SetupButtons()
	{
		SetAttackButton(PlayerProfile.Inst.GetAttackUpgrade(PlayerProfile.Inst.MonsterAttackLevel));
		SetDefenseButton(PlayerProfile.Inst.GetDefenseUpgrade(PlayerProfile.Inst.MonsterDefenseLevel));
		SetNuclearButton(PlayerProfile.Inst.GetNuclearUpgrade(PlayerProfile.Inst.MonsterNuclearLevel));
		RefreshPerkState();
	}

	/// <summary>
	/// Public and also called after each upgrade. All three panels use the single HasUnspentPerks
	/// flag, not each track's own cost, to choose between the active and faded looks.
	/// </summary>
	public void RefreshPerkState ()
	{
		PerkPointsLabel.text = PlayerProfile.Inst.CurrentMonsterPerks.ToString();
		SetButtonColors(AttackBtnSprite, AttackUpgradeSprite, AttackIconBg, AttackTitleLabel, AttackDescriptionLabel, PlayerProfile.Inst.HasUnspentPerks);
		SetButtonColors(DefenseBtnSprite, DefenseUpgradeSprite, DefenseIconBg, DefenseTitleLabel, DefenseDescriptionLabel, PlayerProfile.Inst.HasUnspentPerks);
		SetButtonColors(NuclearBtnSprite, NuclearUpgradeSprite, NuclearIconBg, NuclearTitleLabel, NuclearDescriptionLabel, PlayerProfile.Inst.HasUnspentPerks);
		// The attack damage sprites are tinted here because SetButtonColors only handles
		// AttackUpgradeSprite.
		foreach(UISprite icon in AttackDamageObject.GetComponentsInChildren<UISprite>())
		{
			icon.color = PlayerProfile.Inst.HasUnspentPerks ? Color.white : SpriteFadeColor;
		}

		// The reset button looks enabled only when there is something to reset.
		if(HasSpentPerks)
		{
			ResetButton.color = Color.white;
			ResetBtnLbl.alpha = 1;
		}
		else
		{
			ResetButton.color = FadedButtonColor;
			ResetBtnLbl.alpha = FadedButtonColor.a;
		}
	}

	/// <summary>
	/// Chooses one of four looks: active or faded, each with a locked or a normal variant. The
	/// active branch treats the track as locked only if the lock sprite is also visible, while the
	/// faded branch checks the sprite name alone. The icon background is hidden in both locked and
	/// faded cases.
	/// </summary>
	private void SetButtonColors(UISprite btnSprite, UISprite iconSprite, GameObject iconBg, UILabel title, UILabel desc, bool btnActive)
	{
		if(btnActive)
		{
			btnSprite.color = Color.white;
			if(iconSprite.spriteName == LockIconName && iconSprite.gameObject.activeSelf)
			{
				iconSprite.color = LevelLimitActiveColor;
				title.color = LevelLimitActiveColor;
				desc.color = LevelLimitActiveColor;
				iconBg.SetActive(false);
			}
			else
			{
				iconSprite.color = Color.white;
				title.color = TextActiveColor;
				desc.color = TextActiveColor;
				// For the attack track with the "ATTACK" icon, AttackUpgradeSprite is hidden and
				// AttackDamageObject shows instead. The background must stay visible in that case
				// too.
				iconBg.SetActive(iconSprite.gameObject.activeSelf || (iconSprite == AttackUpgradeSprite && AttackDamageObject.activeSelf));
			}
		}
		else
		{
			btnSprite.color = FadedButtonColor;
			iconBg.SetActive(false);
			if(iconSprite.spriteName == LockIconName)
			{
				iconSprite.color = LevelLimitFadeColor;
				title.color = LevelLimitFadeColor;
				desc.color = LevelLimitFadeColor;
			}
			else
			{
				iconSprite.color = SpriteFadeColor;
				title.color = TextFadeColor;
				desc.color = TextFadeColor;
			}
		}
	}

	/// <summary>
	/// Draws one of three states. A null upgrade means maxed out. A MinLevelReq above the monster
	/// level means locked, showing the required level. Otherwise the upgrade is available, showing
	/// its localized name and computed description.
	/// </summary>
	private void SetAttackButton(MonsterData.AttackUpgrade upgrade, bool animateSlider = false)
	{
		if(upgrade == null)
		{
			AttackTitleLabel.text = Localization.Localize("upgrades_full");
			AttackDescriptionLabel.text = Localization.Localize("upgrades_maxattack");
			AttackDamageObject.SetActive(false);
			AttackUpgradeSprite.gameObject.SetActive(true);
			AttackUpgradeSprite.spriteName = "Attack_Max";
		}
		else if(upgrade.MinLevelReq > PlayerProfile.Inst.CurrentMonsterLevel)
		{
			AttackTitleLabel.text = Localization.Localize("upgrades_locked");
			AttackDescriptionLabel.text = string.Format(Localization.Localize("upgrades_requiredlevel"), upgrade.MinLevelReq);
			AttackDamageObject.SetActive(false);
			AttackUpgradeSprite.gameObject.SetActive(true);
			AttackUpgradeSprite.spriteName = LockIconName;
		}
		else
		{
			AttackTitleLabel.text = Localization.Localize(upgrade.Description);
			AttackDescriptionLabel.text = GetUpgradeDescription(upgrade);
			// The "ATTACK" icon name swaps the single sprite for the damage object. Any other name
			// is used directly as the sprite name.
			if(upgrade.IconName == "ATTACK")
			{
				AttackDamageObject.SetActive(true);
				AttackUpgradeSprite.gameObject.SetActive(false);
			}
			else
			{
				AttackDamageObject.SetActive(false);
				AttackUpgradeSprite.gameObject.SetActive(true);
				AttackUpgradeSprite.spriteName = upgrade.IconName;
			}
		}

		// The slider shows level over max level; for example, 3 of 9 gives about 0.333.
		UpdateProgressSlider(AttackSlider, (float)PlayerProfile.Inst.MonsterAttackLevel / (float)PlayerProfile.Inst.MonsterMaxAttackLevel, animateSlider);
	}

	/// <summary>
	/// Uses the same three states as SetAttackButton. The sprite stays active in every branch
	/// because the defense track has no alternate object.
	/// </summary>
	private void SetDefenseButton(MonsterData.DefenseUpgrade upgrade, bool animateSlider = false)
	{
		if(upgrade == null)
		{
			DefenseTitleLabel.text = Localization.Localize("upgrades_full");
			DefenseDescriptionLabel.text = Localization.Localize("upgrades_maxdefense");
			DefenseUpgradeSprite.gameObject.SetActive(true);
			DefenseUpgradeSprite.spriteName = "Health_Max";
		}
		else if(upgrade.MinLevelReq > PlayerProfile.Inst.CurrentMonsterLevel)
		{
			DefenseTitleLabel.text = Localization.Localize("upgrades_locked");
			DefenseDescriptionLabel.text = string.Format(Localization.Localize("upgrades_requiredlevel"), upgrade.MinLevelReq);
			DefenseUpgradeSprite.gameObject.SetActive(true);
			DefenseUpgradeSprite.spriteName = LockIconName;
		}
		else
		{
			DefenseTitleLabel.text = Localization.Localize(upgrade.Description);
			DefenseDescriptionLabel.text = GetUpgradeDescription(upgrade);
			DefenseUpgradeSprite.gameObject.SetActive(true);
			DefenseUpgradeSprite.spriteName = upgrade.IconName;
			// Width is set only in the available branch: 113 for the last-stand icon and 150
			// otherwise. The maxed and locked branches keep whatever width was last set.
			DefenseUpgradeSprite.width = (upgrade.IconName == "icon_laststand") ? 113 : 150;
		}

		UpdateProgressSlider(DefenseSlider, (float)PlayerProfile.Inst.MonsterDefenseLevel / (float)PlayerProfile.Inst.MonsterMaxDefenseLevel, animateSlider);
	}

	/// <summary>
	/// Uses the same three-state layout as the other tracks, using the nuclear level and max for
	/// the slider fraction.
	/// </summary>
	private void SetNuclearButton(MonsterData.NuclearUpgrade upgrade, bool animateSlider = false)
	{
		if(upgrade == null)
		{
			NuclearTitleLabel.text = Localization.Localize("upgrades_full");
			NuclearDescriptionLabel.text = Localization.Localize("upgrades_maxnuclear");
			NuclearUpgradeSprite.gameObject.SetActive(true);
			NuclearUpgradeSprite.spriteName = "Atomic_Max";
		}
		else if(upgrade.MinLevelReq > PlayerProfile.Inst.CurrentMonsterLevel)
		{
			NuclearTitleLabel.text = Localization.Localize("upgrades_locked");
			NuclearDescriptionLabel.text = string.Format(Localization.Localize("upgrades_requiredlevel"), upgrade.MinLevelReq);
			NuclearUpgradeSprite.gameObject.SetActive(true);
			NuclearUpgradeSprite.spriteName = LockIconName;
		}
		else
		{
			NuclearTitleLabel.text = Localization.Localize(upgrade.Description);
			NuclearDescriptionLabel.text = GetUpgradeDescription(upgrade);
			NuclearUpgradeSprite.gameObject.SetActive(true);
			NuclearUpgradeSprite.spriteName = upgrade.IconName;
		}

		UpdateProgressSlider(NuclearSlider, (float)PlayerProfile.Inst.MonsterNuclearLevel / (float)PlayerProfile.Inst.MonsterMaxNuclearLevel, animateSlider);
	}

	/// <summary>
	/// When animating, HOTween drives the slider's "value" property to the target over
	/// SliderFillTime. Otherwise the value is set at once. Only the Upgrade* methods pass true.
	/// </summary>
	private void UpdateProgressSlider(UISlider slider, float target, bool animate)
	{
		if(animate)
		{
			TweenParms parms = new TweenParms().Prop("value", target);
			
			HOTween.To(slider, SliderFillTime, parms);
		}
		else
		{
			slider.value = target;
		}
	}
	
	#region Input Events
	
	protected override void OnBackButton()
	{
		// Back is ignored while the purchase screen or a tutorial is showing, so this panel does
		// not close underneath them.
		if(CommonScreensMgr.Inst.IsPanelActive("PurchaseScreen") || TutorialScreen.TutorialActive)
		{
			return;
		}

		AudioController.Play("sfx_ui_button_cancel");
		TransitionOut();
	}
	
	public override void ButtonClicked(GUIButton button)
	{
		// Every click is dropped while _transitionDir is nonzero.
		if (_transitionDir != 0)
			return;

		switch (button.name)
		{
		case "AttackUpBtn": //called when we click to upgrade attack
				// Requires three conditions: the level is below the max, the cost fits the perks,
				// and the monster level meets MinLevelReq. The max check comes first and &&
				// short-circuits, so MinLevelReq is read only for a track below its maximum.
				if(!(PlayerProfile.Inst.MonsterAttackLevel >= PlayerProfile.Inst.MonsterMaxAttackLevel)
			   	 && PlayerProfile.Inst.AttackCostToUpgrade(PlayerProfile.Inst.MonsterAttackLevel) <= PlayerProfile.Inst.CurrentMonsterPerks
				 && PlayerProfile.Inst.CurrentMonsterLevel >= PlayerProfile.Inst.GetAttackUpgrade(PlayerProfile.Inst.MonsterAttackLevel).MinLevelReq)
				{
					AudioController.Play("sfx_ui_button_confirm");
					UpgradeCategory = UpgradeType.Attack;
					ActivateUpgradePopup();
				}
				break;

			case "DefenseUpBtn": //called when we click to upgrade defense
				if(!(PlayerProfile.Inst.MonsterDefenseLevel >= PlayerProfile.Inst.MonsterMaxDefenseLevel)
			    	&& PlayerProfile.Inst.DefenseCostToUpgrade(PlayerProfile.Inst.MonsterDefenseLevel) <= PlayerProfile.Inst.CurrentMonsterPerks
					&& PlayerProfile.Inst.CurrentMonsterLevel >= PlayerProfile.Inst.GetDefenseUpgrade(PlayerProfile.Inst.MonsterDefenseLevel).MinLevelReq)
				{
					AudioController.Play("sfx_ui_button_confirm");
					UpgradeCategory = UpgradeType.Defense;
					ActivateUpgradePopup();
				}
				break;

			case "NuclearUpBtn": //called when we click to upgrade nuclear	
				if(!(PlayerProfile.Inst.MonsterNuclearLevel >= PlayerProfile.Inst.MonsterMaxNuclearLevel)
			   	 && PlayerProfile.Inst.NuclearCostToUpgrade(PlayerProfile.Inst.MonsterNuclearLevel) <= PlayerProfile.Inst.CurrentMonsterPerks 
				 && PlayerProfile.Inst.CurrentMonsterLevel >= PlayerProfile.Inst.GetNuclearUpgrade(PlayerProfile.Inst.MonsterNuclearLevel).MinLevelReq)
				{
					AudioController.Play("sfx_ui_button_confirm");
					UpgradeCategory = UpgradeType.Nuclear;
					ActivateUpgradePopup();
				}
				break;

			case "DoneBtn": //called when we click "Done"
				AudioController.Play("sfx_ui_button_confirm");
				TransitionOut();
				break;
			
			case "ResetBtn": //called when player decides to reset upgrades
				// Opens the purchase screen with ResetUpgrades as its callback, so nothing is
				// cleared here.
				if(HasSpentPerks)
				{
					AudioController.Play("sfx_ui_button_confirm");
					PurchaseScreen p = (PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen");
					p.SetupResetUpgradesPurchase(ResetUpgrades);
				}
				break;
				
			case "UpgradeCancelBtn": //cancel upgrade and deactivate popup
				DeactivateUpgradePopup();
				break;

			// The stored UpgradeCategory decides which track gains a level. The popup then closes
			// and the profile is saved after every accepted upgrade.
			case "UpgradeAcceptBtn": //accepted upgrade, prep to upgrade
				AudioController.Play("sfx_ui_button_upgrade");
				switch(UpgradeCategory)
				{
				case UpgradeType.Attack:
					UpgradeAttack();
					break;
				case UpgradeType.Defense:
					UpgradeDefense();
					break;
				case UpgradeType.Nuclear:
					UpgradeNuclear();
					break;
				}
				DeactivateUpgradePopup();
				PlayerProfile.Inst.SaveLocalProfile();
				break;
				
		}
	}
	
	/// <summary>
	/// On press-down, the reset button's tweens play only when a reset is possible, matching its
	/// enabled look.
	/// </summary>
	public override void ButtonPressed(GUIButton button, bool isDown)
	{
		switch(button.name)
		{
			case "ResetBtn":
				if(HasSpentPerks && isDown)
				{
					button.ResetAndPlayTweens();
				}
				break;
		}
	}
	#endregion
	
	/// <summary>
	/// Callback from the purchase screen. A failed purchase leaves everything untouched. On
	/// success, upgrades are cleared and all three tracks are redrawn without animation.
	/// </summary>
	private void ResetUpgrades(bool success, int quantity = 1)
	{
		if(!success) { return; }
		PlayerProfile.Inst.ResetMonsterUpgrades();
		SetupButtons();
	}
	
	//Only upgrade action when upgrade is confirmed
	private void ActivateUpgradePopup()
	{
		// The popup moves to the chosen button's height relative to the attack button, so attack
		// stays at 0. Example: attack parent at y 100 and defense at y -50 place the popup at
		// -150.
		ConfirmationObject.SetActive(true);
		float height = 0;
		switch(UpgradeCategory)
		{
		case UpgradeType.Attack:
			ConfirmationTitle.text = Localization.Localize("upgrades_confirmattack");
			break;
		case UpgradeType.Defense:
			ConfirmationTitle.text = Localization.Localize("upgrades_confirmdefense");
			height = DefenseBtnSprite.transform.parent.localPosition.y - AttackBtnSprite.transform.parent.localPosition.y;
			break;
		case UpgradeType.Nuclear:
			ConfirmationTitle.text = Localization.Localize("upgrades_confirmnuclear");
			height = NuclearBtnSprite.transform.parent.localPosition.y - AttackBtnSprite.transform.parent.localPosition.y;
			break;
		}
		
		ConfirmationObject.transform.localPosition = new Vector3(0, height, 0);
	}
	
	private void DeactivateUpgradePopup()
	{
		ConfirmationObject.SetActive(false);
	}
	
	#region UpgradeTemps
	/// <summary>
	/// Raises attack by one level and redraws only that track with an animated slider. It then
	/// refreshes the perk tints and reports achievement progress as level divided by 9; for
	/// example, level 3 gives about 0.333. The same pattern follows for defense and nuclear.
	/// </summary>
	private void UpgradeAttack()
	{
		PlayerProfile.Inst.UpgradeMonsterAttack(PlayerProfile.Inst.MonsterAttackLevel + 1);
		SetAttackButton(PlayerProfile.Inst.GetAttackUpgrade(PlayerProfile.Inst.MonsterAttackLevel), true);
		RefreshPerkState();
		AchievementMgr.Inst.SetAchievementProgress("AttackFirst", (float)PlayerProfile.Inst.MonsterAttackLevel/9f);
		TutorialScreen.GodzillaUpgraded = true;
	}
	
	private void UpgradeDefense()
	{
		PlayerProfile.Inst.UpgradeMonsterDefense(PlayerProfile.Inst.MonsterDefenseLevel + 1);
		SetDefenseButton(PlayerProfile.Inst.GetDefenseUpgrade(PlayerProfile.Inst.MonsterDefenseLevel), true);
		RefreshPerkState();
		AchievementMgr.Inst.SetAchievementProgress("EarthsDefender", (float)PlayerProfile.Inst.MonsterDefenseLevel/9f);
		TutorialScreen.GodzillaUpgraded = true;
	}
	
	private void UpgradeNuclear()
	{
		PlayerProfile.Inst.UpgradeMonsterNuclear(PlayerProfile.Inst.MonsterNuclearLevel + 1);
		SetNuclearButton(PlayerProfile.Inst.GetNuclearUpgrade(PlayerProfile.Inst.MonsterNuclearLevel), true);
		RefreshPerkState();
		AchievementMgr.Inst.SetAchievementProgress("GoingNuclear", (float)PlayerProfile.Inst.MonsterNuclearLevel/9f);
		TutorialScreen.GodzillaUpgraded = true;
	}

	/// <summary>
	/// Each Get*Value helper adds an upgrade's increment to the profile's current stat, so
	/// descriptions show the value after buying. Here the result is the base tile value plus its
	/// tile damage modifier plus the increment.
	/// </summary>
	private int GetAttackOneValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.AttackOneValue 
			+ PlayerProfile.Inst.MonsterTileDamageModifiers[Defines.TileTypes.AttackOne.ToString()]
			+ upgrade;
	}
	
	private int GetAttackTwoValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.AttackTwoValue 
			+ PlayerProfile.Inst.MonsterTileDamageModifiers[Defines.TileTypes.AttackTwo.ToString()]
			+ upgrade;
	}
	
	private int GetAttackThreeValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.AttackThreeValue 
			+ PlayerProfile.Inst.MonsterTileDamageModifiers[Defines.TileTypes.AttackThree.ToString()]
			+ upgrade;
	}
	
	/// <summary>
	/// Converts a multiplier to a whole percent before adding the increment. For example, 0.25
	/// gives 25, and an increment of 5 gives 30.
	/// </summary>
	private int GetComboSplashValue(int upgrade = 0)
	{
		return Mathf.RoundToInt(PlayerProfile.Inst.MonsterComboSplashMultiplier*100) + upgrade;
	}
	
	private int GetEnrageValue(int upgrade = 0)
	{	
		// Only the part above 1 is shown. For example, a multiplier of 1.2 gives 120 - 100 = 20,
		// before the increment.
		return Mathf.RoundToInt(PlayerProfile.Inst.MonsterAttackEnrageMultiplier*100) - 100 + upgrade;
	}
	
	private int GetCriticalAttackValue(int upgrade = 0)
	{
		return Mathf.RoundToInt(PlayerProfile.Inst.MonsterCriticalAttackChance*100) + upgrade;
	}
	
	private int GetFrenzyValue(int upgrade = 0)
	{
		return Mathf.RoundToInt(PlayerProfile.Inst.MonsterFrenzyMultiplier*100) + upgrade;
	}
	
	private int GetTileHealingValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.HealthValue + PlayerProfile.Inst.MonsterHealingBonus + upgrade;
	}

	/// <summary>
	/// Max health already includes earlier upgrades, so only the new increment is added.
	/// </summary>
	private int GetMaxHealthValue(int upgrade = 0)
	{
		// uses the direct health value to avoid double-incrementing the upgrade value
		return PlayerProfile.Inst.MonsterMaxHealth + upgrade;
	}
	
	private int GetConvertValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.MonsterOverHealPerTile + upgrade;
	}
	
	private int GetDefiantValue(int upgrade = 0)
	{
		// Shows the reduction from 1 as a percent. For example, 0.8 gives 100 - 80 = 20, before
		// the increment.
		return 100 - Mathf.RoundToInt(PlayerProfile.Inst.MonsterLastStandMultiplier*100) + upgrade;
	}
	
	private int GetStunValue(int upgrade = 0)
	{
		return Mathf.RoundToInt(PlayerProfile.Inst.MonsterAttackStunChance*100) + upgrade;
	}
	
	private int GetNuclearTileValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.NuclearValue + PlayerProfile.Inst.MonsterNuclearBonus + upgrade;
	}

	private int GetBreathDamageValue(int upgrade=0)
	{
		return ((int)PlayerProfile.Inst.MonsterBreathDamage) + upgrade;
	}

	private int GetScalingBreathDamageValue(int upgrade=0)
	{
		return PlayerProfile.Inst.MonsterScalingBreathDamage + upgrade;
	}

	/// <summary>
	/// The increment is subtracted here because this upgrade shortens the power-node length.
	/// </summary>
	private int GetBlastTileValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.NuclearPowerNode 
			+ PlayerProfile.Inst.MonsterPowerNodeModifiers[Defines.TileTypes.Nuclear.ToString()]
			- upgrade;
	}
	
	private int GetNuclearRefundValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.MonsterBreathRefundValue + upgrade;
	}
	
	private int GetNuclearRefundChanceValue(int upgrade = 0)
	{
		return Mathf.RoundToInt(PlayerProfile.Inst.MonsterBreathRefundChance*100) + upgrade;
	}
	
	private int GetBlockerRemovalValue(int upgrade = 0)
	{
		return PlayerProfile.Inst.MonsterNukeBlockerRemoval + upgrade;
	}
	
	private int GetNuclearChargeMax(int upgrade = 0)
	{
		// Counts in units of 100 per charge, including one base charge. For example, 1 bonus
		// charge and an increment of 1 give 300.
		return 100 * (1 + PlayerProfile.Inst.MonsterBonusNukeCharges + upgrade);
	}
	
	private int GetNuclearStartingValue(int upgrade = 0)
	{
		// Also uses units of 100, but without the base charge. For example, 0 starting charges and
		// an increment of 1 give 100.
		return 100 * (PlayerProfile.Inst.MonsterStartingNukeCharges + upgrade);
	}
   #endregion

	/// <summary>
	/// The icon name picks the localized template and the stat that fills it. The "ATTACK" case
	/// uses the raw GlobalDamageAdd instead of a total. An unrecognized icon gives an empty
	/// description.
	/// </summary>
	private string GetUpgradeDescription(MonsterData.AttackUpgrade upgrade)
	{
		switch(upgrade.IconName)
		{
		case "ATTACK": return string.Format(Localization.Localize("upgrades_message_attack"), upgrade.GlobalDamageAdd);
		case "icon_slashdamage": return string.Format(Localization.Localize("upgrades_message_slash"), GetComboSplashValue(upgrade.CascadeSplashAdd));
		case "icon_enrage": return string.Format(Localization.Localize("upgrades_message_enrage"), GetEnrageValue(upgrade.EnrageBonusAdd));
		case "icon_critical": return string.Format(Localization.Localize("upgrades_message_criticalattack"), GetCriticalAttackValue(upgrade.CriticalStrikeChanceAdd));
		case "icon_frenzy": return string.Format(Localization.Localize("upgrades_message_frenzy"), GetFrenzyValue(upgrade.FrenzyMultiplierAdd));
		default: return string.Empty;
		}
	}

	private string GetUpgradeDescription(MonsterData.DefenseUpgrade upgrade)
	{
		switch(upgrade.IconName)
		{
		// The healing case shows the raw per-tile increment. The other cases show totals from the
		// helpers.
		case "health_hex": return string.Format(Localization.Localize("upgrades_message_healing"), upgrade.HealingAddPerTile);
		case "icon_lifesteal": return string.Format(Localization.Localize("upgrades_message_maxhp"), GetMaxHealthValue(upgrade.AdditionalHealth));
		case "icon_overheal": return string.Format(Localization.Localize("upgrades_message_convert"), GetConvertValue(upgrade.OverHealAdd));
		case "icon_laststand": return string.Format(Localization.Localize("upgrades_message_defiant"), GetDefiantValue(upgrade.DefenseMultiplierAdd));
		case "icon_stun": return string.Format(Localization.Localize("upgrades_message_stun"), GetStunValue(upgrade.StunChanceAdd));
		default: return string.Empty;
		}
	}
	
	private string GetUpgradeDescription(MonsterData.NuclearUpgrade upgrade)
	{
		switch(upgrade.IconName)
		{
		// The nuclear-tile case shows the raw increment.
		case "atomic_hex": return string.Format(Localization.Localize("upgrades_message_nucleartile"), upgrade.AddNuclearPerTile);
		case "icon_nukeboost": return string.Format(Localization.Localize("upgrades_message_atomicscaledamage"), GetScalingBreathDamageValue(upgrade.AddBreathScalingDamage));
		case "icon_overcharge": return string.Format(Localization.Localize("upgrades_message_overcharge"), GetNuclearChargeMax(upgrade.AddNukeCharge));
		case "icon_atomiccharge": return string.Format(Localization.Localize("upgrades_message_atomiccharge"), GetNuclearStartingValue(upgrade.AddStartingNukeCharge));
		case "icon_blasttile": return string.Format(Localization.Localize("upgrades_message_blastlength"), GetBlastTileValue(upgrade.DecreasePowerNodeLength));
		// This template takes two values: the refund chance percent first, then the refund amount.
		case "icon_surge": return string.Format(Localization.Localize("upgrades_message_regen"), GetNuclearRefundChanceValue(upgrade.AddNukeRefundChance), GetNuclearRefundValue(upgrade.AddNukeRefundValue));
		case "icon_pulse": return string.Format(Localization.Localize("upgrades_message_shatter"), GetBlockerRemovalValue(upgrade.AddBlockerRemoval));
		default: return string.Empty;
		}
	}
}
