/*
 * Bootstraps the menu shell scene. With no game manager yet, it creates a SetupController object.
 * Otherwise it hooks three loading-screen callbacks: hide the map, header and nav bar when a game
 * load starts; deactivate the player loader while scene objects load; and, when the shell
 * finishes, restore the menu or show the title screen.
 */
using UnityEngine;
using System.Collections;
using P31RestKit;
using Prime31;

public class ShellInit : MonoBehaviour
{
    void Awake()
    {
        if ( !GameMgr.Inst )
        {
            GameObject setupController = new GameObject( "SetupController" );
            setupController.AddComponent<SetupController>();
        }
        else
        {
            LoadingScreen.Inst.LoadStarted = new LoadingScreen.LoadStartedDelegate( StartedLoadingGame );
            LoadingScreen.Inst.LoadSceneObjectsAsync = new LoadingScreen.LoadSceneObjectsAsyncDelegate( LoadSceneObjectsAsync );
            LoadingScreen.Inst.LoadFinished = new LoadingScreen.LoadFinishedDelegate( FinishedLoadingShell );
        }
    }

    void StartedLoadingGame()
    {
        GUIPanel panel = ShellManager.Inst.getPanel("CityMapScreen");
        if (panel) panel.TransitionOut();

        panel = ShellManager.Inst.getPanel("PlayerHeader");
        if (panel) panel.TransitionOut();

        panel = ShellManager.Inst.getPanel("NavBar");
        if (panel) panel.TransitionOut();
    }

    IEnumerator LoadSceneObjectsAsync()
    {
        PlayerLoader.Inst.gameObject.SetActive(false);
        yield break;
    }

    void FinishedLoadingShell()
    {
        ShellManager.Inst.TransitionOutAllPanels();

		GameMgr.Inst.PlayingCredits = false;

        // The menu comes back directly only when the title is to be skipped and the profile is not
        // corrupt; otherwise the title shows, and setting SkipTitle means later shell loads go
        // straight to the menu.
        if (GameMgr.Inst.SkipTitle && !PlayerProfile.Inst.CorruptData)
        {
            AudioController.PlayMusic("mus_menu_background");
            AudioController.Play("sfx_Godzilla_footstep_loop");
            GUIPanel panel = ShellManager.Inst.getPanel("NavBar");
            if (panel) panel.TransitionIn();

            PlayerHeader ph = (PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader");
            if (ph)
            {
                ph.TransitionIn();
                // The header is shown before it is initialized and its timed-boost displays
                // refreshed.
                ph.Initialize();
                ph.RefreshTimedBoostDisplays(false);
            }
            GameMgr.Inst.ShellFinishedLoading();
        }
        else
        {
            GameMgr.Inst.SkipTitle = true;
            TitleScreen ts = (TitleScreen)ShellManager.Inst.getPanel("TitleScreen");
            if (ts)
            {
                ts.TransitionIn();
                if (PlayerProfile.Inst.CorruptData)
                    ts.ActivateCorruptPopup(true);
            }
        }

        // Hands screen dimming back to the device's own setting.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
}
