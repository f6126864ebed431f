/*
 * Runs the title screen: it shows the log-in or the log-out button depending on the last saved
 * user, starts the logo and a delayed footstep loop, and routes button presses. Which of the two
 * buttons is active doubles as the signed-in flag when Play is pressed. Play loads the default
 * profile, stops at the corrupt-data popup if needed, then starts the first level or opens the
 * menu panels, and counts a title ad occurrence saved to the local profile. Facebook sign-in
 * started here reaches the same ad count through its callbacks.
 */
using UnityEngine;
using System.Collections;

public class TitleScreen : GUIPanel
{
	#region Member vars
	
	[SerializeField]
	private GameObject LogInButton;
	[SerializeField]
	private GameObject LogOutButton;
	[SerializeField]
	private GameObject ConfirmQuitDialog;
	[SerializeField]
	private GameObject CorruptDataDialog;
	[SerializeField]
	private Animation _logoAnimation;	
	[SerializeField]
	private float FootstepWaitTime = 2.5f;
	#endregion
	
	#region Methods
	
	public override void TransitionIn()
	{
		AudioController.StopMusic();
		// A saved user other than "DefaultUser" is treated as signed in, so only the log-out
		// button shows.
		if (PlayerPrefs.HasKey("MostRecentUser") && PlayerPrefs.GetString("MostRecentUser") != "DefaultUser")
		{
			LogInButton.SetActive (false);
			LogOutButton.SetActive(true);
			
		}
		else
		{
			LogInButton.SetActive (true);
			LogOutButton.SetActive(false);
		}
	
		base.TransitionIn();
		_logoAnimation.Play();
		
		StartCoroutine(WaitAndPlayFootsteps());
		WSApp.Inst.ClearBadgeNotification(-1);
		WSApp.Inst.DisplayFuseNotifications();
		
	}
	
	public override void TransitionOut()
	{
	    PlayerProfile.Inst.UpdatePlayerHeader();
		base.TransitionOut();
	}
	
	protected override void OnBackButton ()
	{
		// Back is ignored mid-transition; otherwise it closes an open corrupt-data popup, and only
		// when none is open asks to quit.
		if ( IsTransitioning ) return;

		if ( CorruptDataDialog.activeSelf ) {
			ActivateCorruptPopup(false);
		} else {		
			ConfirmQuitDialog.SetActive(true);
		}
	}
	
	public override void ButtonClicked (GUIButton button)
	{
		switch ( button.name ) {
			case "PlayBtn" :
				AudioController.Play("sfx_ui_button_confirm");
				
				PlayerProfile.Inst.SetupOnGameStart("DefaultUser");
				if (  PlayerProfile.Inst.CorruptData ) {
					ActivateCorruptPopup(true);
					return;
				}
			
				// The first-level tutorial is allowed here only for guests; a signed-in player
				// goes to the menu, then the Facebook connect runs with PlayButtonCallback.
				PlayGame( !LogOutButton.activeSelf );
				
                // The check keeps this from starting a second loop if the delayed footsteps
                // already started one.
                if (!AudioController.IsPlaying("sfx_Godzilla_footstep_loop"))
                {
					AudioController.Play("sfx_Godzilla_footstep_loop");
				}
			
				if ( LogOutButton.activeSelf ) {
					NotificationDialog dialog = (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog");
					if ( (bool)dialog ) {
						dialog.FacebookConnect(PlayButtonCallback);
					}
				} else {
					// On the title screen, guests only
					// Occurrences is +1 because the ads controller is checked upon exiting the stage
					WSApp.Inst.ShowAd("ad_title_frequency",
						++PlayerProfile.Inst.MyData.AdTitleOccurrences);
					// Save event count
					PlayerProfile.Inst.SaveLocalProfile();
				}
				break;
			
			case "FacebookBtn" :
				AudioController.Play("sfx_ui_button_confirm");
				NotificationDialog d = (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog");
				if( d )
				{
					d.FacebookConnect( LogInButtonCallback );
				}
				
				break;
			
			case "LogOutBtn" :
				AudioController.Play("sfx_ui_button_confirm");
				NotificationDialog n = (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog");
				if( n )
				{
					n.LogOut(false);
				}
				break;
			
			case "QuitCancelBtn" :
				AudioController.Play("sfx_ui_button_cancel");
				ConfirmQuitDialog.SetActive(false);
				break;
			
			case "CorruptAcceptBtn" :
				AudioController.Play("sfx_ui_button_confirm");
				ActivateCorruptPopup(false);
				break;
			
			case "QuitConfirmBtn" :
				Application.Quit();
				break;
		}
	}
	
	private void LogInButtonCallback(WSApp.StatusCode error_code)
	{
		// Sign-in from the Facebook button allows the first-level tutorial.
		PlayGame(true);
		// On the title screen, FB users only
		// Occurrences is +1 because the ads controller is checked upon exiting the stage
		WSApp.Inst.ShowAd("ad_title_frequency",
			++PlayerProfile.Inst.MyData.AdTitleOccurrences);
		// Save event count
		PlayerProfile.Inst.SaveLocalProfile();
		
	}
	
	private void PlayButtonCallback(WSApp.StatusCode error_code)
	{
		WorldMap map = (WorldMap)ShellManager.Inst.getPanel(
			"WorldMap");
		
		// Play opened the map before starting the connect, so it is refreshed here afterwards.
		if ( (bool)map ) map.Refresh();	
		
		// On the title screen, FB users only
		// Occurrences is +1 because the ads controller is checked upon exiting the stage
		WSApp.Inst.ShowAd("ad_title_frequency",
			++PlayerProfile.Inst.MyData.AdTitleOccurrences);
		// Save event count
		PlayerProfile.Inst.SaveLocalProfile();
	}
	
	private void PlayGame(bool allow_ftue)
	{
		// The first level counts as unplayed while its score is zero or less; then LEVEL001 starts
		// in tokyo directly and the title object is just deactivated, without TransitionOut.
		if ( allow_ftue && PlayerProfile.Inst.GetLevelScore("LEVEL001") <= 0 ) {
                        AnalyticsMgr.Inst.IsFirstSession = true;
			GameMgr.Inst.SetupLevel("LEVEL001", "tokyo", 0, false);
            this.gameObject.SetActive(false);
		} else {      
			AudioController.PlayMusic("mus_menu_background");
			ShellManager.Inst.getPanel("NavBar").TransitionIn();
			PlayerHeader header = (PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader");
			if ( (bool)header ) {
				header.Initialize();
				header.TransitionIn();
				header.RefreshTimedBoostDisplays(false);
			}
				
			WorldMap map = (WorldMap)ShellManager.Inst.getPanel("WorldMap");
			map.TransitionIn();
			map.CenterOnCurrentCity();
			
			// TransitionOut also updates the player header before the base transition.
			TransitionOut();
		}
	}
	
	IEnumerator WaitAndPlayFootsteps()
	{
		// Started from TransitionIn, so the loop begins this long after the title appears unless
		// Play has already started it.
		yield return new WaitForSeconds(FootstepWaitTime);
        if (!AudioController.IsPlaying("sfx_Godzilla_footstep_loop")) {
					AudioController.Play("sfx_Godzilla_footstep_loop");
		}
	}
	
	public void ActivateCorruptPopup(bool active)
	{
		CorruptDataDialog.SetActive(active);
	}
	
	#endregion
}
