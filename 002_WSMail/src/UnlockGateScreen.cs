/*
 * Drives a modal panel that either asks the player to unlock a gate, free or by purchase, or
 * offers lives when energy runs out. One of the Prompt methods must be called first: it fills the
 * labels, picks which button group is shown, stores the caller's callback and calls TransitionIn.
 * Button names routed through ButtonClicked then open the purchase screen, unlock directly, send a
 * life request or start a sign-in, and UnlockGate reports the outcome to the stored callback.
 * While the panel is active, Update keeps the life timer text and the buy button's look in step
 * with the player's current health.
 */
using UnityEngine;


public class UnlockGateScreen : GUIPanel
{
    /// <summary>
    /// Set by the Prompt methods and read by the PayBtn case to decide which item the purchase
    /// screen is set up for.
    /// </summary>
    private enum ScreenType { Gate, Energy };

    [SerializeField] private UILabel GateTitleLabel;
    [SerializeField] private UILabel GateMessageLabel;

    [SerializeField] private UILabel EnergyTimerLabel;

    [SerializeField] private GameObject LivesGroup;
    [SerializeField] private GameObject GateGroup;
    [SerializeField] private GameObject GateBuyBtn;
    [SerializeField] private GameObject GateUnlockBtn;

    [SerializeField] private UISprite BuyLivesBtn;
    [SerializeField] private UILabel BuyLivesLabel;
    [SerializeField] private Color LivesBtnDisabledColor;

    [SerializeField] private GameObject AskButton;
    [SerializeField] private GameObject LoginButton;  

    /// <summary>
    /// Replaced on every prompt, so only the most recent caller is told the outcome; it may be
    /// null.
    /// </summary>
    private System.Action<bool> CallBack;
    private ScreenType CurrentScreen;

    /// <summary>
    /// True only when health is exactly zero, so the buy-lives button is dimmed and ignored while
    /// any life remains.
    /// </summary>
    private bool CanBuyLives  { get {  return PlayerProfile.Inst.CurrentHealth == 0; } }

    public override void TransitionIn()
    {
        AudioController.Play ("sfx_ui_menu_dropin");

        // The common camera is switched on here and switched off in TransitionComplete, so the two
        // must stay paired.
        CommonScreensMgr.Inst.SetCommonCamera(name, true);

        // Only signed-in players can ask friends for lives; everyone else sees the login button in
        // its place.
        AskButton.SetActive(WSApp.Inst.SignedIn);
        LoginButton.SetActive(!WSApp.Inst.SignedIn);

        base.TransitionIn();
    }

    public override void TransitionComplete()
    {
        // A negative direction marks an outgoing transition, so the camera is released only after
        // the panel has left, not after it arrived.
        if(_transitionDir < 0)
        {
            CommonScreensMgr.Inst.SetCommonCamera(name, false);
        }

        base.TransitionComplete();
    }

	private void Update()
    {
        if(EnergyTimerLabel.gameObject.activeSelf)
        {
            EnergyTimerLabel.text = PlayerProfile.Inst.TimeUntilLifeLabel();
        }

        // Recomputed every frame because health can change while the panel is open, so the button
        // state never goes stale.
        if( CanBuyLives )
        {
            BuyLivesBtn.color = Color.white;
            BuyLivesLabel.alpha = 1;
        }
        else
        {
            BuyLivesBtn.color = LivesBtnDisabledColor;
            // The label fades to the same alpha as the disabled tint so text and sprite look
            // equally dimmed.
            BuyLivesLabel.alpha = LivesBtnDisabledColor.a;
        }
	}

    public void PromptUnlockLevels(string cityName, int zoneIndex, int remainingStars, System.Action<bool> callBack = null)
    {
        GateTitleLabel.text = Localization.Localize(cityName) + " " + Localization.Localize("title_zone") + " " + zoneIndex.ToString();

        SetupUnlockParameters(remainingStars);

        CallBack = callBack;

        TransitionIn();
    }

    public void PromptUnlockCity(string cityName, int remainingStars, System.Action<bool> callBack = null)
    {
        GateTitleLabel.text = Localization.Localize(cityName);

        SetupUnlockParameters(remainingStars);

        CallBack = callBack;

        TransitionIn();
    }

