/*
 * Shows the credits: on entry it hides the exit label, subscribes to the scroller's finish event
 * and starts scrolling after a fixed delay. When scrolling ends it unlocks an achievement and
 * reveals the exit label. The exit button and the back button both leave the same way, by
 * transitioning out, marking the level as ended and returning to the map.
 */
using System.Collections;
using UnityEngine;

public class CreditsScreen : GUIPanel
{
    private const int DelayBeforeShowingCredits = 4;

    [SerializeField]
    private CreditsScroller Scroller = null;

    [SerializeField]
    private GameObject ExitLabel = null;

    public override void TransitionIn()
    {
        ExitLabel.SetActive(false);
        // Removing the handler before adding it keeps a single subscription when the panel is
        // entered again, so the achievement handler never runs twice.
        Scroller.FinishedScrolling -= OnFinishedScrolling;
        Scroller.FinishedScrolling += OnFinishedScrolling;
        StartCoroutine(StartScrolling());
        base.TransitionIn();
    }

    private IEnumerator StartScrolling()
    {
        // WaitForSeconds counts scaled game time, so this delay also stretches or pauses with
        // Time.timeScale.
        yield return new WaitForSeconds(DelayBeforeShowingCredits);
        Scroller.StartScrolling();
    }

    public override void ButtonClicked(GUIButton button)
    {
        switch (button.name)
        {
            case "ExitBtn":
                ReturnToTitleScreen();
                break;
        }
    }

    protected override void OnBackButton()
    {
        ReturnToTitleScreen();
    }

    private void OnFinishedScrolling()
    {
        AchievementMgr.Inst.UnlockAchievement("InEachOfUs");
        ExitLabel.SetActive(true);
    }

    private void ReturnToTitleScreen()
    {
        TransitionOut();
        GameMgr.Inst.LevelEnd = true;
        GameMgr.Inst.ReturnToMap(false);
    }
}
