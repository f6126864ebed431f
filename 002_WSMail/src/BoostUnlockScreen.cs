/*
 * Modal panel that either offers the boost held in GameMgr.UnlockedBoost or announces a timed
 * boost reward. The two Setup methods pick which child group is visible, fill the labels and then
 * transition in. Accepting, backing out while connected, or logging in grants one unit of the
 * pending boost to the profile; declining, or backing out as a default user, only clears it. The
 * shared common camera is switched on when the panel enters and off once it has finished leaving.
 */
using UnityEngine;
using System;

public class BoostUnlockScreen : GUIPanel 
{
	[SerializeField]
	private UILabel _titleLabel;
	
	[SerializeField]
	private UILabel _messageLabel;

	[SerializeField]
	private UISprite _boostSprite;

	[SerializeField]
	private GameObject _connectedGroup;

	[SerializeField]
	private GameObject _unconnectedGroup;

	[SerializeField]
	private GameObject _timedBoostGroup;

	[SerializeField]
	private GameObject _upsellGroup;

	public override void TransitionIn() 
	{
		CommonScreensMgr.Inst.SetCommonCamera(this.name, true);
		base.TransitionIn();
	}

	public override void TransitionComplete()
	{
		// A negative direction marks the outward transition, so the camera is released only after
		// the panel has fully left.
		if (_transitionDir < 0)
			CommonScreensMgr.Inst.SetCommonCamera(this.name, false);

		base.TransitionComplete();
	}

	public void SetupBoostUnlockScreen()
	{
		// The profile name "DefaultUser" counts as not signed in to Facebook, which selects the
		// unconnected group and the upsell text.
		if(PlayerProfile.Inst.PlayerName == "DefaultUser")
		{
			_connectedGroup.SetActive(false);
			_unconnectedGroup.SetActive(true);
			SetupLabels(false);
		}
		else
		{
			_connectedGroup.SetActive(true);
			_unconnectedGroup.SetActive(false);
			SetupLabels(true);
		}

		_upsellGroup.SetActive(false);
		_timedBoostGroup.SetActive(false);
		TransitionIn();
	}

	/// <summary>
	/// Shows only the timed-boost group; the description and sprite come from the profile for the
	/// given id, and UnlockedBoost is left untouched.
	/// </summary>
	public void SetupTimedBoostActivationScreen(string boostId)
	{
		_titleLabel.text = Localization.Localize("title_rewardearned");
		_messageLabel.text = PlayerProfile.Inst.GetGenericBoostDescription(boostId);
		_boostSprite.spriteName = PlayerProfile.Inst.GetGenericBoostCommonSprite(boostId);

		_connectedGroup.SetActive(false);
		_unconnectedGroup.SetActive(false);
		_upsellGroup.SetActive(false);
		_timedBoostGroup.SetActive(true);
		TransitionIn();
	}

	private void AddFreeBoost()
	{
		// Grants one unit, then resets the pending boost to NoItem and saves the profile so the
		// grant persists.
		PlayerProfile.Inst.AddInventory(GameMgr.Inst.UnlockedBoost, 1);
		GameMgr.Inst.UnlockedBoost = Defines.InventoryItem.NoItem;
		PlayerProfile.Inst.SaveLocalProfile();
	}

	protected override void OnBackButton()
	{
		// Back acts as Decline for a default user and as Accept for a connected one.
		if(PlayerProfile.Inst.PlayerName == "DefaultUser")
		{
			GameMgr.Inst.UnlockedBoost = Defines.InventoryItem.NoItem;
		}
		else
		{
			AddFreeBoost();
		}
		
		TransitionOut();
	}

	public override void ButtonClicked(GUIButton button)
	{
		switch(button.name)
		{
		case "AcceptBtn":
			AddFreeBoost();
			TransitionOut();
			break;
		case "DeclineBtn":
			GameMgr.Inst.UnlockedBoost = Defines.InventoryItem.NoItem;
			TransitionOut();
			break;
		case "LogInBtn":
			// The boost is granted before the Facebook connect starts, and the panel closes only
			// in the callback, whatever status code it receives; if the dialog panel is not found,
			// the panel stays open.
			AddFreeBoost();
			NotificationDialog dialog = (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog");
			if (dialog)
				dialog.FacebookConnect (SignInFromBoostUnlock);
			break;
		case "ClaimBtn":
			TransitionOut();
			break;
		}
	}

	private void SignInFromBoostUnlock(WSApp.StatusCode error_code)
	{
		TransitionOut();
		// After sign-in the city map is closed and the world map opened in its place.
		ShellManager.Inst.getPanel("CityMapScreen").TransitionOut();
		ShellManager.Inst.getPanel("WorldMap").TransitionIn();
	}

	private void SetupLabels(bool facebook_connected)
	{
		string boostName = string.Empty, boostSpriteName = string.Empty;
		
		// A boost not listed here leaves both keys empty, and those empty keys are what get
		// localized for the title and set as the sprite name.
		switch(GameMgr.Inst.UnlockedBoost)
		{
			case Defines.InventoryItem.ScoreBoost:
				boostName = "boost_score_name";
				boostSpriteName = "icon_crit";
				break;
			case Defines.InventoryItem.BlastTiles:
				boostName = "boost_blast_tiles_name";
				boostSpriteName = "icon_powernode";
				break;
			case Defines.InventoryItem.WildCard:
				boostName = "boost_wildcard_name";
				boostSpriteName = "icon_wild";
				break;
			case Defines.InventoryItem.ExtraMatches:
				boostName = "boost_extra_matches_name";
				boostSpriteName = "icon_extramoves";
				break;
			case Defines.InventoryItem.ExtraTime:
				boostName = "boost_extra_time_name";
				boostSpriteName = "icon_extratime";
				break;
			case Defines.InventoryItem.ClearRubble:
				boostName = "boost_demolition_name";
				boostSpriteName = "icon_demo";
				break;
			case Defines.InventoryItem.LifeSteal:
				boostName = "boost_lifesteal_name";
				boostSpriteName = "icon_healsteal";
				break;
			case Defines.InventoryItem.FreeBlast:
				boostName = "boost_free_blast_name";
				boostSpriteName = "icon_fingerblast";
				break;
			case Defines.InventoryItem.FullAtomic:
				boostName = "boost_instant_nuclear_name";
				boostSpriteName = "icon_instant";
				break;
			case Defines.InventoryItem.StunRoar:
				boostName = "boost_atomic_roar_name";
				boostSpriteName = "icon_atomicroar";
				break;
		}
		
		_titleLabel.text = Localization.Localize(boostName).ToUpper() + " " + Localization.Localize("title_boostunlocked");
		_boostSprite.spriteName = boostSpriteName;

		if(facebook_connected)
		{
			_messageLabel.text = Localization.Localize("message_facebookupsold");
		}
		else
		{
			_messageLabel.text = Localization.Localize("message_facebookupsell");
		}
	}
}