    private void SetupUnlockParameters(int remainingStars)
    {
        CurrentScreen = ScreenType.Gate;
        LivesGroup.SetActive(false);
        GateGroup.SetActive(true);

        // Zero or fewer stars still needed means the gate opens for free, so the unlock button
        // replaces the buy button.
        if (remainingStars <= 0)
        {
            GateBuyBtn.SetActive(false);
            GateUnlockBtn.SetActive(true);

            GateMessageLabel.text = Localization.Localize("message_unlockgate");
        }
        else
        {
            GateBuyBtn.SetActive(true);
            GateUnlockBtn.SetActive(false);

            // One star gets its own singular message; otherwise the count is formatted in, so 3
            // remaining puts "3" into the localized placeholder.
            if( remainingStars == 1 )
                GateMessageLabel.text = Localization.Localize("message_buyunlockgate1");
            else
                GateMessageLabel.text = string.Format(Localization.Localize("message_buyunlockgate"), remainingStars.ToString());
        }
    }

    public void PromptStamina(System.Action<bool> callBack = null)
    {
        CurrentScreen = ScreenType.Energy;
        LivesGroup.SetActive(true);
        GateGroup.SetActive(false);

        CallBack = callBack;

        TransitionIn();
    }

    protected override void OnBackButton()
    {
        // Back presses are ignored while the purchase screen is open, so that dialog is dealt with
        // before this panel can close underneath it.
        if (CommonScreensMgr.Inst.IsPanelActive("PurchaseScreen"))
            return;

		AudioController.Play ("sfx_ui_button_cancel");
        TransitionOut();
    }

    public override void ButtonClicked(GUIButton button)
    {
        switch(button.name)
        {
            case "BackBtn":
                OnBackButton();
            break;
        
            case "SocialBtn":
                AudioController.Play ("sfx_ui_button_confirm");
                AnalyticsMgr.Inst.FriendRequestMade("Life Request");
                WSApp.Inst.SendRequest(Localization.Localize("request_getlife_title"), 
                                       Localization.Localize("request_getlife_request"),
                                       MailItem.LifeRequest); // Life Request              
            break;

            case "LoginBtn":
                NotificationDialog dialog = (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog");
                dialog.FacebookConnect(OnSignIn);
            break;

            case "PayBtn":
                if(CurrentScreen == ScreenType.Gate)
                {
                    PurchaseScreen PurchaseScreen_Buy = (PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen");
                    // UnlockGate becomes the purchase result handler, so the stored callback
                    // learns whether the purchase succeeded.
                    PurchaseScreen_Buy.SetupItemPurchase("icon_key", UnlockGate);
                AudioController.Play ("sfx_ui_button_confirm");
                }
                else
                {
                    // On the energy screen the pay button does nothing while the player still has
                    // any life.
                    if (CanBuyLives)
                    {
                        PurchaseScreen PurchaseScreen_Lives = (PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen");
                        PurchaseScreen_Lives.SetupItemPurchase("icon_extralife", UnlockGate);
                AudioController.Play ("sfx_ui_button_confirm");
                    }
                }
            break;

            case "UnlockBtn":
                AudioController.Play ("sfx_ui_button_confirm");
                UnlockGate(true);
            break;
       
        }
    }

    public override void ButtonPressed (GUIButton button, bool isDown)
    {
        
        switch(button.name)
        {
            case "PayBtn":
            // Press tweens play only when the button is usable, matching the tint chosen in
            // Update.
            if(CanBuyLives) button.ResetAndPlayTweens();
            break;
        }
    }

    private void UnlockGate(bool success, int quantity = 1)
    {
        // The callback hears about failure too, but only success saves the profile and closes the
        // panel.
        if(CallBack != null) 
            CallBack(success);

        if(success)
        {
            PlayerProfile.Inst.SaveLocalProfile();
            TransitionOut();
        }
    }

    private void OnSignIn(WSApp.StatusCode error_code)
    {
        NewCityMapPanel CityMapPanel = (NewCityMapPanel)ShellManager.Inst.getPanel("CityMapScreen");
        // Navigation and the button swap happen only if the city map panel exists and the player is
        // now signed in; after a failed or cancelled sign-in the dialog stays as it was.
        if(CityMapPanel && WSApp.Inst.SignedIn)
        {
            CityMapPanel.TransitionOut();            
            CommonScreensMgr.Inst.getPanel("PreGameScreen").TransitionOut();
            ShellManager.Inst.getPanel("WorldMap").TransitionIn();
            ShellManager.Inst.UpdateDisplays();
            LoginButton.SetActive(false);
            AskButton.SetActive(true);
        }
    }
}
