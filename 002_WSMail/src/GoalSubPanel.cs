/*
 * Goal overlay that lays out up to three objective indicators, win objectives first and then limit
 * objectives, centred in a row. It turns the common camera on at entry and off once a transition
 * out completes. UpdateGoals rebuilds the layout only when the shell was skipped. It then
 * refreshes every indicator and re-centres their parent on its visible bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoalSubPanel : GUIPanel
{
    [SerializeField]
    private ObjectiveDisplayUI[] ObjectiveIndicators;
    [SerializeField]
    private GameObject Background = null;
    [SerializeField]
    private float DistBetweenObjectives = 300;


    public override void TransitionIn()
    {
        CommonScreensMgr.Inst.SetCommonCamera(this.name, true);
        base.TransitionIn();
    }

    public override void TransitionComplete()
    {
        if (_transitionDir < 0)
        {
            // The common camera is released only when an outgoing transition completes.
            CommonScreensMgr.Inst.SetCommonCamera(this.name, false);
        }

        base.TransitionComplete();
    }

    public void ActivateGoalOverlay(Vector3 pos, bool showBackground = true)
    {
        transform.localPosition = pos;
        Background.SetActive(showBackground);

        TransitionIn();
    }

    public void SetupGoalOverlay()
    {
        List<Objective> goals = new List<Objective>();
        goals.AddRange(ObjectiveMgr.Inst.LevelWinObjectives);
        goals.AddRange(ObjectiveMgr.Inst.LevelLimitObjectives);

        if (goals.Count == 0)
        {
            // With no objectives, the first indicator is bound to null and placed at a fixed x of
            // -157.
            ObjectiveIndicators[0].BindTo(null);
            ObjectiveIndicators[0].gameObject.SetActive(true);
            ObjectiveIndicators[1].gameObject.SetActive(false);
            ObjectiveIndicators[2].gameObject.SetActive(false);

            ObjectiveIndicators[0].transform.localPosition = new Vector3(-157, 0, 0);
        }
        else
        {
            // Centres the row. With 2 goals and a spacing of 300 the offset is -150, giving x of
            // -150 and 150. Goals past the third are not shown.
            float initialOffset = -0.5f*(goals.Count - 1)*DistBetweenObjectives;

            for (int i = 0; i < 3; ++i)
            {
                if (i < goals.Count)
                {
                    ObjectiveIndicators[i].BindTo(goals[i]);
                    ObjectiveIndicators[i].gameObject.SetActive(true);
                    ObjectiveIndicators[i].transform.localPosition = new Vector3(initialOffset + i*DistBetweenObjectives,
                                                                               0, 0);
                }
                else
                {
                    ObjectiveIndicators[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public void UpdateGoals()
    {
        if (SetupController.Inst.SkippedShell)
        {
            SetupGoalOverlay();
        }

        foreach (ObjectiveDisplayUI objIndicator in ObjectiveIndicators)
        {
            objIndicator.UpdateDisplay();
        }

        Vector3 pos = ObjectiveIndicators[0].transform.parent.localPosition;
        // Shifts the parent so the centre of its widget bounds lands on x = 0.
        pos.x = -(NGUIMath.CalculateRelativeWidgetBounds(ObjectiveIndicators[0].transform.parent).center.x);
        ObjectiveIndicators[0].transform.parent.localPosition = pos;
    }
}
