/*
 * One mail row for a WSAppMail: either a received life gift or a friend's request for a life.
 * PopulateMessage renames the accept button to "LifeBtn" or "HelpBtn", which selects the path in
 * ButtonClicked, and it writes the text and requests the sender's photo. ConsumeMail applies the
 * mail by adding one health or sending a gift back. It then removes the mail from UnreadMail,
 * saves the profile and shows the checkmark, which blocks further use and is exposed as GiftUsed.
 * UpdateLifeButton and UpdateHelpButton fade the button while it cannot be used, with 5 as the
 * health cap.
 */
using UnityEngine;
using System.Collections.Generic;

public class MailMessage : GUIPanel
{
    [SerializeField]
    private UILabel _message;
    [SerializeField] GameObject _checkmark;
    [SerializeField] GameObject _acceptBtn;
    [SerializeField] UISprite _lifeIcon;
	[SerializeField] UISprite _buttonSprite;
	[SerializeField] Color ButtonFadeColor;
	[SerializeField] UILabel _helpIcon;
	[SerializeField] UITexture _facebookPhoto;
	
	private WSAppMail _attachedMessage;

    /// <summary>
    /// Sender is resolved again through GetKnownFriend on every access and can be null for an
    /// unknown sender.
    /// </summary>
    public WSAppUser Sender { get { return WSApp.Inst.GetKnownFriend(_attachedMessage.Sender); } }
    public MailItem Item{ get { return _attachedMessage.Item; } }
    public bool GiftUsed { get { return _checkmark.activeSelf; } }
	
    public void PopulateMessage(WSAppMail message )
    {
		_attachedMessage = message;
		
		// A localized fallback name is used when the sender is not a known friend.
		string senderName = Localization.Localize("mail_someone");
        if (Sender != null)
        {
            senderName = Sender.Name;

            if (Sender.Id != null)
                WSApp.Inst.GetFriendImage(Sender.Id, UpdateImage, 100, 100);
		}
		
		// Any item other than LifeGift takes the help path.
		if(message.Item == MailItem.LifeGift){
			_acceptBtn.name = "LifeBtn";
			_lifeIcon.gameObject.SetActive(true);
			_message.text = senderName +" "+ Localization.Localize("mail_getlife");
			
			UpdateLifeButton();
		}else{
			_acceptBtn.name = "HelpBtn";
			_helpIcon.gameObject.SetActive(true);
			_message.text = senderName +" "+ Localization.Localize("mail_sendlife");
		
			UpdateHelpButton();
		}
    }

    public void UpdateImage(string id, Texture2D texture)
    {
        _facebookPhoto.mainTexture = texture;
    }

    public void ConsumeMail(MailItem type)
    {
        // The checkmark marks the mail as consumed, so a second call returns at once.
        if (_checkmark.activeSelf)
            return;

        // Validate that the message is what what we tried to consume
        if (type == MailItem.LifeGift && _attachedMessage.Item == MailItem.LifeGift)
        {
            // Make sure no LifeGift requests are consumed if your at max health.
            if (PlayerProfile.Inst.CurrentHealth < 5)
            {
                // Order: remove the mail, apply the health, save, then show the checkmark and
                // refresh the screen's fades.
                PlayerProfile.Inst.UnreadMail.Remove(_attachedMessage);

                PlayerProfile.Inst.ModifyHealth(1, true);

                PlayerProfile.Inst.SaveLocalProfile();

                _checkmark.SetActive(true);

                ((MessageScreen)ShellManager.Inst.getPanel("MessagesScreen")).UpdateButtonFades();
				((MessageScreen)ShellManager.Inst.getPanel("MessagesScreen")).UpdateLifeFades();
            }
            else
            {
                UpdateLifeButton();
            }
        }

        if (type == MailItem.LifeRequest && _attachedMessage.Item == MailItem.LifeRequest)
        {
            // Validate that we have not already sent this friend a gift
            if (!WSApp.Inst.HasGiftBeenSent(Sender))
            {
                PlayerProfile.Inst.UnreadMail.Remove(_attachedMessage);

                WSApp.Inst.SendGift(Sender, MailItem.LifeGift, 1);

                PlayerProfile.Inst.SaveLocalProfile();

                _checkmark.SetActive(true);

                ((MessageScreen)ShellManager.Inst.getPanel("MessagesScreen")).UpdateButtonFades();
				((MessageScreen)ShellManager.Inst.getPanel("MessagesScreen")).UpdateHelpFades();
            }
            else
            {
                UpdateHelpButton();
            }
        }
    }
	
	public override void ButtonClicked(GUIButton button)
	{
		switch (button.name)
		{
			case "LifeBtn":
				// The health cap is checked here before ConsumeMail, which checks it again.
				if(PlayerProfile.Inst.CurrentHealth < 5){
		            AudioController.Play("sfx_ui_button_confirm");
					ConsumeMail(MailItem.LifeGift);
				}
			break;
			
			case "HelpBtn":
				if(_attachedMessage.Item == MailItem.LifeRequest){
		            AudioController.Play("sfx_ui_button_confirm");
					ConsumeMail(MailItem.LifeRequest);
				}
			break;
		}
	}
	
	public override void ButtonPressed(GUIButton button, bool isDown)
	{
		switch (button.name)
		{
			case "LifeBtn":
				if(PlayerProfile.Inst.CurrentHealth < 5){
					button.ResetAndPlayTweens();
				}
			break;
			case "HelpBtn":
				// The press tween plays only while a gift can still be sent to this sender.
				if(!WSApp.Inst.HasGiftBeenSent(Sender)){
					button.ResetAndPlayTweens();
				}
			break;
		}
	}
	
	public void UpdateLifeButton(){
		if(_lifeIcon.gameObject.activeSelf){
			// The button fades only at full health on an unused gift; a consumed row stays white
			// next to its checkmark.
			if(PlayerProfile.Inst.CurrentHealth == 5 && !_checkmark.activeSelf){
				_lifeIcon.color = ButtonFadeColor;
				_buttonSprite.color = ButtonFadeColor;
			}else{
				_lifeIcon.color = Color.white;
				_buttonSprite.color = Color.white;
			}
		}
	}
	
	public void UpdateHelpButton(){
		if(_helpIcon.gameObject.activeSelf){
			// The button fades only when a gift was already sent and this row was not the one that
			// sent it.
			if(WSApp.Inst.HasGiftBeenSent(Sender) && !_checkmark.activeSelf){
				_helpIcon.color = ButtonFadeColor;
				_buttonSprite.color = ButtonFadeColor;
			}else{
				_helpIcon.color = Color.white;
				_buttonSprite.color = Color.white;
			}
		}
	}
}
