/*
 * Base class for UI panels, tracking a transition direction: 1 while entering, -1 while leaving, 0
 * when idle. TransitionIn activates the object, plays the optional in tween, shows the child
 * particle systems and registers for the Android back button. TransitionOut mirrors these steps,
 * and TransitionComplete deactivates the object only after an outgoing transition. Subclasses
 * override the empty input hooks that GUIButton calls.
 */
using UnityEngine;

public abstract class GUIPanel : MonoBehaviour
{
    protected int _transitionDir = 0;
    protected ParticleSystem[] _vfx;

    [SerializeField]
    private UITweener _tweenIn = null;
    [SerializeField]
    private bool _tweenInForward;
    [SerializeField]
    private UITweener _tweenOut = null;
    [SerializeField]
    private bool _tweenOutForward;
                               
	public bool IsActive
	{
		get { return gameObject.activeInHierarchy; }
	}

    /// <summary>
    /// Buttons check this flag to drop input until TransitionComplete resets the direction to zero.
    /// </summary>
    public bool IsTransitioning
    {
        get { return _transitionDir != 0; }
    }

    public virtual void Start()
    {
        // Child particle objects start hidden and are shown only while the panel is in.
        _vfx = GetComponentsInChildren<ParticleSystem>();
        if (_vfx != null)
        {
            for (int i = 0; i < _vfx.Length; ++i)
            {
                _vfx[i].gameObject.SetActive(false);
            }
        }
    }

    public virtual void TransitionIn()
    {
        gameObject.SetActive(true);
        _transitionDir = 1;

        if (_tweenIn != null)
        {
            _tweenIn.Play(_tweenInForward);
        }
        
        if (_vfx != null)
        {
            for (int i = 0; i < _vfx.Length; ++i)
            {                                               
                _vfx[i].gameObject.SetActive(true);
            }
        }

        AndroidBackButton.Inst.RegisterCallback(OnBackButton);
    }

	public virtual void TransitionOut()
	{
		_transitionDir = -1;
        if (_tweenOut != null)
        {
            _tweenOut.Play(_tweenOutForward);
        }

        if (_vfx != null)
        {
            for (int i = 0; i < _vfx.Length; ++i)
            {
                _vfx[i].gameObject.SetActive(false);
            }
        }

        AndroidBackButton.Inst.UnregisterCallback(OnBackButton);
    }

    public virtual void TransitionComplete()
    {
        // Only an outgoing transition hides the panel; completing an incoming one just clears the
        // direction.
        if (_transitionDir < 0)
            gameObject.SetActive(false);

        _transitionDir = 0;
    }

    protected virtual void OnBackButton()
    {
    }

    public virtual void ButtonClicked(GUIButton button)
    {
    }

    public virtual void ButtonPressed(GUIButton button, bool isDown)
    {
    }

    public virtual void OnDrag(Vector2 delta)
    {
    }
}
