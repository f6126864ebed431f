/*
 * Reports whether a time is strictly after an AnimationCurve's last key; a curve with no keys
 * throws.
 */
using UnityEngine;

public static class AnimationCurveExtensions
{
    public static bool IsPastLastKey(this AnimationCurve _this, float currentTime)
    {
        Keyframe last = _this.keys[_this.keys.Length-1];

        return currentTime > last.time;
    }
}
