using UnityEngine;

/// <summary>
/// An objective's bar in the HUD (made by HUD.CreateMiniObjectiveDisplay): its label shows the
/// objective's progress, kept current every frame, beside the optional icon.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class ObjectiveDisplayHUD : MonoBehaviour
{
	[SerializeField] private UISprite _icon;
	private Objective _objective;

	public void BindTo(Objective objective)
	{
		_objective = objective;
		if (_icon)
			_icon.spriteName = objective.IconName;
		Refresh();
	}

	public void Refresh()
	{
		if (_objective != null)
			GetComponent<UILabel>().text = _objective.ProgressText;
	}

	public void Pulse()
	{
		Refresh();
		TweenScale tween = GetComponent<TweenScale>();
		if (tween)
		{
			tween.Reset();
			tween.PlayForward();
		}
	}

	void Update()
	{
		Refresh();
	}
}
