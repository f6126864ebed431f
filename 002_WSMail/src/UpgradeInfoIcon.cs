/*
 * Shows one upgrade value as an icon with labels that can be dimmed, plays a particle effect when
 * the shown value changes, and tests whether a point lies in its clickable area. Colors come from
 * the linked UpgradeScreen, and the last text given is remembered so effects fire only on a real
 * change.
 */
using UnityEngine;

public class UpgradeInfoIcon : MonoBehaviour
{
    [SerializeField]
    private UpgradeScreen ControlScreen = null;

    [SerializeField]
    private UISprite Icon = null;

    [SerializeField]
    private UILabel[] Texts = null;

    [SerializeField]
    private UIEffectsColor Effects = null;

    /// <summary>
    /// Hit box offsets from the local position: left edge 70, top edge 60, then 140 wide and 190
    /// tall.
    /// </summary>
    private float LeftEdge = 70;

    private float TopEdge = 60;

    private float ClickWidth = 140;

    private float ClickHeight = 190;

    private string value = string.Empty;


    public void ActivateIcon(bool active)
    {
        Icon.color = (active ? Color.white : ControlScreen.SpriteFadeColor);

        foreach(UILabel label in Texts)
            label.color = (active ? ControlScreen.TextActiveColor : ControlScreen.TextFadeColor);
    }

    public void UpdateDisplayField(string newText, bool doEffects)
    {
        if(doEffects && value != newText)
        {
            DoEffects();
        }

        UpdateText(newText);
        value = newText;
    }

    public void UpdateActivateState(bool active, string newText, bool doEffects)
    {
        ActivateIcon(active);

        // The stored value starts empty, so the first non-empty text counts as a change; this path
        // records the text but leaves the label unchanged.
        if(active && doEffects &&  value != newText)
        {
            DoEffects();
        }

        value = newText;
    }

    public void UpdateText(string newText)
    {
        // Only the first label shows the value; the others are just recolored.
        Texts[0].text = newText;
    }

    public void DoEffects()
    {
        // Initialize runs every time, rebuilding the particle list before color index 0 is
        // applied.
        Effects.Initialize();
        Effects.StartEffect(0);
    }

    public bool PointInBox(Vector3 point)
    {
        // Bounds are strict and in parent-local space: at local position (100, 50) a hit needs x
        // between 30 and 170 and y between -80 and 110.
        return (point.x > transform.localPosition.x - LeftEdge && point.x < transform.localPosition.x - LeftEdge + ClickWidth &&
                point.y > transform.localPosition.y + TopEdge - ClickHeight && point.y < transform.localPosition.y + TopEdge);
    }
}
