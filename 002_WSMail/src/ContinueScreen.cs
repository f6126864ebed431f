/*
 * A failure panel shown when a level ends without success. TransitionIn reads the level result,
 * sets the title and encouragement text, and picks a continue bonus. It then gives that bonus and
 * PurchaseContinueCallback to the purchase panel. Endless levels then show challenge rewards;
 * other types show the wave and score. The bonus comes from remote config keys chosen by level
 * type and failure reason, then is coerced to a type that fits that level. Retry and quit go
 * through a warning popup; a successful purchase resumes the level with the chosen bonus.
 */
using System;
using UnityEngine;

public class ContinueScreen : GUIPanel 
{
	/// <summary>
	/// Keys read from WSApp.Inst.WSFuse.GameConfig; each value is the name of a ContinueBonuses
	/// member.
	/// </summary>
	const string FUSE_MOVES_LVL_DIED = "cb_moves_died";
	const string FUSE_MOVES_LVL_NOMOVES = "cb_moves_outofmoves";

	const string FUSE_TIMED_LVL_DIED = "cb_timed_died";
	const string FUSE_TIMED_LVL_NOTIME = "cb_timed_outoftime";

	const string FUSE_NORMAL_LVL_DIED = "cb_normal_died";

    [SerializeField] private GameObject NormalLevelGroup = null;
    [SerializeField] private GameObject ChallengeLevelGroup = null;
    [SerializeField] private UILocalize FailureTitleLoc = null;
    [SerializeField] private UILabel WaveLabel = null;
    [SerializeField] private NumberAnimation CurrentScoreLabel = null;
    [SerializeField] private GameObject ContinueBtnObject = null;
	[SerializeField] private Vector3 GoalPosition = new Vector3();
	[SerializeField] private UILabel EncourageLabel = null;
    [SerializeField] private UISprite[] ChallengeRewardSprites = null;
    [SerializeField] private UILabel[] ChallengeThresholdLabels = null;
    [SerializeField] private UILabel[] ChallengeRewardDurations = null;
    [SerializeField] private GameObject[] ChallengeAwardedGroups = null;
    [SerializeField] private Color ChallengeDimColor = new Color();
    [SerializeField] private UILabel ChallengeScoreType = null;
    [SerializeField] private NumberAnimation ChallengeScoreValue = null;

	/// <summary>
	/// Both are set during TransitionIn. continueBonus is reused by the Continue button and by
	/// ReturnToGame.
	/// </summary>
	Defines.LevelResultEnum failureCondition;
	Defines.ContinueBonuses continueBonus;

	bool DisplayWavesAsProgress
	{
		// Objective and Endless levels show only the current wave; other types show
		// "current/total".
		get { return GameMgr.Inst.LevelType != Defines.LevelType.Objective && GameMgr.Inst.LevelType != Defines.LevelType.Endless; }
	}

