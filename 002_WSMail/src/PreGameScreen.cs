/*
 * Runs the screen shown before a level starts. Setup stores the level, star count and return map,
 * loads the level definition, fills the booster slots, and draws either the challenge rewards or
 * the normal star goals and city header, then slides the panel in. Booster buttons add items to or
 * remove them from LvlPowerups, opening the purchase screen when a slot cannot supply one; the
 * purchase callback depends on purchaseIndex being set before that screen opens. Play passes
 * LvlPowerups to GameMgr.SetupLevel, removes each item from inventory, and costs one health unless
 * the level is Endless. Transitions also drive the leaderboard panel and the player header's
 * upgrade display.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class PreGameScreen : GUIPanel
{
	/// <summary>
	/// Null until Setup or SetupRetryLevel has loaded a level definition.
	/// </summary>
	public string SelectedLevel { get { return (selectedLevel == null ? null : selectedLevel.LevelID); } }

	#region Serialized fields

	[SerializeField] private GameObject NormalGoalsRoot = null;
	[SerializeField] private UILabel 	cityNameLabel = null;
	[SerializeField] private UISprite[] starSprites = null;

	/// <summary>
	/// Animates toward the next star goal the player has not yet passed, or toward their own best
	/// once all three are passed.
	/// </summary>
	[SerializeField] private NumberAnimation TargetScoreLabel = null;				// scores to target
	[SerializeField] private UISprite[] TargetStarsSprites = null;					// progress to each star

	[SerializeField] private Transform 	levelTypeRoot = null;
	[SerializeField] private UILabel 	levelTypeLabel = null;
	[SerializeField] private UISprite 	levelTypeSprite = null;
	[SerializeField] private PowerupDisplay[] powerupDisplays = null;

	[SerializeField] private GameObject boostLockedDialog = null;
	[SerializeField] private UILabel 	boostLockedLabel = null;

	[SerializeField] private GameObject ChallengeGoalsRoot;									// Root for all the challenge stuff
	[SerializeField] private UISprite[] RewardIcons;				// icon for the rewards
	[SerializeField] private UILabel[] RewardGoals;					// goal for each reward ( ie platinum 1,000,000 )
	[SerializeField] private UILabel[] RewardTitles;
	[SerializeField] private UILabel[] RewardDurations;
		[SerializeField] private Color RewardDisableColor;						// Color to tint the reward icon to if it's unavail

	public Color OrangeBorder;
	public Color CyanBorder;
	#endregion

	#region Private members
	private string playLevel = string.Empty;
	/// <summary>
	/// Kept so SetupRetryLevel can call Setup again with the same return map.
	/// </summary>
	private string returnMap = string.Empty;
	/// <summary>
	/// Best star count for the level; SetupRetryLevel only ever raises it.
	/// </summary>
	private int levelStars = 0;
	/// <summary>
	/// Items chosen for the next play. Setup replaces the list, so selections from an earlier visit
	/// are dropped.
	/// </summary>
	private List<Defines.InventoryItem> LvlPowerups;
	/// <summary>
	/// Slot whose item is being bought; CallBackPowerupPurchase reads it when the purchase screen
	/// reports back.
	/// </summary>
	private int purchaseIndex = 0;
	private LevelDef selectedLevel;
	#endregion

	public override void TransitionIn()
	{
		// Returning early stops the leaderboard and drop-in sound from starting a second time
		// while the panel is already showing.
		if(IsActive)
		{
			return;
		}

		CommonScreensMgr.Inst.SetCommonCamera(name, true);

		CommonScreensMgr.Inst.getPanel("LeaderboardScreen").TransitionIn();

		if(ShellManager.Inst != null) 
		{
			((PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader")).UpdateUpgradeDisplay(false);
		}

		AudioController.Play("sfx_ui_menu_dropin");

		base.TransitionIn();
	}

	public override void TransitionOut()
	{
		CommonScreensMgr.Inst.getPanel("LeaderboardScreen").TransitionOut();

		if(ShellManager.Inst != null) 
		{
			((PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader")).UpdateUpgradeDisplay(true);
		}

		base.TransitionOut();
	}

	public override void TransitionComplete() 
	{
		// A negative direction means the finished transition was outward, so the common camera
		// registration for this panel is released only after the slide-out ends.
		if(_transitionDir < 0) 
		{
			CommonScreensMgr.Inst.SetCommonCamera(name, false);
		}
		
		base.TransitionComplete();
	}

	public void Setup(string levelName, int currentStars, string mapName)
	{
		playLevel = levelName;
		returnMap = mapName;
		levelStars = currentStars;
		LvlPowerups = new List<Defines.InventoryItem>();
		
		// Must come first: SetupLevelPowerups and both header paths read selectedLevel.
		selectedLevel = GameMgr.Inst.LoadLevelDef(levelName);
		SetupLevelPowerups();

		if(LevelDef.IsChallengeLevel(levelName))
		{
			SetupChallengeHeader();
		}
		else
		{
			SetupTargetStars();
			SetupLevelHeader();
		}

		// If the panel is already active, TransitionIn returns at once, but the contents above
		// have still been refreshed, which is how a retry redraws an open screen.
		TransitionIn();
	}

	/// <summary>
	/// Only the Waves score type sets the type label and icon; other score types keep whatever the
	/// label showed before.
	/// </summary>
	void SetupChallengeHeader()
	{
		NormalGoalsRoot.SetActive(false);		// disable root
		ChallengeGoalsRoot.SetActive(true);		// enable challenge

		// Setup the City Name
		cityNameLabel.text = Localization.Localize("title_challengestage");

		// Score Type
		switch(selectedLevel.ScoreType)
		{
			case Defines.ScoreType.Waves:
				levelTypeLabel.text = Localization.Localize("title_endlesswaves");
				levelTypeSprite.spriteName = "AchieveIcon_Yellow";
				break;
		}
		CenterLevelTypeGroup();

		// Challenge Setup
		ChallengeData currentChallenge = ChallengeMgr.Inst.GetActiveChallenge();
		if(currentChallenge != null)
		{
			int currentScore = PlayerProfile.Inst.GetLevelScore(selectedLevel.LevelID);
			// RewardDurations, RewardIcons, RewardGoals and RewardTitles are indexed per reward,
			// so each must have at least as many entries as Rewards.
			for(int i=0; i<currentChallenge.Rewards.Length; i++)			// itterate over all our rewards
			{
				// Hidden first and shown again only for an unreached timed boost, so a duration
				// left from an earlier setup does not linger.
				RewardDurations[i].gameObject.SetActive(false);
				RewardIcons[i].spriteName = PlayerProfile.Inst.GetGenericBoostCommonSprite(currentChallenge.Rewards[i]);

				// Get the goal from our level def
				int rewardGoal = 0;
				// A fourth or later reward keeps a goal of 0, and since any score of 0 or more
				// meets it, it is drawn as already earned.
				switch(i)
				{
					case 0: rewardGoal = selectedLevel.FirstStarGoalScore; break;
					case 1: rewardGoal = selectedLevel.SecondStarGoalScore; break;
					case 2: rewardGoal = selectedLevel.ThirdStarGoalScore; break;
				}

				// With goals 40000/80000/120000 and a best of 50000, the first reward is tinted
				// and blank, while the other two show the goal word followed by 80000 and 120000.
				if(currentScore >= rewardGoal)											// if we've already passed this goal, we dont' display anything
				{
					RewardGoals[i].text = string.Empty;
					RewardIcons[i].color = RewardDisableColor;
					RewardTitles[i].text = string.Empty;
				}
				else
				{
					RewardGoals[i].text = ChallengeMgr.GetChallengeGoalSingleWordDescription(selectedLevel.ScoreType) + " " + rewardGoal;
					RewardIcons[i].color = Color.white;
					RewardTitles[i].text = PlayerProfile.Inst.GetGenericBoostTitle(currentChallenge.Rewards[i]);
					if(TimedBoost.IsValidTimedBoost(currentChallenge.Rewards[i]))		// if it's a timed boost, display the hours
					{
						RewardDurations[i].gameObject.SetActive(true);
						RewardDurations[i].text = new TimedBoost(currentChallenge.Rewards[i]).DurationInHours + "h";
					}
				}
			}
		}
	}

	public void SetupRetryLevel(bool wonLevel)
	{
		if(selectedLevel == null)
		{
			// Falls back to the game's current level when this screen was never set up before the
			// retry.
			selectedLevel = GameMgr.Inst.LoadLevelDef(GameMgr.Inst.CurrentLevel);
		}

		// Make sure that we do not cancel out a previous win with a new draw
		if(wonLevel && levelStars < GameMgr.Inst.StarsReward)
		{
			// With 2 stars held and 1 won now, levelStars stays 2; with 3 won it becomes 3.
			levelStars = GameMgr.Inst.StarsReward;
		}

		Setup(selectedLevel.LevelID, levelStars, returnMap);

		// The pre-increment stores the new count before ShowAd receives it, and the save below
		// persists it.
		WSApp.Inst.ShowAd("ad_retry_frequency", ++PlayerProfile.Inst.MyData.AdRetryOccurrences);

		PlayerProfile.Inst.SaveLocalProfile();
	}

	/// <summary>
	/// Comparisons are strict. With goals 1000/2000/3000 and a best of 2500, the label animates to
	/// 3000 and all three target stars are filled; the first target star is always filled.
	/// </summary>
	void SetupTargetStars()
	{
		int levelScore = PlayerProfile.Inst.GetLevelScore(selectedLevel.LevelID);

		if(levelScore > selectedLevel.ThirdStarGoalScore)
		{
			TargetScoreLabel.UpdateDestinationDynamically(levelScore);
		}
		else if(levelScore > selectedLevel.SecondStarGoalScore)
		{
			TargetScoreLabel.UpdateDestinationDynamically(selectedLevel.ThirdStarGoalScore);
		}
		else if(levelScore > selectedLevel.FirstStarGoalScore)
		{
			TargetScoreLabel.UpdateDestinationDynamically(selectedLevel.SecondStarGoalScore);
		}
		else
		{
			TargetScoreLabel.UpdateDestinationDynamically(selectedLevel.FirstStarGoalScore);
		}

		TargetStarsSprites[0].spriteName = "star_filled";
		TargetStarsSprites[1].spriteName = (levelScore > selectedLevel.FirstStarGoalScore ? "star_filled" : "star_empty");
		TargetStarsSprites[2].spriteName = (levelScore > selectedLevel.SecondStarGoalScore ? "star_filled" : "star_empty");
	}

	void SetupLevelHeader()
	{
		NormalGoalsRoot.SetActive(true);		// enable root
		ChallengeGoalsRoot.SetActive(false);	// disable challenge
		
		if(selectedLevel != null)
		{
			string cityName = string.Empty;
			// A city not listed leaves the key empty, so only the level number shows.
			switch(selectedLevel.City)
			{
			case Defines.Cities.SanFrancisco:
				cityName = "city_sanfrancisco";
				break;
			case Defines.Cities.SanFranciscoWater:
				cityName = "city_sanfrancisco_water";
				break;
			case Defines.Cities.Tokyo:
				cityName = "city_tokyo";
				break;
			case Defines.Cities.TokyoWater:
				cityName = "city_tokyo_water";
				break;
			}
			
			// Takes LevelID from its sixth character on and strips leading zeros, so "007" there
			// shows as "7"; an ID shorter than five characters makes Substring throw.
			cityNameLabel.text = Localization.Localize(cityName) + "  " + selectedLevel.LevelID.Substring(5).TrimStart('0');
			
			int currentScore = PlayerProfile.Inst.GetLevelScore(selectedLevel.LevelID);
			// Unlike SetupTargetStars, these checks include the goal itself, so a score equal to a
			// goal counts as earned.
			starSprites[0].GetComponent<UISprite>().alpha = (currentScore >= selectedLevel.FirstStarGoalScore ? 255 : 0);
			starSprites[1].GetComponent<UISprite>().alpha = (currentScore >= selectedLevel.SecondStarGoalScore ? 255 : 0);
			starSprites[2].GetComponent<UISprite>().alpha = (currentScore >= selectedLevel.ThirdStarGoalScore ? 255 : 0);
			
			// Normal and Endless share the same text and icon; an unlisted type keeps the previous
			// label.
			switch(selectedLevel.LevelType)
			{
			case Defines.LevelType.Normal:
				levelTypeLabel.text = Localization.Localize("title_defeatenemies");
				levelTypeSprite.spriteName = "Icon_godzillahead_flat";
				break;
			case Defines.LevelType.Endless:
				levelTypeLabel.text = Localization.Localize("title_defeatenemies");
				levelTypeSprite.spriteName = "Icon_godzillahead_flat";
				break;
			case Defines.LevelType.Boss:
				levelTypeLabel.text = Localization.Localize("title_defeatboss");
				levelTypeSprite.spriteName = "icon_bossfight";
				break;
			case Defines.LevelType.MoveLimit:
				levelTypeLabel.text = Localization.Localize("title_movelimit");
				levelTypeSprite.spriteName = "Icon_match_flat";
				break;
			case Defines.LevelType.Objective:
				levelTypeLabel.text = Localization.Localize("title_matchobjective");
				levelTypeSprite.spriteName = "icon_drop";
				break;
			case Defines.LevelType.Timed:
				levelTypeLabel.text = Localization.Localize("title_timelimit");
				levelTypeSprite.spriteName = "icon_time_flat";
				break;
			}
			
			CenterLevelTypeGroup();
		}
	}

	void CenterLevelTypeGroup()
	{
		// Done before measuring so the sprite's width is its native size.
		levelTypeSprite.MakePixelPerfect();												// make our icon sprite pixel perfect
		// With label width 200, label x 40 and sprite width 40, totalWidth is 200 and the root
		// moves to x = -100.
		float totalWidth = levelTypeLabel.width + levelTypeLabel.transform.localPosition.x - levelTypeSprite.width;				// figure out our width
		Vector3 parentPos = levelTypeRoot.localPosition;								// move our root game object to it's width
		parentPos.x = -totalWidth / 2;
		levelTypeRoot.localPosition = parentPos;
	}

	public void SetupLevelPowerups()
	{
		// Assumes LevelPowerups has at least as many entries as there are displays; a NoItem entry
		// hides that slot.
		for(int i=0; i<powerupDisplays.Length; i++)
		{
			if(selectedLevel.LevelPowerups[i] != Defines.InventoryItem.NoItem)
			{
				powerupDisplays[i].gameObject.SetActive(true);
				powerupDisplays[i].BindTo(selectedLevel.LevelPowerups[i]);
			}
			else
			{
				powerupDisplays[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Closes the innermost layer only: an open sub-panel takes priority, then the locked-boost
	/// dialog, then the panel itself.
	/// </summary>
	protected override void OnBackButton()
	{
		// If a sub-panel is open, we are being asked to close it, do not close the main panel
		if(CommonScreensMgr.Inst.IsPanelActive("PurchaseScreen") 
		|| CommonScreensMgr.Inst.IsPanelActive("UnlockGateScreen")
		|| CommonScreensMgr.Inst.IsPanelActive("GoalPopup"))
		{
			return;
		}

		if(boostLockedDialog.activeSelf)
		{
			AudioController.Play("sfx_ui_button_cancel");
			boostLockedDialog.SetActive(false);
		}
		else
		{
			AudioController.Play("sfx_ui_button_cancel");
			TransitionOut();
			// In the Game scene, leaving this panel also sends the player back to the map.
			if(Application.loadedLevelName == "Game")
			{
				GameMgr.Inst.ReturnToMap(false);
			}
		}
	}

	public override void ButtonClicked(GUIButton button)
	{
		// Ignores clicks while the panel is sliding in either direction.
		if(_transitionDir != 0) 
		{
			return;
		}

		switch(button.name) 
		{
		case "PlayBtn":
			AudioController.Play("sfx_ui_button_confirm");
			// Endless levels can be started with zero health.
			if(PlayerProfile.Inst.CurrentHealth > 0 || selectedLevel.LevelType == Defines.LevelType.Endless)
			{
				TransitionOut();
				// SetupLevel receives the list before the items are taken from inventory, and the
				// Endless check below reads the type SetupLevel has just set.
				GameMgr.Inst.SetupLevel(playLevel, returnMap, levelStars, false, LvlPowerups);

				foreach(Defines.InventoryItem item in LvlPowerups)
				{
					PlayerProfile.Inst.RemoveInventory(item);
				}

				if(GameMgr.Inst.LevelType != Defines.LevelType.Endless)
				{
					PlayerProfile.Inst.ModifyHealth(-1);
				}
			}
			else
			{
				((UnlockGateScreen)CommonScreensMgr.Inst.getPanel("UnlockGateScreen")).PromptStamina(CallBackRefillStaminaPurchase);
			}
			break;
			
		case "BackBtn":
			OnBackButton();
			break;
			
		case "PowerupBtn_zero":
			PowerupButtonPressed(0);
			break;
		case "PowerupBtn_one":
			PowerupButtonPressed(1);
			break;
		case "PowerupBtn_two":
			PowerupButtonPressed(2);
			break;
		case "PowerupBtn_three":
			PowerupButtonPressed(3);
			break;
		case "PowerupBtn_four":
			PowerupButtonPressed(4);
			break;
			
		case "AcceptLockedBtn":
		case "CloseLockedBtn":
            AudioController.Play("sfx_ui_button_cancel");
			boostLockedDialog.SetActive(false);
			break;
			
		case "LockBtn_zero":
			AudioController.Play("sfx_ui_button_confirm");
			boostLockedLabel.text = string.Format(Localization.Localize("message_boostlocked"), GameMgr.Inst.BoostUnlockedStage(selectedLevel.LevelPowerups[0]));
			boostLockedDialog.SetActive(true);
			break;
			
		case "LockBtn_one":
			AudioController.Play("sfx_ui_button_confirm");
			boostLockedLabel.text = string.Format(Localization.Localize("message_boostlocked"), GameMgr.Inst.BoostUnlockedStage(selectedLevel.LevelPowerups[1]));
			boostLockedDialog.SetActive(true);
			break;
			
		case "LockBtn_two":
			AudioController.Play("sfx_ui_button_confirm");
			boostLockedLabel.text = string.Format(Localization.Localize("message_boostlocked"), GameMgr.Inst.BoostUnlockedStage(selectedLevel.LevelPowerups[2]));
			boostLockedDialog.SetActive(true);
			break;
			
		case "LockBtn_three":
			AudioController.Play("sfx_ui_button_confirm");
			boostLockedLabel.text = string.Format(Localization.Localize("message_boostlocked"), GameMgr.Inst.BoostUnlockedStage(selectedLevel.LevelPowerups[3]));
			boostLockedDialog.SetActive(true);
			break;
			
		case "RequestHealthBtn":
			AudioController.Play("sfx_ui_button_confirm");
			// Grants 5 health directly, with no purchase.
			PlayerProfile.Inst.ModifyHealth(5);
			break;
			
		case "GoalsBtn":
			AudioController.Play("sfx_ui_button_confirm");
			CommonScreensMgr.Inst.getPanel("GoalPopup").TransitionIn();
			break;
		}
	}
	
	void PowerupButtonPressed(int index)
	{
		// A slot already chosen is unselected; Remove takes out only one occurrence if two slots
		// share an item.
		if(LvlPowerups.Contains(selectedLevel.LevelPowerups[index]))
		{
			AudioController.Play("sfx_ui_button_back");
			powerupDisplays[index].DisableRequest();
			LvlPowerups.Remove(selectedLevel.LevelPowerups[index]);
		}
		else if(powerupDisplays[index].RequestPowerup())
		{
			AudioController.Play("sfx_ui_button_confirm");
			LvlPowerups.Add(selectedLevel.LevelPowerups[index]);
		}
		else
		{
			purchaseIndex = index;
			((PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen")).SetupPowerupPurchase(selectedLevel.LevelPowerups[index], 3, CallBackPowerupPurchase);
		}
	}
	
	/// <summary>
	/// The default quantity matches the 3 offered in PowerupButtonPressed.
	/// </summary>
	public void CallBackPowerupPurchase(bool success, int quantity = 3)
	{
		if(!success)
			return;
		
		Defines.InventoryItem isolated = selectedLevel.LevelPowerups[purchaseIndex];
		PlayerProfile.Inst.AddInventory(isolated, quantity);
		// The bought item is selected for play right away, without a second press.
		LvlPowerups.Add(isolated);
		
		// Active displays are reset and the bought slot requested again so it shows the new count
		// as selected.
		foreach(PowerupDisplay display in powerupDisplays)
		{
			if(display.gameObject.activeInHierarchy)
				display.Reset();
		}
		
		powerupDisplays[purchaseIndex].RequestPowerup();
	}

	void CallBackRefillStaminaPurchase(bool success)
	{
		if(!success)
			return;

		// A successful refill adds the same 5 health as RequestHealthBtn.
		PlayerProfile.Inst.ModifyHealth(5);
	}
}
