/*
 * The pause menu shown during a level. On entry it refreshes and shows the goal overlay, fills in
 * the wave counter, score and three star icons, picks the challenge or normal button group, pauses
 * the game and binds the volume sliders to the audio categories. Back or resume saves the volumes
 * and resumes play. Retry and quit go through a warning popup whose confirm callback closes this
 * screen and the goal overlay. Done ends an endless challenge through a coroutine that waits for a
 * suitable game state before winning the level.
 */
using System.Collections;
using UnityEngine;

public class GamePausedScreen : GUIPanel
{
    [SerializeField]
    private NumberAnimation CurrentScoreAnim = null;
    [SerializeField]
    private UILabel WaveLabel = null;
    [SerializeField]
    private UISprite[] CurrentStarsSprites = null;

    [SerializeField]
    private GameObject NormalLevelGroup = null;
    [SerializeField]
    private GameObject ChallengeLevelGroup = null;    
    [SerializeField]
    private UISlider SfxSlider = null;
    [SerializeField]
    private UISlider MusicSlider = null;
    [SerializeField]
    private Vector3 GoalPosition = Vector3.zero;

    public override void TransitionIn()
    {
                                    
        // Needs a "GoalSubScreen" panel of type GoalSubPanel. Its goals are updated before the
        // overlay is moved and shown.
        GoalSubPanel panel = CommonScreensMgr.Inst.getPanel("GoalSubScreen") as GoalSubPanel;
        panel.UpdateGoals();
        panel.ActivateGoalOverlay(GoalPosition);

        // Objective and endless levels show only the current wave. Other level types add the
        // total, so 2 groups destroyed out of 5 shows "03/05".
        if (GameMgr.Inst.LevelType == Defines.LevelType.Objective || GameMgr.Inst.LevelType == Defines.LevelType.Endless)
        {
            WaveLabel.text = (ObjectiveMgr.Inst.GroupsDestroyed + 1).ToString("D2");
        }
        else
        {
            WaveLabel.text = (ObjectiveMgr.Inst.GroupsDestroyed + 1).ToString("D2") + "/" + GameMgr.Inst.NumObjectives.ToString("D2");
        }

		if (GameMgr.Inst.LevelType == Defines.LevelType.Endless)
		{
            SetupChallengeComponents();
		}
		else
		{
            SetupNormalLevelComponents();
		}

		GameSystem.Inst.PauseGame(true);

		int currentScore = GameMgr.Inst.LevelScore;
       
		CurrentScoreAnim.UpdateDestinationDynamically(currentScore, false);
        // A star fills only when the score is strictly above its goal; a score equal to the goal
        // leaves it empty.
        CurrentStarsSprites[0].spriteName = currentScore > GameMgr.Inst.FirstStarGoal ? "star_filled" : "star_empty";
        CurrentStarsSprites[1].spriteName = currentScore > GameMgr.Inst.SecondStarGoal ? "star_filled" : "star_empty";
        CurrentStarsSprites[2].spriteName = currentScore > GameMgr.Inst.ThirdStarGoal ? "star_filled" : "star_empty";

        EventDelegate.Add(MusicSlider.onChange, OnMusicChange);
        EventDelegate.Add(SfxSlider.onChange, OnSfxChange);
        
        // The sliders start from the audio categories' current volumes, not from the saved
        // profile.
        MusicSlider.value = AudioController.GetCategoryVolume("Music");
        SfxSlider.value = AudioController.GetCategoryVolume("SFX");

        
        base.TransitionIn();
    }

    private void SetupChallengeComponents()
    {
        ChallengeLevelGroup.SetActive(true);
        NormalLevelGroup.SetActive(false);
    }

    private void SetupNormalLevelComponents()
    {
        ChallengeLevelGroup.SetActive(false);
        NormalLevelGroup.SetActive(true);
    }

    public void OnMusicChange()
    {
        // Both slider handlers do nothing when the scene has no object named "AudioController".
        if (GameObject.Find("AudioController") != null)
        {
            PlayerProfile.Inst.MusicVolume = MusicSlider.value;
            UpdateMusicVolume(MusicSlider.value);
        }
    }

    public void OnSfxChange()
    {
        if (GameObject.Find("AudioController") != null)
        {
            PlayerProfile.Inst.SFXVolume = SfxSlider.value;
            UpdateSfxVolume(SfxSlider.value);
        }
    }
    
    /// <summary>
    /// Clamps the value to 0..1 before storing it, so 1.2 becomes 1. With setOptions the slider is
    /// also moved to match.
    /// </summary>
    public void UpdateMusicVolume(float value, bool setOptions = false)
    {
        
        if (value < 0) value = 0;
        if (value > 1) value = 1;

        PlayerProfile.Inst.MusicVolume = value;
        AudioController.SetCategoryVolume("Music", value);

        if (setOptions)
        {
            MusicSlider.value = value;
        }
    }
    
