/*
 * Forwards NGUI input from a collider-backed widget to its owning panel, dropping every event
 * while that panel is transitioning. A click goes to the panel first and can then open or close
 * other panels, looked up by name through the shell manager. On press down the button replays the
 * tweens it gathered in Start, unless auto tweening is overridden.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class GUIButton : MonoBehaviour
{
    [SerializeField]
    protected GUIPanel _manager = null;
    public GameObject[] _tweenObjects;
    /// <summary>
    /// http://ngui.tasharen.com/#Tweeners
    /// Trigger Methods: Hover, Press, OnClick, OnDrag and OnDrop
    /// </summary>
    [SerializeField]
    protected bool _overrideAutoTween;

    [SerializeField]
    protected string _activatePanel = string.Empty;
    [SerializeField]
    protected string _deactivatePanel = string.Empty;

    /// <summary>
    /// Filled once in Start with every UITweener found on each non-null tween object.
    /// </summary>
    private List<UITweener> _tweenEffects = new List<UITweener>();

    public GUIPanel Manager
    {
        set { _manager = value; }
    }

    void Start()
    {
        foreach (GameObject obj in _tweenObjects)
        {
            if (obj == null)
            {
                string hierarchyPath = name;
                for (Transform tr = this.transform.parent; tr != null; tr = tr.parent)
                {
                    hierarchyPath = tr.name + "/" + hierarchyPath;
                }
            }
            else
            {
                UITweener[] tweeners = obj.GetComponents<UITweener>();
                foreach (UITweener tween in tweeners)
                {
                    _tweenEffects.Add(tween);
                }
            }
        }
    }

    void OnClick()
    {
        // A manager must be assigned, in the inspector or through Manager, before any input
        // arrives.
        if (_manager.IsTransitioning)
            return;

        _manager.ButtonClicked(this);

        // optional panel activation on click of the button
        if (_activatePanel != string.Empty)
        {
            // Activation runs before deactivation, so naming the same panel in both leaves it
            // transitioning out.
            GUIPanel panel = ShellManager.Inst.getPanel(_activatePanel);
            if (panel != null)
                panel.TransitionIn();
        }

        if (_deactivatePanel != string.Empty)
        {
            GUIPanel panel = ShellManager.Inst.getPanel(_deactivatePanel);
            if (panel != null)
                panel.TransitionOut();
        }
    }

    void OnPress(bool isDown)
    {
        if (_manager.IsTransitioning)
            return;

        _manager.ButtonPressed(this, isDown);

        // Don't mess around with buttons set by designers
        if (!isDown || _overrideAutoTween)
            return;

        ResetAndPlayTweens();
    }

    void OnDrag(Vector2 delta)
    {
        if (_manager.IsTransitioning)
            return;

        _manager.OnDrag(delta);
    }

    public void ResetAndPlayTweens()
    {
        if (_tweenEffects.Count > 0)
        {
            foreach (UITweener tween in _tweenEffects)
            {
                // Reset rewinds each tween, so a quick repeated press replays it from the start.
                tween.Reset();
                tween.PlayForward();
            }
        }
    }
}
