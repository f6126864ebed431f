using UnityEngine;

/// <summary>
/// One goal of the goal overlay: its label shows the objective's progress, beside the optional
/// icon. Bound to null it shows the level's number of enemy waves.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class ObjectiveDisplayUI : MonoBehaviour
{
	[SerializeField] private UISprite _icon;
	private Objective _objective;

	public void BindTo(Objective objective)
	{
		_objective = objective;
		UpdateDisplay();
	}

	public void UpdateDisplay()
	{
		if (_icon)
			_icon.spriteName = _objective != null ? _objective.IconName : "icon_wave";
		GetComponent<UILabel>().text = _objective != null ? _objective.ProgressText : GameMgr.Inst.NumObjectives.ToString();
	}
}