    /// <summary>
    /// Unlike the music version, this does not write the profile; OnSfxChange stores the value
    /// first. Playing a confirm sound after each change lets the player hear the new level.
    /// </summary>
    public void UpdateSfxVolume(float value, bool setOptions = false)
    {
        
        if (value < 0) value = 0;
        if (value > 1) value = 1;

        AudioController.SetCategoryVolume("SFX", value);

        if (setOptions)
        {
            SfxSlider.value = value;
        }

        AudioController.Play("sfx_ui_button_confirm");
    }

    /// <summary>
    /// Handles the back button when it is pressed. Saves the current volume settings, resumes the game
    /// and closes the pause screen together with the goal overlay.
    /// </summary>
    protected override void OnBackButton()
    {
        // A back press is ignored while the warning popup is up, so it cannot resume play under an
        // open retry or quit prompt.
        if (GameSystem.Inst.WarningPopup.IsActive) return;

        AudioController.Play("sfx_ui_button_confirm");
        PlayerProfile.Inst.MusicVolume = MusicSlider.value;
        PlayerProfile.Inst.SFXVolume = SfxSlider.value;
        PlayerProfile.Inst.SaveLocalProfile();
        GameSystem.Inst.PauseGame(false);
        (CommonScreensMgr.Inst.getPanel("GoalSubScreen") as GoalSubPanel).TransitionOut();
        TransitionOut();
    }

    public override void ButtonClicked(GUIButton button)
    {
        // Input is dropped during any transition of this panel.
        if (_transitionDir != 0)
            return;

        switch (button.name)
        {            
            case "BackBtn":
            case "ResumeBtn":
                OnBackButton();
                break;

            case "RetryBtn":
                AudioController.Play("sfx_ui_button_confirm");

                if (GameMgr.Inst.LevelType != Defines.LevelType.Endless)
                {
                	// Retry warns about losing a life in normal levels and about quitting the
                	// challenge in endless ones. Retry runs only once the player confirms.
                	GameSystem.Inst.WarningPopup.Activate(this.Retry, Localization.Localize("message_loselife"));
                }
                else
                {
                	GameSystem.Inst.WarningPopup.Activate(this.Retry, Localization.Localize("message_challengequit"));
                }
                break;
            case "QuitBtn":
                AudioController.Play("sfx_ui_button_back");
                // Quit always uses the lose-life message, whatever the level type.
                GameSystem.Inst.WarningPopup.Activate(this.Quit, Localization.Localize("message_loselife"));
                break;

            case "DoneBtn":
                AudioController.Play("sfx_ui_button_confirm");
                // Runs on CoroutineMgr instead of this panel, so it keeps going after this panel
                // transitions out and is deactivated.
                CoroutineMgr.Inst.StartCoroutine(EndChallenge());
                TransitionOut();
                break;

        }
    }

    private void Quit()
    {
        // A forfeit is recorded before the level is ended and the map is shown.
        GameMgr.Inst.SetGameResult(Defines.LevelResultEnum.Forfeit);
        GameMgr.Inst.LevelEnd = true;
        GameMgr.Inst.ReturnToMap(false);

        (CommonScreensMgr.Inst.getPanel("GoalSubScreen") as GoalSubPanel).TransitionOut();
        TransitionOut();

        AnalyticsMgr.Inst.PauseQuit();
    }

    private void Retry()
    {
        (CommonScreensMgr.Inst.getPanel("GoalSubScreen") as GoalSubPanel).TransitionOut();
        TransitionOut();

        // Normally the pre-game screen handles the restart. When the shell was skipped, play
        // returns to the map instead.
        if (!SetupController.Inst.SkippedShell)
        {
            ((PreGameScreen) CommonScreensMgr.Inst.getPanel("PreGameScreen")).SetupRetryLevel(false);
        }
        else
        {
            GameMgr.Inst.ReturnToMap(false);
        }

        AnalyticsMgr.Inst.PauseRetry();
    }

    /// <summary>
    /// This method will wrap up the challenge: it resumes the game, waits until the game reaches a state
    /// where the level can end, and then completes the level as won.
    /// </summary>         
    public IEnumerator EndChallenge()
    {                                     
        GameSystem.Inst.PauseGame(false);
        GameSystem.Inst.Hud.DeactivateNavButtons();

        (CommonScreensMgr.Inst.getPanel("GoalSubScreen") as GoalSubPanel).TransitionOut();

        // Waits frame by frame during Intro or Traveling, or in combat while the combat state is
        // neither PlayerTurn nor EnemyAction.
        while (
            GameFSM.Inst.CurrentState == StateID.Intro ||
            GameFSM.Inst.CurrentState == StateID.Traveling ||
            (GameFSM.Inst.CurrentState == StateID.InCombat &&
             (CombatFSM.Inst.CurrentState != StateID.PlayerTurn &&
              CombatFSM.Inst.CurrentState != StateID.EnemyAction)))
            yield return null;

        // An enemy action is cut short by starting the player turn before the level is completed.
        if (CombatFSM.Inst.CurrentState == StateID.EnemyAction)
        {
            CombatFSM.Inst.SetTransition(Transition.StartPlayerTurn);
        }

        GameFSM.Inst.SetTransition(Transition.CompleteLevel);

        ObjectiveMgr.Inst.WinLevel();
    }
}
