/*
 * Top navigation bar showing the player's star count, with a loading spinner while friend data is
 * fetched. It listens to WSApp's friend data event only between TransitionIn and TransitionOut,
 * and refreshes the count when that fetch succeeds.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////
// Title Header
public class NavBar : GUIPanel
{
	[SerializeField]
	GameObject _loadingSpinner;

	[SerializeField]
	UILabel StarCountLabel;
	
	public override void TransitionIn()
	{
		WSApp.Inst.GetFriendDataEvent += GetFriendDataCallback;
		_loadingSpinner.SetActive(false);
		UpdateDisplay();
		base.TransitionIn();
	}
	
	public override void TransitionOut()
	{
		WSApp.Inst.GetFriendDataEvent -= GetFriendDataCallback;
		base.TransitionOut();
	}

	public void UpdateStarCount()
	{
		StarCountLabel.text = PlayerProfile.Inst.CurrentExperience.ToString();
	}

	void Update()
	{
		// Polls the last friend data status every frame. While it reports UPDATING, the spinner is
		// shown and turned 360 degrees per second about z; the callback hides it again.
		if((WSApp.Inst != null) && (WSApp.Inst.GetLastStatus("GetFriendDataEvent") == WSApp.StatusCode.UPDATING))
		{
			_loadingSpinner.SetActive(true);
			_loadingSpinner.transform.Rotate(new Vector3(0.0f, 0.0f, -360.0f * Time.deltaTime));
		}
	}

	public override void ButtonClicked(GUIButton button)
	{
		// Clicks are ignored while this panel is transitioning, while an overlay or the purchase
		// screen is up, or while the world map refuses input.
		if (_transitionDir != 0 ||
            ShellManager.Inst.OverlayPanelActive ||
            CommonScreensMgr.Inst.IsPanelActive("PurchaseScreen") ||
            !ShellManager.Inst.getPanel("WorldMap").GetComponent<WorldMap>().AllowInput)
        {
			return;
		}

		switch (button.name)
		{
			
			case "WorldMapBtn":
				AudioController.Play("sfx_ui_button_confirm");
				GUIPanel panel = ShellManager.Inst.getPanel("WorldMap");
				// Opening the world map also closes the city map, but only if the world map is not
				// already active.
				if (!panel.IsActive)
				{
					panel.TransitionIn();
					ShellManager.Inst.getPanel("CityMapScreen").TransitionOut();
				}
				break;
			
			case "OptionsBtn":
				AudioController.Play("sfx_ui_button_confirm");
				ShellManager.Inst.getPanel("OptionsScreen").TransitionIn();
				break;
			
			default:
				break;
		}
	}


	// 3 states here: 
	// ANIM (turn on Loading animation), 
	// SUCCESS (turn off animation, update player data)
	// or FAIL (turn off animation, do nothing)
	private void GetFriendDataCallback(WSApp.StatusCode result)
	{
		// Don't respond to fail messages. 
		if ((int)result > 0)
			return;

		// Success and any status not above zero hide the spinner, but only success refreshes the
		// display.
		_loadingSpinner.SetActive(false);
		if (result == WSApp.StatusCode.SUCCESS)
			UpdateDisplay();
	}
 
	public void UpdateDisplay()
	{
		UpdateStarCount();
	}
}
