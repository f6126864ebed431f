/*
 * Drives the end-of-level results panel. On transition in it picks the normal or endless
 * (challenge) layout, fills the title, score heading and experience bar, and stops the music. Once
 * the inward transition completes, a coroutine waits a real-time delay and then counts the score
 * up from zero. Each time the count reaches the next star goal, it pauses to play either a
 * star-and-experience step or a challenge reward sequence, then resumes. _animExp and _animLvl
 * carry the bar's state between those steps, and DeltaTime, refreshed each Update from the
 * real-time clock, paces every hand-driven animation independently of Time.timeScale.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using HighlanderEngine;
using P31RestKit;

public class ResultsScreen : GUIPanel
{
    [SerializeField] private GameObject NormalLevelGroup;
    [SerializeField] private GameObject ChallengeLevelGroup;
    [SerializeField] private UILabel CityNameLabel;
    /// <summary>
    /// Indexed by star 0 to 2, the same indices used by the three-step loops and by GetStarGoal;
    /// StarEffects follows the same indexing.
    /// </summary>
    [SerializeField] private UISprite[] RewardStars;
    [SerializeField] private UILabel[] RewardDurations;
    [SerializeField] private ForceParticleAnimator[] StarEffects;
    [SerializeField] private NumberAnimation ScoreAnim;
    [SerializeField] private TweenController ScoreTweener;
    [SerializeField] private TweenController HighScoreGlowTweener;
    [SerializeField] private UILabel ScoreTitle;
    /// <summary>
    /// One sprite per challenge reward, indexed 0 to 2 like RewardTweens and RewardDurations;
    /// locked entries use LockedColor and LockedScale until earned.
    /// </summary>
    [SerializeField] private UISprite[] ChallengeRewards;
    [SerializeField] private TweenController[] RewardTweens;
    [SerializeField] private Color LockedColor;
    [SerializeField] private Vector3 LockedScale;
    /// <summary>
    /// Multiplier on the score count duration computed in AnimateScore.
    /// </summary>
    [SerializeField] private float ScoreAnimRate = 1.0f;
    [SerializeField] private float expAnimDuration = 0.5f;
    /// <summary>
    /// Seconds of real time SetupResultsAnimations waits before the score starts counting.
    /// </summary>
    [SerializeField] private float _animationDelay = 1.5f;
    /// <summary>
    /// Seconds between starting a reward tween and playing its sound; the rest of the tween's
    /// duration is waited afterwards.
    /// </summary>
    [SerializeField] private float RewardSoundDelay = 0.0f;

    [SerializeField] private UILabel LevelLabel;
    [SerializeField] private UILabel ExpLabel;
    [SerializeField] private UISlider ExpSlider;
    [SerializeField] private LevelUpBar LevelingEffects;
    [SerializeField] private TweenController HighScoreTweener;
    [SerializeField] private UnityEngine.Animation VictoryAnimation;

    [SerializeField] private Vector3 GoalPosition;

    [SerializeField] private UIWidget[] ButtonDisableWidgets;
    [SerializeField] private float ButtonDisableAlpha;
    /// <summary>
    /// Set by any tap while the buttons are inactive; AnimateScore clears it when counting ends.
    /// </summary>
    private bool SkipVictoryAnimations = false;

    /// <summary>
    /// Experience within the current level and the level itself as the bar currently shows them,
    /// seeded by SetupExperienceAnimation and advanced by AnimateNewStar and LevelUp.
    /// </summary>
    private int _animExp;
    private int _animLvl;

    /// <summary>
    /// DeltaTime is real seconds between Updates; coroutines that yield null resume after Update,
    /// so they read the current frame's value.
    /// </summary>
    private float PrevTime;
    private float DeltaTime;

    /// <summary>
    /// Gate checked by ButtonClicked; false only while ActivateNavButtons(false) is in effect.
    /// </summary>
    bool ButtonsActive = true;

    public override void TransitionIn()
    {
        if (GameMgr.Inst.LevelType == Defines.LevelType.Endless)
            SetupChallengeResults();
        else
            SetupNormalLevelResults();
        // All layout setup happens before base.TransitionIn, so the panel is already filled when
        // it appears.
        DisplayLevelScoreType();

        // Hidden here so the activeSelf check in AnimateScore can show the high-score effect once
        // per visit.
        HighScoreTweener.gameObject.SetActive(false);

        // Resetting PrevTime keeps the first DeltaTime from spanning the time the panel was
        // hidden.
        PrevTime = Time.realtimeSinceStartup;
        // Puts the displayed score back to zero without animating, ready for the count from zero.
        ScoreAnim.UpdateDestinationDynamically(0, false);
        GameBoard.Inst.EnableGameBoard(false);
        CommonScreensMgr.Inst.getPanel("LeaderboardScreen").TransitionIn();

        AudioController.Play("sfx_ui_level_victorystinger");
        AudioController.StopMusic();
        AudioController.Stop(GameSystem.Inst.GetCitySettings().AmbientMusic);
        base.TransitionIn();
    }

    public override void TransitionOut()
    {
        ScoreAnim.Pause();
        CommonScreensMgr.Inst.getPanel("LeaderboardScreen").TransitionOut();
        base.TransitionOut();
    }

    /// <summary>
    /// Only a completed transition with positive _transitionDir starts the score sequence; other
    /// directions start nothing.
    /// </summary>
    public override void TransitionComplete()
    {
        if (_transitionDir > 0)
        {
            StartCoroutine(SetupResultsAnimations());
        }

        base.TransitionComplete();
    }

    void Update()
    {
        DeltaTime = Time.realtimeSinceStartup - PrevTime;
        PrevTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Experience is shown without animation here because challenge stars feed the reward sequence,
    /// not the bar; buttons are locked only if new rewards will play.
    /// </summary>
    private void SetupChallengeResults()
    {
        DisplayChallengeLevelTitle();
        SetupRewardSprites();
        DisableButtonsForRewardSequence();
        SetupStaticExperience();
        NormalLevelGroup.SetActive(false);
        ChallengeLevelGroup.SetActive(true);
    }

    private void SetupNormalLevelResults()
    {
        DisplayCurrentLevelTitle();
        SetupExperienceAnimation();
        NormalLevelGroup.SetActive(true);
        ChallengeLevelGroup.SetActive(false);
    }

    /// <summary>
    /// Score types other than waves and points leave ScoreTitle unchanged.
    /// </summary>
    private void DisplayLevelScoreType()
    {
        switch (GameMgr.Inst.ScoreType)
        {
            case Defines.ScoreType.Waves:
                ScoreTitle.text = Localization.Localize("title_wave");
                break;
            case Defines.ScoreType.Points:
                ScoreTitle.text = Localization.Localize("title_score");
                break;
        }
    }

    /// <summary>
    /// Rebuilds the bar as it stood before this level's new stars, each star worth one experience
    /// point. Example: the profile holds 12, the threshold for the current level is 10 and two new
    /// stars were earned, so curXp goes 2 to 0 and the bar starts empty. With one new star and
    /// curXp 0, it goes to -1; adding a previous-level span of 4 gives 3 one level lower. Stars
    /// held before this level are shown at once; the rest stay hidden until AnimateNewStar.
    /// </summary>
    private void SetupExperienceAnimation()
    {
        for (int ii = 0; ii < 3; ++ii)
            RewardStars[ii].alpha = (GameMgr.Inst.CurrentStars > ii) ? 255 : 0;

        // get the number of stars the player is getting this level
        int numRewardStars = GameMgr.Inst.StarsReward - GameMgr.Inst.CurrentStars;

        // get the current experience and monster level in case we are animating through multiple levels
        int monLevel = PlayerProfile.Inst.CurrentMonsterLevel;
        // GetExperienceToLevel gives a cumulative threshold, so subtracting it leaves progress
        // within the level.
        int curLevelXp = PlayerProfile.Inst.GetExperienceToLevel(monLevel);
        int curXp = PlayerProfile.Inst.CurrentExperience - curLevelXp;

        // start the bar from the experience held before this level's new stars
        if (numRewardStars > 0)
            curXp -= numRewardStars;

        // if the bar would be negative, the new stars crossed a level -- start from the previous level
        if (curXp < 0)
        {
            curXp += PlayerProfile.Inst.GetExperienceToLevel(PlayerProfile.Inst.CurrentMonsterLevel) -
                PlayerProfile.Inst.GetExperienceToLevel(PlayerProfile.Inst.CurrentMonsterLevel - 1);
            --monLevel;
            curLevelXp = PlayerProfile.Inst.GetExperienceToLevel(monLevel);
        }

        LevelLabel.text = Localization.Localize("title_level") + " " + monLevel.ToString();
        // nextLevelXp is the span of the shown level; the label shows what remains and the slider
        // the filled fraction, e.g. 1 of 4 gives label 3 and value 0.25.
        int nextLevelXp = PlayerProfile.Inst.GetExperienceToLevel(monLevel + 1) -
                PlayerProfile.Inst.GetExperienceToLevel(monLevel);
        ExpLabel.text = (nextLevelXp - curXp).ToString();
        ExpSlider.value = (float)curXp / (float)(nextLevelXp);

        // AnimateNewStar continues from these values.
        _animExp = curXp;
        _animLvl = monLevel;
    }

    /// <summary>
    /// Shows the current level and the experience remaining, but leaves the slider and
    /// _animExp/_animLvl untouched, so nothing animates from it.
    /// </summary>
    private void SetupStaticExperience()
    {
        int monLevel = PlayerProfile.Inst.CurrentMonsterLevel;
        int curLevelXp = PlayerProfile.Inst.GetExperienceToLevel(monLevel);
        int curXp = PlayerProfile.Inst.CurrentExperience - curLevelXp;
        int nextLevelXp = PlayerProfile.Inst.GetExperienceToLevel(monLevel + 1) -
                PlayerProfile.Inst.GetExperienceToLevel(monLevel);

        LevelLabel.text = Localization.Localize("title_level") + " " + monLevel.ToString();
        ExpLabel.text = (nextLevelXp - curXp).ToString();
    }

    /// <summary>
    /// For each of the three rewards of the active challenge, it sets the sprite, shows an "Nh"
    /// duration only for valid timed boosts, and shows rewards already earned (index below
    /// CurrentStars) at full size and white, the rest locked. It reads challenge.Rewards[0] to [2].
    /// </summary>
    private void SetupRewardSprites()
    {
        var challenge = ChallengeMgr.Inst.GetActiveChallenge();
        for (int ii = 0; ii < 3; ++ii)
        {
            ChallengeRewards[ii].spriteName = PlayerProfile.Inst.GetGenericBoostCommonSprite(challenge.Rewards[ii]);
            if (TimedBoost.IsValidTimedBoost(challenge.Rewards[ii]))
            {
                RewardDurations[ii].gameObject.SetActive(true);
                RewardDurations[ii].text = new TimedBoost(challenge.Rewards[ii]).DurationInHours + "h";
            }
            else
            {
                RewardDurations[ii].gameObject.SetActive(false);
            }

            if (GameMgr.Inst.CurrentStars > ii)
            {
                ChallengeRewards[ii].transform.localScale = Vector3.one;
                ChallengeRewards[ii].color = Color.white;
                SetRewardDurationAlpha(ii, 1.0f);
            }
            else
            {
                ChallengeRewards[ii].transform.localScale = LockedScale;
                ChallengeRewards[ii].color = LockedColor;
                SetRewardDurationAlpha(ii, LockedColor.a);
            }
        }
    }

    /// <summary>
    /// Changes only the alpha of every widget under the duration label, keeping each colour's RGB;
    /// any widget named "Background" keeps its alpha.
    /// </summary>
    private void SetRewardDurationAlpha(int rewardIndex, float alpha)
    {
        foreach (var w in RewardDurations[rewardIndex].GetComponentsInChildren<UIWidget>())
            if (w.name != "Background")
            {
                var color = w.color;
                color.a = alpha;
                w.color = color;
            }
    }

    /// <summary>
    /// Activates the panel and starts the "victory" clip from time zero; AnimateVictory later
    /// drives the same state by hand.
    /// </summary>
    public void PrewarmVictoryAnimation()
    {
        gameObject.SetActive(true);

        // Pre-warm the victory animation;
        AnimationState vicAnim = VictoryAnimation["victory"];
        vicAnim.time = 0.0f;
        vicAnim.enabled = true;
        VictoryAnimation.Play();
    }

    /// <summary>
    /// Sums DeltaTime instead of using WaitForSeconds, so the delay is in real seconds even if time
    /// scale is zero; at 60 frames per second a 1.5 s delay takes about 90 frames.
    /// </summary>
    private IEnumerator SetupResultsAnimations()
    {
        float delay = 0.0f;
        while (delay < _animationDelay)
        {
            yield return null;
            delay += DeltaTime;
        }

        StartCoroutine(AnimateScore());
    }

    /// <summary>
    /// Picks a localization key for the four known cities. The label then appends the level id with
    /// its first five characters dropped and leading zeros trimmed, so a remainder "01" shows as
    /// "1".
    /// </summary>
    private void DisplayCurrentLevelTitle()
    {
        string cityName = string.Empty;

        switch (GameMgr.Inst.LevelCity)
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

        // "5-01", strip the city from name
        CityNameLabel.text = Localization.Localize(cityName) + "  " + GameMgr.Inst.CurrentLevel.Substring(5).TrimStart(new char[] { '0' });
    }

    private void DisplayChallengeLevelTitle()
    {
        CityNameLabel.text = Localization.Localize("title_challengestage");
    }

    /// <summary>
    /// With buttons active, retry closes the panel and, unless the shell was skipped, sets up the
    /// pre-game screen for a retry; otherwise it returns to the map. Continue and back return to
    /// the map before closing. Other button names only close nothing.
    /// </summary>
    public override void ButtonClicked(GUIButton button)
    {
        // While the buttons are disabled, any tap sets the skip flag instead. AnimateScore then
        // awards the remaining goals the score reaches at once.
        if (!ButtonsActive)
        {
            SkipVictoryAnimations = true;
            return;
        }

        switch (button.name)
        {
            case "RetryBtn":
                AudioController.Play("sfx_ui_button_confirm");
                button.ResetAndPlayTweens();
                TransitionOut();
                if (!SetupController.Inst.SkippedShell)
                    ((PreGameScreen)CommonScreensMgr.Inst.getPanel("PreGameScreen")).SetupRetryLevel(true);
                else
                    GameMgr.Inst.ReturnToMap(false);
                break;

            case "ContinueBtn":
            case "BackBtn":
                AudioController.Play("sfx_ui_button_confirm");
                button.ResetAndPlayTweens();
                GameMgr.Inst.ReturnToMap(true);
                TransitionOut();
                break;
        }
    }

    /// <summary>
    /// Count time grows with the score's magnitude: (max(log10(score / 1000), 0) + 1) *
    /// ScoreAnimRate. A score of 10000 takes twice ScoreAnimRate, and any score of 1000 or less
    /// takes exactly ScoreAnimRate. nextStar starts at the stars already held, so only new stars
    /// pause the count.
    /// </summary>
    private IEnumerator AnimateScore()
    {
        int nextStar = GameMgr.Inst.CurrentStars;
        int starGoal = GetStarGoal(nextStar);
        float animDur = (Mathf.Max(Mathf.Log10(GameMgr.Inst.LevelScore / 1000), 0) + 1) * ScoreAnimRate;
        ScoreAnim.SetupAnimation(0.0f, GameMgr.Inst.LevelScore, animDur, null);
        while (ScoreAnim.CurrentNumber < GameMgr.Inst.LevelScore)
        {
            yield return null;

            // only animate our new stars if we've hit the appropriate goal; a skip awards at once
            // only the goals the level score reaches
            if (ScoreAnim.CurrentNumber >= starGoal || (SkipVictoryAnimations && GameMgr.Inst.LevelScore >= starGoal))
            {
                // Pausing and snapping the number to the goal keeps the shown score equal to the
                // goal while the reward plays, including when a skip jumped ahead of the count.
                ScoreAnim.Pause();
                ScoreAnim.CurrentNumber = starGoal;
                ScoreTweener.ResetAndPlayAll(true, null);

                if (GameMgr.Inst.LevelType == Defines.LevelType.Endless)
                    yield return StartCoroutine(AnimateNewReward(nextStar));
                else
                    yield return StartCoroutine(AnimateNewStar(nextStar));

                // After the third star, GetStarGoal returns int.MaxValue, so no further goal is
                // hit.
                nextStar++;
                starGoal = GetStarGoal(nextStar);
                ScoreAnim.Resume();
            }

            // if we've set a new high score, do whatever else we're doing in the UI
            if (ScoreAnim.CurrentNumber > GameMgr.Inst.PreviousScore && !HighScoreTweener.gameObject.activeSelf)
            {
                HighScoreTweener.gameObject.SetActive(true);
                HighScoreTweener.ResetAndPlayAll(true, null);
                HighScoreGlowTweener.gameObject.SetActive(true);
                HighScoreGlowTweener.ResetAndPlayAll(true, null);
            }
        }

        // Counting has finished, so the buttons are re-enabled, the skip flag is cleared for the
        // next visit and the victory clip is run.
        ActivateNavButtons(true);
        SkipVictoryAnimations = false;
        StartCoroutine(AnimateVictory());
    }

    /// <summary>
    /// Only challenge levels where the score earns more stars than already held lock the buttons
    /// for the reward sequence.
    /// </summary>
    private void DisableButtonsForRewardSequence()
    {
        if (HaveRewardsToGive())
            ActivateNavButtons(false);
    }

    /// <summary>
    /// Sets the gate and dims or restores every listed widget by alpha alone, keeping RGB.
    /// </summary>
    private void ActivateNavButtons(bool active)
    {
        ButtonsActive = active;
        var targetAlpha = active ? 1.0f : ButtonDisableAlpha;
        foreach (var w in ButtonDisableWidgets)
        {
            var color = w.color;
            color.a = targetAlpha;
            w.color = color;
        }
    }

    /// <summary>
    /// Counts stars by strict comparison: with goals 1000, 2000 and 3000, a score of 2500 gives 2
    /// and a score of exactly 1000 gives 0.
    /// </summary>
    private bool HaveRewardsToGive()
    {
        int stars = 0;
        if (GameMgr.Inst.LevelScore > GameMgr.Inst.ThirdStarGoal)
            stars = 3;
        else if (GameMgr.Inst.LevelScore > GameMgr.Inst.SecondStarGoal)
            stars = 2;
        else if (GameMgr.Inst.LevelScore > GameMgr.Inst.FirstStarGoal)
            stars = 1;

        return LevelDef.IsChallengeLevel(GameMgr.Inst.CurrentLevel) && stars > GameMgr.Inst.CurrentStars;
    }

    /// <summary>
    /// Maps star index 0 to 2 to its score goal; any other index gives int.MaxValue.
    /// </summary>
    private int GetStarGoal(int star)
    {
        switch (star)
        {
            case 0:
                return GameMgr.Inst.FirstStarGoal;
            case 1:
                return GameMgr.Inst.SecondStarGoal;
            case 2:
                return GameMgr.Inst.ThirdStarGoal;
        }
        return int.MaxValue;
    }

    /// <summary>
    /// Each new star plays its tween and particle effect and adds one experience point. Example:
    /// span 4 and _animExp 2 become 3, the label shows 1 and the bar tweens to 0.75. Reaching the
    /// full span runs LevelUp instead of the tween.
    /// </summary>
    private IEnumerator AnimateNewStar(int star)
    {
        RewardStars[star].GetComponent<TweenController>().ResetAndPlayAll(true, null);
        StartCoroutine(StarEffects[star].PlayFX());

        ++_animExp;
        int nextXp = PlayerProfile.Inst.GetExperienceToLevel(_animLvl + 1) - PlayerProfile.Inst.GetExperienceToLevel(_animLvl);
        ExpLabel.text = (nextXp - _animExp).ToString();
        if (_animExp == nextXp)
            yield return StartCoroutine(LevelUp());
        else
            yield return StartCoroutine(TweenLevelBar((float)_animExp / nextXp));
    }

    /// <summary>
    /// Indices outside 0 to 2 end at once. Without a skip it plays the reward tween, sounds after
    /// RewardSoundDelay and waits out the tween's remainder (clamped at zero); with a skip it snaps
    /// to full scale and sounds immediately. It then opens the boost screen for that reward and,
    /// after a 0.1 s real-time wait, holds the score count until that panel is no longer active.
    /// </summary>
    private IEnumerator AnimateNewReward(int rewardIndex)
    {
        if (rewardIndex < 0 || rewardIndex >= 3)
            yield break;

        var challenge = ChallengeMgr.Inst.GetActiveChallenge();

        ChallengeRewards[rewardIndex].color = Color.white;
        SetRewardDurationAlpha(rewardIndex, 1.0f);

        if (!SkipVictoryAnimations)
        {
            RewardTweens[rewardIndex].ResetAndPlayAll(true, null);
            yield return StartCoroutine(GameMgr.Inst.WaitRealUnsuspendedTime(RewardSoundDelay));
            AudioController.Play("sfx_ui_rewards");
            yield return StartCoroutine(GameMgr.Inst.WaitRealUnsuspendedTime(Mathf.Max(RewardTweens[rewardIndex].GetDuration() - RewardSoundDelay, 0)));
        }
        else
        {
            ChallengeRewards[rewardIndex].transform.localScale = Vector3.one;
            AudioController.Play("sfx_ui_rewards");
        }

        ((BoostUnlockScreen)CommonScreensMgr.Inst.getPanel("BoostUnlockScreen")).SetupTimedBoostActivationScreen(challenge.Rewards[rewardIndex]);
        yield return StartCoroutine(GameMgr.Inst.WaitRealUnsuspendedTime(0.1f));
        while (CommonScreensMgr.Inst.IsPanelActive("BoostUnlockScreen"))
            yield return null;
    }

    /// <summary>
    /// Steps the clip by setting normalizedTime from summed real DeltaTime, so it plays whatever
    /// the time scale is.
    /// </summary>
    private IEnumerator AnimateVictory()
    {
        AnimationState anim = VictoryAnimation["victory"];
        float totalTime = 0;
        while (anim.time <= anim.length)
        {
            totalTime += DeltaTime;
            anim.normalizedTime = totalTime / anim.length;
            yield return null;
        }
    }

    /// <summary>
    /// Fills the bar, then moves to the next level with zero experience; the label shows the new
    /// level's full span before the level-up effects play to completion.
    /// </summary>
    private IEnumerator LevelUp()
    {
        yield return StartCoroutine(TweenLevelBar(1.0f));

        AudioController.Play("sfx_ui_button_upgrade");

        ++_animLvl;
        _animExp = 0;

        ExpLabel.text = (PlayerProfile.Inst.GetExperienceToLevel(_animLvl + 1) -
                PlayerProfile.Inst.GetExperienceToLevel(_animLvl)).ToString();

        yield return StartCoroutine(LevelingEffects.PlayLevelUp(_animLvl));
    }

    /// <summary>
    /// Speed is chosen so the move from the current value takes expAnimDuration seconds: 0.25 to
    /// 0.75 over 0.5 s is 1.0 per second. The loop only moves upward; a lower or equal target snaps
    /// at once, and the final assignment removes any overshoot.
    /// </summary>
    private IEnumerator TweenLevelBar(float dest)
    {
        float speed = (dest - ExpSlider.value) / expAnimDuration;
        while (ExpSlider.value < dest)
        {
            yield return null;
            ExpSlider.value += speed * DeltaTime;
        }

        ExpSlider.value = dest;
    }
}
