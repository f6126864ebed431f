/*
 * Drives a header bar with five energy sprites and a refill timer, highlight states for the mail
 * and upgrade buttons, a swap between the buy-lives button and an infinite-lives icon, and up to
 * three timed-boost displays. Initialize must run once first to build the pool of boost displays
 * that RefreshTimedBoostDisplays rebinds to PlayerProfile's timed boosts. TransitionIn subscribes
 * to new-mail events and redraws everything through UpdateDisplay, and TransitionOut unsubscribes.
 * Update keeps the timer text current while SetHealth has it visible, and ButtonClicked routes the
 * three header buttons to other panels once input is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PlayerHeader : GUIPanel
{
	private const int NUM_BOOST_DISPLAYS = 3;
	/// <summary>
	/// Once no boosts remain, TimedBoostRoot stays active this many seconds before it is hidden.
	/// </summary>
	private readonly float WAIT_TO_DISABLE_DURATION = 0.3f;
	private readonly string InactiveBackground = "button_background_cyan";
	private readonly string ActiveBackground = "button_background_orange";

	[SerializeField] private Color EnergyFullColor;
	[SerializeField] private Color EnergyDepletedColor;
	[SerializeField] private UISprite[] EnergySprites;
	[SerializeField] private UILabel EnergyTimerLabel;

	[SerializeField] private GameObject BuyLivesButton;
	[SerializeField] private GameObject InfLivesIcon;

	[SerializeField] private GameObject UpgradeGlowObject;
	[SerializeField] private GameObject UpgradeSheen;
    [SerializeField] private UISprite UpgradeBtnBack;

    [SerializeField] private GameObject MailLabel;
	[SerializeField] private GameObject MailSheen;
	[SerializeField] private GameObject MailGlow;
    [SerializeField] private UISprite MailBtnBack;

    [SerializeField] private GameObject TimedBoostRoot;
	[SerializeField] private TimedBoostShellUI BaseTimedBoostDisplay;
	[SerializeField] private float WidthSpacing;

	/// <summary>
	/// Pool of boost displays: the front entries are bound to the current boosts in PlayerProfile's
	/// order, and displays left without a boost are moved to the back.
	/// </summary>
	private List<TimedBoostShellUI> TimedBoostDisplays = new List<TimedBoostShellUI>();
	
	/// <summary>
	/// Must run once before RefreshTimedBoostDisplays, which otherwise finds an empty pool and
	/// binds nothing.
	/// </summary>
	public void Initialize()
	{
		TimedBoostDisplays.Add(BaseTimedBoostDisplay);

		for (int i = 1; i < NUM_BOOST_DISPLAYS; i++)
		{
			TimedBoostDisplays.Add(Instantiate(BaseTimedBoostDisplay.gameObject).GetComponent<TimedBoostShellUI>());
		}

		foreach (TimedBoostShellUI display in TimedBoostDisplays)
		{
			// Clones share the original's parent and start centred, unscaled and hidden until
			// BindTo gives each its offset.
			display.transform.parent = BaseTimedBoostDisplay.transform.parent;
			display.transform.localPosition = Vector3.zero;
			display.transform.localScale = Vector3.one;
			display.gameObject.SetActive(false);
		}
	}

	public void RefreshTimedBoostDisplays(bool doAnims)
	{
		// With more than three boosts nothing is updated, and the previous bindings stay on
		// screen.
		if (PlayerProfile.Inst.GetTimedBoosts().Count > NUM_BOOST_DISPLAYS)
		{
			return;
		}

		List<TimedBoostShellUI> bounceDisplays = new List<TimedBoostShellUI>();
		for (int i = 0; i < NUM_BOOST_DISPLAYS && i < TimedBoostDisplays.Count; i++)
		{
			// A display is stale when no current boost has its CurrentType; displays still
			// matching a boost keep their place.
			if (PlayerProfile.Inst.GetTimedBoosts().Find(x => x.Type == TimedBoostDisplays[i].CurrentType) == null)
			{
				bounceDisplays.Add(TimedBoostDisplays[i]);
			}
		}
		
		foreach (TimedBoostShellUI display in bounceDisplays)
		{
			if (doAnims)
			{
				display.FadeOut();
			}
			else
			{
				display.gameObject.SetActive(false);
			}
			// Moving stale displays to the end keeps the pool size while the front slots are
			// rebound in the next loop.
			TimedBoostDisplays.Remove(display);
			TimedBoostDisplays.Add(display);
		}

		for (int i = 0; i < PlayerProfile.Inst.GetTimedBoosts().Count && i < TimedBoostDisplays.Count; i++)
		{
			// Centres the row: with three boosts and WidthSpacing 100, i = 0, 1, 2 give x = -100,
			// 0, 100; with two boosts -50 and 50; with one, 0.
			Vector3 offset = new Vector3(WidthSpacing * (i - 0.5f * (PlayerProfile.Inst.GetTimedBoosts().Count - 1)), 0, 0);

			TimedBoostDisplays[i].BindTo(PlayerProfile.Inst.GetTimedBoosts()[i], offset, doAnims);
		}

		UpdateInfiniteLivesUI();
		// Shows the root when any boost exists and otherwise hides it after a delay.
		ActivateTimedBoostDisplay(PlayerProfile.Inst.GetTimedBoosts().Count > 0);
	}

	private void UpdateInfiniteLivesUI()
	{
		if (PlayerProfile.Inst.InfiniteLives)
		{
			BuyLivesButton.SetActive(false);
			InfLivesIcon.SetActive(true);
		}
		else
		{
			BuyLivesButton.SetActive(true);
			InfLivesIcon.SetActive(false);
		}
	}

	private void ActivateTimedBoostDisplay(bool active)
	{
		if (active)
		{
			TimedBoostRoot.SetActive(true);
		}
		else if (TimedBoostRoot.activeSelf)
		{
			// The delay keeps the root active while the fade-outs started above play.
			StartCoroutine(WaitAndDisableBoostRoot());
		}
	}
	private IEnumerator WaitAndDisableBoostRoot()
	{
		yield return new WaitForSeconds(WAIT_TO_DISABLE_DURATION);
		TimedBoostRoot.SetActive(false);
	}

	public override void TransitionIn()
	{
		// Each TransitionIn adds one handler, so it must be balanced by TransitionOut, or
		// MailArrivedCallback runs more than once per event.
		WSApp.Inst.NewMailArrivedEvent += MailArrivedCallback;

		UpdateDisplay();
		base.TransitionIn();
	}

	public override void TransitionOut()
	{
		WSApp.Inst.NewMailArrivedEvent -= MailArrivedCallback;

		base.TransitionOut();
	}

	private void Update()
	{
		// The label is active only while SetHealth sees fewer than five energy, so the text is
		// rebuilt every frame only then.
		if (EnergyTimerLabel.gameObject.activeSelf)
		{
			EnergyTimerLabel.text = PlayerProfile.Inst.TimeUntilLifeLabel();
		}
	}

	public void UpdateMailDisplay()
	{
		if(PlayerProfile.Inst.NewMail == true)
		{
			if(this.MailSheen != null)
			{
				this.MailSheen.SetActive(true);
			}
			if(this.MailGlow != null)
			{
				this.MailGlow.SetActive(true);
			}
            if (MailBtnBack != null)
            {
                MailBtnBack.spriteName = ActiveBackground;
            }
		}
		else
		{
			if(this.MailSheen != null)
			{
				this.MailSheen.SetActive(false);
			}
			if(this.MailGlow != null)
			{
				this.MailGlow.SetActive(false);
			}
            if (MailBtnBack != null)
            {
                MailBtnBack.spriteName = InactiveBackground;
            }
		}

		// The label shows only when exactly 20 mails are unread; any other count, more included,
		// hides it.
		if(PlayerProfile.Inst.UnreadMail.Count == 20 && this.MailLabel != null)
		{
			this.MailLabel.SetActive(true);
		}
		else if(this.MailLabel != null)
		{
			this.MailLabel.SetActive(false);
		}
	}

	public void UpdateUpgradeDisplay(bool active = true)
	{
		// Glow and sheen need both the argument and unspent perks, so passing false keeps them off
		// even with perks, while the background below follows the perks alone.
		active &= PlayerProfile.Inst.HasUnspentPerks;

		UpgradeSheen.SetActive(active);
		UpgradeGlowObject.SetActive(active);
        UpgradeBtnBack.spriteName = (PlayerProfile.Inst.HasUnspentPerks) ? ActiveBackground : InactiveBackground;
	}

	public void SetHealth(int energy)
	{
		// Sprite k is full when energy > k, so energy 2 fills sprites 0 and 1 and dims sprites 2
		// to 4.
		EnergySprites[0].color = energy > 0 ? EnergyFullColor : EnergyDepletedColor;
		EnergySprites[1].color = energy > 1 ? EnergyFullColor : EnergyDepletedColor;
		EnergySprites[2].color = energy > 2 ? EnergyFullColor : EnergyDepletedColor;
		EnergySprites[3].color = energy > 3 ? EnergyFullColor : EnergyDepletedColor;
		EnergySprites[4].color = energy > 4 ? EnergyFullColor : EnergyDepletedColor;

		if (energy < 5)
		{
			EnergyTimerLabel.gameObject.SetActive(true);
			// The timer sits over the first depleted sprite: energy 2 puts it on sprite 2.
			EnergyTimerLabel.transform.localPosition = EnergySprites[energy].transform.localPosition;
		}
		else
		{
			EnergyTimerLabel.gameObject.SetActive(false);
		}
	}

	public override void ButtonClicked(GUIButton button)
	{
		// Clicks are dropped while the panel is transitioning, while an overlay or the purchase
		// screen is up, or while the world map refuses input.
		if (_transitionDir != 0 || ShellManager.Inst.OverlayPanelActive || CommonScreensMgr.Inst.IsPanelActive("PurchaseScreen") || !ShellManager.Inst.getPanel("WorldMap").GetComponent<WorldMap>().AllowInput)
		{
			return;
		}

		// Buttons are told apart by their GameObject names.
		switch (button.name)
		{
		case "UpgradesBtn":
			AudioController.Play("sfx_ui_button_confirm");
			ShellManager.Inst.getPanel("UpgradeScreen").TransitionIn();
			break;
		// The stamina prompt reports its outcome back through RefillStamina.
		case "PlusBtn":
			AudioController.Play("sfx_ui_button_confirm");
			(CommonScreensMgr.Inst.getPanel("UnlockGateScreen") as UnlockGateScreen).PromptStamina(RefillStamina);
			break;
		case "MailBtn":
			AudioController.Play("sfx_ui_button_confirm");
			ShellManager.Inst.getPanel("MessagesScreen").TransitionIn();
			break;
		}
	}

	//This Method will Refill Stamina
	private void RefillStamina(bool success)
	{
		// A false result leaves health untouched; on success health is changed by 5 through
		// ModifyHealth.
		if(!success)
		{
			return;
		}

		PlayerProfile.Inst.ModifyHealth(5, true);
	}

	private void MailArrivedCallback(int count)
	{
		// Incoming mail is resolved in PlayerProfile first, so UpdateMailDisplay reads its updated
		// NewMail and UnreadMail.
		PlayerProfile.Inst.ResolveIncomingMail();
		UpdateMailDisplay();
	}

	public void UpdateDisplay()
	{
		UpdateMailDisplay();
		UpdateUpgradeDisplay();
		SetHealth(PlayerProfile.Inst.CurrentHealth);
	}
}
