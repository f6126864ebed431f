/*
 * Shows one leaderboard row (name, rank, score and portrait) from a FriendLeaderData, plus a help
 * button that sends that friend a life gift. Init fills the labels and stores this row as the
 * data's Parent. UpdateImage later copies the data's image into the portrait. The helpActive flag
 * gates both the click and the press tween, and sending a gift fades the button with
 * ButtonFadeColor.
 */
using UnityEngine;

public class LeaderboardEntry : GUIPanel
{
	public UILabel Name;
	public UILabel Rank;
	public UILabel Score;
	public UITexture Portrait;

    [SerializeField]
    private UISprite HelpButtonSprite;
	
    [SerializeField]
    private UILabel HelpButtonLabel;
    
    [SerializeField]
    private Color ButtonFadeColor;

    private FriendLeaderData _data;
	private bool helpActive;
	
    public void Init(FriendLeaderData data, int rank)
    {
        _data = data;
        _data.Parent = this;

        // The player's own row is any entry with a null name, the "DefaultUser" placeholder, or a
        // name or ID equal to the profile's player name. The null test comes first, so Split below
        // never sees a null name.
        if (data.Name == null || data.Name == "DefaultUser" || data.Name == PlayerProfile.Inst.PlayerName || data.ID == PlayerProfile.Inst.PlayerName)
        {
            //hide the help button for 'You'
            HelpButtonLabel.transform.parent.gameObject.SetActive(false);
            Name.text = Localization.Localize("title_leaderboard_player");
        }
        else
        {
			HelpButtonLabel.transform.parent.gameObject.SetActive(true);
			// The button starts faded when a gift has already gone to this friend.
			if ( WSApp.Inst.HasGiftBeenSent( _data.Friend ) ) {
				ActivateHelpButton( false );
			} else {
				ActivateHelpButton( true );
			}
			
            //display first name only
            Name.text = data.Name.Split(' ')[0];
        }

        Rank.text = rank.ToString();
        Score.text = data.Score.ToString();
        
        // The portrait stays empty until UpdateImage runs.
        Portrait.mainTexture = null;
    }

    public void UpdateImage()
    {
        _data.UpdateImage();
        Portrait.mainTexture = _data.Image;
    }
	
	public override void ButtonClicked(GUIButton button)
	{
		switch (button.name)
		{
			case "HelpBtn":
			
				// Once a gift is sent, helpActive is false, so further clicks send nothing.
				if ( helpActive ) {
					AudioController.Play( "sfx_ui_button_confirm" );
					WSApp.Inst.SendGift(_data.Friend, MailItem.LifeGift, 1);
					ActivateHelpButton( false );
				}
			
			break;
		}
	}
	
	public override void ButtonPressed(GUIButton button, bool isDown)
	{
		switch (button.name)
		{
			case "HelpBtn":
			
				if ( helpActive ) {
					button.ResetAndPlayTweens();
				}
			
			break;
		}
	}
	
	private void ActivateHelpButton( bool active ) {
		
		helpActive = active;
		
		if ( active ) {
			HelpButtonSprite.color = Color.white;
			HelpButtonLabel.color = Color.white;
		} else {
			HelpButtonSprite.color = ButtonFadeColor;
			HelpButtonLabel.color = ButtonFadeColor;
		}
	}
}
