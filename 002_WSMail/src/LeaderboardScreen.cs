/*
 * Shows the leaderboard for the current level. Depending on sign-in and friend-data state, it
 * shows a loading spinner, a Facebook sign-in button or an invite button, or enables list
 * scrolling. Start points this object's UIDragScrollView at the LeaderboardList panel's scroll
 * view. TransitionIn subscribes to GetFriendDataEvent and runs SetupScreen, and TransitionOut
 * unsubscribes, so a successful friend-data update rebuilds the screen only while it is shown.
 * After Facebook sign-in, the callback used depends on the loaded scene: Shell returns to the
 * world map, and Game resets and returns to the map.
 */
using UnityEngine;

public class LeaderboardScreen : GUIPanel
{
    [SerializeField] GameObject _loadingSpinner;
    [SerializeField] GameObject _facebookButton;
    [SerializeField] GameObject _shareButton;
	[SerializeField] UIDragScrollView _dragView;

    LeaderboardList leaderList;

	public override void Start()
	{
		// CommonScreensMgr must already hold a panel named "LeaderboardList" when Start runs.
		leaderList = CommonScreensMgr.Inst.getPanel("LeaderboardList").GetComponent<LeaderboardList>();
		GetComponent<UIDragScrollView>().scrollView = leaderList.GetComponent<UIScrollView>();
		base.Start();
	}

    private void SetupScreen()
    {
        // All four states are switched off first, so only the branch chosen below stays visible.
        _loadingSpinner.SetActive(false);
        _facebookButton.SetActive(false);
        _shareButton.SetActive(false);
		_dragView.enabled = false;

        string leaderboardName;

        //do the correct leaderboard setup depending on the screen we are located on.
        if (Application.loadedLevelName == "Shell")
            leaderboardName = ((PreGameScreen)CommonScreensMgr.Inst.getPanel("PreGameScreen")).SelectedLevel;
        else
            leaderboardName = GameMgr.Inst.CurrentLevel;

		// The level name is mapped through ChallengeMgr, and the resulting key drives population,
		// the data lookup and the player's score check.
		leaderboardName = ChallengeMgr.Inst.GetLeaderboardName( leaderboardName );
		
        PopulateLeaderboard.Inst.PopulateForLevel(leaderboardName);

        // The count is read after PopulateForLevel, so it reflects the freshly populated data.
        int leaderCount = WSApp.Inst.GetLeaderboardData(leaderboardName).Count;

        if (!WSApp.Inst.SignedIn)
        {
            _facebookButton.SetActive(true);
        }
        else
        {
            // While friend data is still updating, the spinner is shown. GetFriendDataCallback
            // reruns SetupScreen once the update succeeds.
            if (WSApp.Inst.GetLastStatus("GetFriendDataEvent") == WSApp.StatusCode.UPDATING)
            {
                _loadingSpinner.SetActive(true);
            }
            else if ((leaderCount == 0) || (leaderCount == 1 && (PlayerProfile.Inst.GetLevelScore(leaderboardName) > 0)))
            {
                // Reached when the list is empty or holds one entry while the player has a score.
                // For example, count 1 with score 1200 shows Share, while count 1 with score 0
                // enables scrolling instead.
                _shareButton.SetActive(true);
            }
            else
            {
                _dragView.enabled = true;
            }
        }
    }

    public override void TransitionIn()
    {
        // This subscription is paired with the removal in TransitionOut, so the handler is not
        // left attached after the screen leaves.
        WSApp.Inst.GetFriendDataEvent += GetFriendDataCallback;

        SetupScreen();

        CommonScreensMgr.Inst.getPanel("LeaderboardList").TransitionIn();
        CommonScreensMgr.Inst.SetCommonCamera(this.name, true);
        base.TransitionIn();
    }

    public override void TransitionOut()
    {
        WSApp.Inst.GetFriendDataEvent -= GetFriendDataCallback;
        CommonScreensMgr.Inst.getPanel("LeaderboardList").TransitionOut();

        base.TransitionOut();
    }

    public override void TransitionComplete()
    {
        // A negative _transitionDir releases the common camera that TransitionIn claimed.
        if (_transitionDir < 0)
            CommonScreensMgr.Inst.SetCommonCamera(this.name, false);

        base.TransitionComplete();
    }

    void Update()
    {
        if (_loadingSpinner.activeSelf)
        {
            // Spins around negative z at k360RotationDegrees per second; scaling by deltaTime
            // keeps the rate independent of frame rate.
            _loadingSpinner.transform.Rotate(new Vector3(0, 0, -M3Constants.k360RotationDegrees * Time.deltaTime));
        }
    }

    public override void ButtonClicked(GUIButton button)
    {
        switch (button.name)
        {
            case "FacebookBtn":
                {
                    AudioController.Play("sfx_ui_button_confirm");

                    NotificationDialog dialog = (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog");
                    // The dialog opens only in the Shell or Game scene; any other scene name
                    // leaves the click without effect.
                    if (dialog)
                    {
                        if (Application.loadedLevelName == "Shell")
                            dialog.FacebookConnect(SignInFromShell);
                        else if (Application.loadedLevelName == "Game")
                            dialog.FacebookConnect(SignInFromGame);
                    }
                }
                break;
            case "ShareBtn":
                {
                    AudioController.Play("sfx_ui_button_confirm");

                    AnalyticsMgr.Inst.FriendRequestMade("Invite Request");
                    
                    //launch share dialog
                    WSApp.Inst.SendRequest(
                        Localization.Localize("request_invite_title"),
                        Localization.Localize("request_invite_request"),
                        MailItem.InviteRequest,
                        null);
                }
                break;
        }
    }

    void SignInFromShell(WSApp.StatusCode error_code)
    {
        // The return to the world map runs only if the city map panel is found.
        NewCityMapPanel cityMap = (NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen");
        if (cityMap)
        {
            cityMap.TransitionOut();
            CommonScreensMgr.Inst.getPanel("PreGameScreen").TransitionOut();
            ShellManager.Inst.getPanel("WorldMap").TransitionIn();
            ShellManager.Inst.UpdateDisplays();
        }
    }

    void SignInFromGame(WSApp.StatusCode error_code)
    {
        // The status code is not examined; sign-in from the game always closes the panels and
        // returns to the map.
        CommonScreensMgr.Inst.TransitionOutAllPanels();

        // Results and failed screens are looked up by object name and closed only if present.
        GameObject screen = GameObject.Find("ResultsScreen");
        if (screen != null)
        {
            screen.GetComponent<GUIPanel>().TransitionOut();
        }
        screen = GameObject.Find("FailedScreen");
        if (screen != null)
        {
            screen.GetComponent<GUIPanel>().TransitionOut();
        }

        // Game data is reset before ReturnToMap is called.
        GameMgr.Inst.ResetData();
        GameMgr.Inst.ReturnToMap(false);
    }

    void GetFriendDataCallback(WSApp.StatusCode result)
    {
        // Failed or in-progress results leave the current screen state as it is.
        if (result != WSApp.StatusCode.SUCCESS)
            return;

        SetupScreen();
    }
}
