/*
 * Lays out the in-game score readout: an animated number with either a target icon (points) or a
 * localized wave label beside it, chosen by the game's score type. Initialize must run first: it
 * records each marker's gap from the number's x minus its width. AdjustScoreTypeSpacing reuses
 * that gap after the digit count changes the width. The three widgets are then shifted together to
 * centre them on the group's bounds.
 */
using UnityEngine;
using System;

[Serializable]
public class ScoreCounter : MonoBehaviour
{
    [SerializeField]
    private NumberAnimation ScoreValueAnim;

    [SerializeField]
    private UISprite ScoreTypeIcon;

    [SerializeField]
    private UILabel ScoreTypeLabel;

    [SerializeField]
    private int MinDigitsScore;

    [SerializeField]
    private int MinDigitsWaves;

    /// <summary>
    /// Measured once in Initialize from the starting layout and kept fixed afterwards.
    /// </summary>
    int IconOffsetFromScore;
    int TitleOffsetFromScore;

    public void Initialize()
    {
        // Example: number at x 100 with width 60 and icon at x 20 gives an offset of 20; if the
        // width later grows to 80, AdjustScoreTypeSpacing moves the icon to x 0.
        IconOffsetFromScore = (int)(ScoreValueAnim.transform.localPosition.x - ScoreValueAnim.width - ScoreTypeIcon.transform.localPosition.x);
        TitleOffsetFromScore = (int)(ScoreValueAnim.transform.localPosition.x - ScoreValueAnim.width - ScoreTypeLabel.transform.localPosition.x);

        switch (GameMgr.Inst.ScoreType)
        {
            case Defines.ScoreType.Points:
                SetupPointsDisplay();
                break;
            case Defines.ScoreType.Waves:
                SetupWavesDisplay();
                break;
        }
    }

    private void SetupPointsDisplay()
    {
        ScoreValueAnim.MinDigits = MinDigitsScore;
        ScoreValueAnim.Refresh();
        ScoreTypeIcon.spriteName = "icon_target";
        AdjustScoreTypeSpacing();
        ScoreTypeIcon.gameObject.SetActive(true);
        ScoreTypeLabel.gameObject.SetActive(false);
        CenterWidgets();
    }

    private void SetupWavesDisplay()
    {
        ScoreValueAnim.MinDigits = MinDigitsWaves;
        ScoreValueAnim.Refresh();
        ScoreTypeLabel.text = Localization.Localize("title_wave");
        AdjustScoreTypeSpacing();
        ScoreTypeIcon.gameObject.SetActive(false);
        ScoreTypeLabel.gameObject.SetActive(true);
        CenterWidgets();
    }

    private void AdjustScoreTypeSpacing()
    {
        Vector3 pos = ScoreTypeIcon.transform.localPosition;
        pos.x =  ScoreValueAnim.transform.localPosition.x - ScoreValueAnim.width - IconOffsetFromScore;
        ScoreTypeIcon.transform.localPosition = pos;

        pos = ScoreTypeLabel.transform.localPosition;
        pos.x = ScoreValueAnim.transform.localPosition.x - ScoreValueAnim.width - TitleOffsetFromScore;
        ScoreTypeLabel.transform.localPosition = pos;
    }

    /// <summary>
    /// Half the bounds' width becomes the target x for the number, and all three widgets move by
    /// the same amount. Bounds from -10 to 110 give 60, so a number at x 100 shifts everything by
    /// -40.
    /// </summary>
    private void CenterWidgets()
    {
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
        float center = (b.max.x - b.min.x) / 2;
        float horOffset = center - ScoreValueAnim.transform.localPosition.x;
        ShiftTransformHorizontally(ScoreTypeIcon.transform, horOffset);
        ShiftTransformHorizontally(ScoreTypeLabel.transform, horOffset);
        ShiftTransformHorizontally(ScoreValueAnim.transform, horOffset);
    }

    private void ShiftTransformHorizontally(Transform trans, float horOffset)
    {
        Vector3 pos = trans.localPosition;
        pos.x += horOffset;
        trans.localPosition = pos;
    }

    /// <summary>
    /// Moves the whole counter left by dist.
    /// </summary>
    public void AdjustPositionForStars(float dist)
    {
        ShiftTransformHorizontally(transform, -dist);
    }

    public void UpdateScoreDynamically(int score, bool doAnims)
    {
        ScoreValueAnim.UpdateDestinationDynamically(score, doAnims);
    }

    /// <summary>
    /// Adds the local x of the number and each parent up to, but not including, one named "HUD" (or
    /// through the root if none exists), ignoring parent scale and rotation.
    /// </summary>
    public float GetRightWidgetBound()
    {
        float rightBound = ScoreValueAnim.transform.localPosition.x;
        Transform next = ScoreValueAnim.transform.parent;
        while (next != null && next.name != "HUD")
        {
            rightBound += next.localPosition.x;
            next = next.parent;
        }

        return rightBound;
    }
}