    public override void TransitionIn()
    {
		// Must be set before DisplayFailureAndEncouragement, which switches on it.
		failureCondition = GameMgr.Inst.LevelResult;

		DisplayFailureAndEncouragement();
		// Runs before SetupContinuePurchase because that call takes continueBonus.
		DetermineCurrentContinueBonus();
		((PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen")).SetupContinuePurchase(continueBonus, PurchaseContinueCallback);
        
         if (GameMgr.Inst.LevelType == Defines.LevelType.Endless) {

             SetupChallengeContinue();
         } else {
             SetupNormalLevelContinue();
         }
        
        

        // The board stays disabled until ReturnToGame enables it again.
        GameBoard.Inst.EnableGameBoard(false);
		AudioController.Play( "sfx_ui_level_failedstinger" );
        base.TransitionIn();
    }

	private void DetermineCurrentContinueBonus()
	{
		continueBonus = Defines.ContinueBonuses.None;

		switch (GameMgr.Inst.LevelType)
		{
			case Defines.LevelType.MoveLimit:
			{
				continueBonus = GetMovesLevelBonus();
				break;
			}
			case Defines.LevelType.Timed:
			{
				continueBonus = GetTimedLevelBonus();
				break;
			}
			default:
			{
				continueBonus = GetNormalLevelBonus();
				break;
			}
		}
	}
    
	private Defines.ContinueBonuses GetMovesLevelBonus()
	{
		// Defaults to MoreMoves, and config overrides it only for NoMoves or NoHealth. A result of
		// MoreTime or None, including an unknown name, falls back to MoreMoves. A config value of
		// "MoreTime" therefore gives MoreMoves.
		Defines.ContinueBonuses bonus = Defines.ContinueBonuses.MoreMoves;

		if (WSApp.Inst.WSFuse.GameConfig != null)
		{
			switch(GameMgr.Inst.LevelResult)
			{
				case Defines.LevelResultEnum.NoMoves:
				{
					bonus = GetBonusTypeFromKey( WSApp.Inst.WSFuse.GameConfig[FUSE_MOVES_LVL_NOMOVES] );
					break;
				}
				case Defines.LevelResultEnum.NoHealth:
				{
					bonus = GetBonusTypeFromKey( WSApp.Inst.WSFuse.GameConfig[FUSE_MOVES_LVL_DIED] );
					break;
				}
			}
		}

		if (bonus == Defines.ContinueBonuses.MoreTime || bonus == Defines.ContinueBonuses.None)
		{
			bonus = Defines.ContinueBonuses.MoreMoves;
		}

		return bonus;
	}

		private Defines.ContinueBonuses GetTimedLevelBonus()
	{
		// Mirrors the moves case: config applies for NoTime or NoHealth. MoreMoves or None falls
		// back to MoreTime.
		Defines.ContinueBonuses bonus = Defines.ContinueBonuses.MoreTime;

		if (WSApp.Inst.WSFuse.GameConfig != null)
		{
			switch(GameMgr.Inst.LevelResult)
			{
				case Defines.LevelResultEnum.NoTime:
				{
					bonus = GetBonusTypeFromKey( WSApp.Inst.WSFuse.GameConfig[FUSE_TIMED_LVL_NOTIME] );
					break;
				}
				case Defines.LevelResultEnum.NoHealth:
				{
					bonus = GetBonusTypeFromKey( WSApp.Inst.WSFuse.GameConfig[FUSE_TIMED_LVL_DIED] );
					break;
				}
			}
		}

		if (bonus == Defines.ContinueBonuses.MoreMoves || bonus == Defines.ContinueBonuses.None)
		{
			bonus = Defines.ContinueBonuses.MoreTime;
		}

		return bonus;
	}
	
	private Defines.ContinueBonuses GetNormalLevelBonus()
	{
		// Config applies only for NoHealth. None, MoreTime, MoreMoves and Health are all replaced
		// by AtomicPower, so only the other bonus types survive.
		Defines.ContinueBonuses bonus = Defines.ContinueBonuses.AtomicPower;

		if (WSApp.Inst.WSFuse.GameConfig != null)
		{
			switch(GameMgr.Inst.LevelResult)
			{
				case Defines.LevelResultEnum.NoHealth:
				{
					bonus = GetBonusTypeFromKey( WSApp.Inst.WSFuse.GameConfig[FUSE_NORMAL_LVL_DIED] );
					break;
				}
			}
		}

		if (bonus == Defines.ContinueBonuses.None || bonus == Defines.ContinueBonuses.MoreTime || bonus == Defines.ContinueBonuses.MoreMoves || bonus == Defines.ContinueBonuses.Health)
		{
			bonus = Defines.ContinueBonuses.AtomicPower;
		}

		return bonus;
	}

	private Defines.ContinueBonuses GetBonusTypeFromKey(string key)
	{
		// An exact, case-sensitive match with the name of enum value 0 to 7 returns that value.
		// Anything else returns None, which each caller replaces with its default.
		for (int i = 0; i < 8; ++i)
		{
			if (key == ((Defines.ContinueBonuses)i).ToString())
			{
				return (Defines.ContinueBonuses)i;
			}
		}

		return Defines.ContinueBonuses.None;
	}


    public override void TransitionOut()
    {
        // Also closes the purchase panel opened during TransitionIn.
        CommonScreensMgr.Inst.getPanel("PurchaseScreen").TransitionOut();
        base.TransitionOut();
    }

    private void SetupChallengeContinue()
    {
        SetupChallengeScoreDisplay();
        DisplayChallengeRewards();
        SetupRewardEarnedStates();
        ChallengeLevelGroup.SetActive(true);
        NormalLevelGroup.SetActive(false);
    }

    private void SetupNormalLevelContinue()
    {
        SetupNormalScoreDisplay();
        ChallengeLevelGroup.SetActive(false);
        NormalLevelGroup.SetActive(true);
    }

    private void SetupNormalScoreDisplay()
    {
        DisplayCurrentWave();
        CurrentScoreLabel.UpdateDestinationDynamically(GameMgr.Inst.LevelScore, true);
    }

    private void DisplayCurrentWave()
    {
		if (DisplayWavesAsProgress)
		{
           // GroupsDestroyed + 1 is the current wave, counted from 1: 2 of 5 destroyed shows
           // "03/05".
           WaveLabel.text = (ObjectiveMgr.Inst.GroupsDestroyed + 1).ToString("D2") + "/" + GameMgr.Inst.NumObjectives.ToString("D2");
		}
		else
		{
           WaveLabel.text = (ObjectiveMgr.Inst.GroupsDestroyed + 1).ToString("D2");
		}
    }

    private void SetupChallengeScoreDisplay()
    {
        // Only the Waves score type fills the challenge labels; other types leave them unchanged.
        switch (GameMgr.Inst.ScoreType)
        {
            case Defines.ScoreType.Waves:
                SetupChallengeScoreAsWaves();
                break;
        }
    }

    private void SetupChallengeScoreAsWaves()
    {
        ChallengeScoreType.text = Localization.Localize("title_wave");
        ChallengeScoreValue.UpdateDestinationDynamically(GameMgr.Inst.LevelScore, true);
    }

    private void DisplayChallengeRewards()
    {
        ChallengeData cData = ChallengeMgr.Inst.GetActiveChallenge();
        // Reward i fills slot i of the parallel sprite, duration and threshold arrays, so Rewards
        // must not be longer than they are. Slots 0 to 2 take the first, second and third star
        // goals.
        for (int i = 0; i < cData.Rewards.Length; i++)
        {
            ChallengeRewardSprites[i].spriteName = PlayerProfile.Inst.GetGenericBoostCommonSprite(cData.Rewards[i]);
            if (TimedBoost.IsValidTimedBoost(cData.Rewards[i]))
            {
                ChallengeRewardDurations[i].gameObject.SetActive(true);
                // Timed boosts show their duration with an "h" suffix, such as "24h".
                ChallengeRewardDurations[i].text = new TimedBoost(cData.Rewards[i]).DurationInHours.ToString() + "h";
            }
            else
            {
                ChallengeRewardDurations[i].gameObject.SetActive(false);
            }

            switch (i)
            {
                case 0:
                    ChallengeThresholdLabels[i].text = ChallengeMgr.GetChallengeGoalSingleWordDescription(GameMgr.Inst.ScoreType) + " " + GameMgr.Inst.FirstStarGoal.ToString();         
                    break;
                case 1:
                    ChallengeThresholdLabels[i].text = ChallengeMgr.GetChallengeGoalSingleWordDescription(GameMgr.Inst.ScoreType) + " " + GameMgr.Inst.SecondStarGoal.ToString();
                    break;
                case 2:
                    ChallengeThresholdLabels[i].text = ChallengeMgr.GetChallengeGoalSingleWordDescription(GameMgr.Inst.ScoreType) + " " + GameMgr.Inst.ThirdStarGoal.ToString();
                    break;
            }
        }
    }

    private void SetupRewardEarnedStates()
    {
        SetupSingleRewardState(0, GameMgr.Inst.FirstStarGoal);
        SetupSingleRewardState(1, GameMgr.Inst.SecondStarGoal);
        SetupSingleRewardState(2, GameMgr.Inst.ThirdStarGoal);
    }

    private void SetupSingleRewardState(int rewardIndex, int achieveScore)
    {
        // The previous best is checked first, so a reward from an earlier attempt shows dimmed
        // rather than newly earned. With goals 10/20/30, previous 15 and current 25: slot 0 is
        // previous, slot 1 is current and slot 2 is locked.
        if (GameMgr.Inst.PreviousScore >= achieveScore)
        {
            DisplayRewardAsPreviouslyAchieved(rewardIndex);
        }
        else
        {
            if (GameMgr.Inst.LevelScore >= achieveScore)
            {
                DisplayRewardAsCurrentlyAchieved(rewardIndex);
            }
            else
            {
                DisplayRewardAsLocked(rewardIndex);
            }
        }
    }

    private void DisplayRewardAsPreviouslyAchieved(int rewardIndex)
    {
        // Previously earned rewards hide their duration and threshold and are drawn in
        // ChallengeDimColor.
        ChallengeRewardDurations[rewardIndex].gameObject.SetActive(false);
        ChallengeThresholdLabels[rewardIndex].gameObject.SetActive(false);
        ChallengeRewardSprites[rewardIndex].color = ChallengeDimColor;
        ChallengeAwardedGroups[rewardIndex].SetActive(false);
    }

    private void DisplayRewardAsCurrentlyAchieved(int rewardIndex)
    {
        ChallengeThresholdLabels[rewardIndex].gameObject.SetActive(false);
        ChallengeRewardSprites[rewardIndex].color = Color.white;
        ChallengeAwardedGroups[rewardIndex].SetActive(true);
    }

    private void DisplayRewardAsLocked(int rewardIndex)
    {
        ChallengeThresholdLabels[rewardIndex].gameObject.SetActive(true);
        ChallengeRewardSprites[rewardIndex].color = Color.white;        
        ChallengeAwardedGroups[rewardIndex].SetActive(false);
    }

    private void DisplayFailureAndEncouragement()
    {
		EncourageLabel.gameObject.SetActive(true);
		// Counts the current wave as left: with 5 objectives and 4 destroyed, wavesleft is 1,
		// which picks the final-wave message.
		int wavesleft = (GameMgr.Inst.NumObjectives - ObjectiveMgr.Inst.GroupsDestroyed);
		switch(failureCondition)
		{
			case Defines.LevelResultEnum.NoHealth:
			{
				FailureTitleLoc.key = "end_nohealth";

				switch( GameMgr.Inst.LevelType )
				{
					case Defines.LevelType.Normal:
					case Defines.LevelType.Boss:
					{
						EncourageLabel.text = GetEncourageWavesString(wavesleft);
						break;
					}
					case Defines.LevelType.MoveLimit:
					{
						EncourageLabel.text = string.Format(Localization.Localize( "end_encouragemoves" ), ObjectiveMgr.Inst.GetMovesString());
						break;
					}
					case Defines.LevelType.Timed:
					{
						EncourageLabel.text = string.Format(Localization.Localize( "end_encouragetime" ), ObjectiveMgr.Inst.GetTimeString());
						break;
					}
					// Objective levels hide the text and show the goal overlay at GoalPosition
					// instead.
					case Defines.LevelType.Objective:
					{
						EncourageLabel.gameObject.SetActive(false);
						GoalSubPanel goal = ((GoalSubPanel)CommonScreensMgr.Inst.getPanel("GoalSubScreen"));
						goal.UpdateGoals();
						goal.ActivateGoalOverlay(GoalPosition, false);
						break;
					}

                    case Defines.LevelType.Endless:
                    {
                        EncourageLabel.gameObject.SetActive(false);
                        break;
                    }
				}
				break;
			}
			case Defines.LevelResultEnum.NoMoves:
			{
				FailureTitleLoc.key = "end_nomoves";
				EncourageLabel.text = GetEncourageWavesString(wavesleft);
				break;
			}
			case Defines.LevelResultEnum.NoTime:
			{
				FailureTitleLoc.key = "end_notime";
				EncourageLabel.text = GetEncourageWavesString(wavesleft);
				break;
			}
			case Defines.LevelResultEnum.Forfeit:
			{
				FailureTitleLoc.key = "end_surrender";
				break;
			}
			case Defines.LevelResultEnum.BoardStuck:
			{
				// A stuck board reuses the no-moves title.
				FailureTitleLoc.key = "end_nomoves";
				break;
			}
		}
		// Applies whichever title key was chosen above.
		FailureTitleLoc.Localize();
    }

	private string GetEncourageWavesString(int waves)
	{
		// Exactly one wave left uses its own message; other counts go into the
		// "end_encouragewaves" format.
		if (waves == 1)
		{
			return Localization.Localize("end_encouragewavesfinal");
		}
		return string.Format(Localization.Localize( "end_encouragewaves" ), waves);
	}

    public override void ButtonClicked(GUIButton button)
    {
		// Clicks are ignored while _transitionDir is non-zero.
		if (_transitionDir != 0)
		{
			return;
		}

        switch (button.name)
        {
			case "ContinueBtn":
			{
				((PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen")).SetupContinuePurchase(continueBonus, PurchaseContinueCallback);
				AudioController.Play("sfx_ui_button_confirm");
				break;
			}
			case "RetryBtn":
			{
				AudioController.Play("sfx_ui_button_confirm");
				// Retry and Quit run only after the player confirms in the warning popup.
				GameSystem.Inst.WarningPopup.Activate(Retry, Localization.Localize("message_loselife"));
				break;
			}
			case "BackBtn":
			case "QuitBtn":
			{
				AudioController.Play("sfx_ui_button_back");
				GameSystem.Inst.WarningPopup.Activate(Quit, Localization.Localize("message_loselife"));
				break;
			}
			case "DoneBtn":
			{
				AudioController.Play("sfx_ui_button_confirm");
				// The challenge is ended on CoroutineMgr's object, so it does not depend on this
				// panel staying active.
				CoroutineMgr.Inst.StartCoroutine(GameSystem.Inst.PausePanel.EndChallenge());
				TransitionOut();
				break;
			}
        }
    }

    private void Retry()
    {
        CommonScreensMgr.Inst.getPanel("GoalSubScreen").TransitionOut();
        TransitionOut();
		
		// When the shell was skipped there is no pre-game screen to retry from, so it returns to
		// the map.
		if (!SetupController.Inst.SkippedShell)
		{
			((PreGameScreen)CommonScreensMgr.Inst.getPanel("PreGameScreen")).SetupRetryLevel(false);
		}
		else
		{
			GameMgr.Inst.ReturnToMap(false);
		}
    }

    private void Quit()
    {
        GameMgr.Inst.ReturnToMap(false);
        
        CommonScreensMgr.Inst.getPanel("GoalSubScreen").TransitionOut();
        TransitionOut();
    }

    /// <summary>
    /// If continued is false, the player's turn restarts. If true, the level resumes with
    /// continueBonus. Either way the board is enabled and both panels close.
    /// </summary>
    private void ReturnToGame(bool continued)
    {
		GameSystem.Inst.PauseGame(false);

        if (!continued)
        {
            CombatFSM.Inst.SetTransition(Transition.StartPlayerTurn);
        }
        else
        {
			GameSystem.Inst.ResumeLevel(continueBonus);
        }
		
		GameBoard.Inst.EnableGameBoard(true);

		CommonScreensMgr.Inst.getPanel("GoalSubScreen").TransitionOut();
        TransitionOut();
    }

    public void PurchaseContinueCallback(bool success, int quantity=1)
    {
        // A failed purchase leaves this screen open.
        if (success)
        {
            ReturnToGame(true);
        }
    }
}
