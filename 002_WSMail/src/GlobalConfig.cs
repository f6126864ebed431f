/*
 * Holds inspector-set settings for a warning flash: a duration range, two colours with an
 * animation curve, and moves-left and seconds-left thresholds for objectives.
 */
using UnityEngine;

public class GlobalConfig : MonoBehaviour
{
    [System.Serializable]
    public class WarningFlashConfig
    {
        public float MaxDuration;
        public float MinDuration;
        public Color Color1;
        public Color Color2;
        public AnimationCurve ColorAnimation;
        public int ObjectiveMovesLeftThreshold;
        public float ObjectiveSecondsLeftThreshold;
    }

    public WarningFlashConfig WarningFlash;

}
