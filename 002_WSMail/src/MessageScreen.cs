/*
 * Mail inbox panel. On entry it rebuilds one MailMessage row per unread item in the player
 * profile, shows an empty-state group when there are none, and opens the MessageList panel. The
 * Receive and Send buttons act on every row at once, consuming gifts or answering requests.
 * UpdateButtonFades greys each button out when no row would be affected, and AllowSend and
 * AllowRecieve decide only whether a press gets the confirm sound and tweens.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageScreen : GUIPanel
{
	const float _heightStart = 415.0f;
	const float _heightDiff = 200.0f;

	[SerializeField]
	MailMessage _messagePrefab;
	[SerializeField]
	UIScrollView _messageList;
	[SerializeField]
	GameObject _emptyGroup;
	[SerializeField]
	UIWidget[] SendButtonWidgets;
	[SerializeField]
	UIWidget[] RecieveButtonWidgets;
	[SerializeField]
	Color ButtonFadeColor;

	List<MailMessage> _inbox;
	bool AllowSend = false;
	bool AllowRecieve = false;

	void Awake()
	{
		_inbox = new List<MailMessage>();
	}

	public override void TransitionIn()
	{
		PlayerProfile.Inst.NewMail = false;
		((PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader")).UpdateMailDisplay();

		// destroy previous messages
		for (int i = 0; i < _inbox.Count; ++i)
		{
			// Rows from the previous visit are destroyed immediately, so they are gone before new
			// ones are placed under the same parent.
			DestroyImmediate(_inbox[i].gameObject);
		}
		_inbox.Clear();

		for (int i = 0; i < PlayerProfile.Inst.UnreadMail.Count; ++i)
		{
			MailMessage message = Instantiate(_messagePrefab);
			message.transform.parent = ShellManager.Inst.getPanel("MessageList").transform;
			// Rows stack downward 200 units apart from y = 415, so the third row (i = 2) sits at
			// 15.
			message.transform.localPosition = new Vector3(0.0f, _heightStart - (_heightDiff * i), 0.0f);
			message.transform.localScale = Vector3.one;
			message.PopulateMessage(PlayerProfile.Inst.UnreadMail[i]);
			_inbox.Add(message);
		}

		// Must follow the rebuild, since the fades are computed from the new rows.
		UpdateButtonFades();

		if(PlayerProfile.Inst.UnreadMail.Count == 0)
		{
			_emptyGroup.SetActive(true);
		}
		else
		{
			_emptyGroup.SetActive(false);
		}

		AudioController.Play("sfx_ui_menu_dropin");
		ShellManager.Inst.getPanel("MessageList").TransitionIn();
		_messageList.ResetPosition();
		
		base.TransitionIn();
	}

	public override void TransitionOut()
	{
		PlayerProfile.Inst.NewMail = false;
		((PlayerHeader)ShellManager.Inst.getPanel("PlayerHeader")).UpdateMailDisplay();

		ShellManager.Inst.getPanel("MessageList").TransitionOut();
		base.TransitionOut();
	}

	void ActivateRecieveButton(bool active)
	{
		if (active)
		{
			AllowRecieve = true;
			foreach (UIWidget w in RecieveButtonWidgets)
			{
				w.color = Color.white;
			}
		}
		else
		{
			AllowRecieve = false;
			foreach (UIWidget w in RecieveButtonWidgets)
			{
				w.color = ButtonFadeColor;
			}
		}
	}

	void ActivateSendButton(bool active)
	{
		if (active)
		{
			AllowSend = true;
			foreach (UIWidget w in SendButtonWidgets)
			{
				w.color = Color.white;
			}
		}
		else
		{
			AllowSend = false;
			foreach (UIWidget w in SendButtonWidgets)
			{
				w.color = ButtonFadeColor;
			}
		}
	}

	protected override void OnBackButton()
	{
		AudioController.Play("sfx_ui_button_cancel");
		TransitionOut();
	}

	public override void ButtonClicked(GUIButton button)
	{
		switch (button.name)
		{
			// Click handling does not check AllowRecieve or AllowSend. After consuming, the button
			// is greyed straight away rather than recomputed.
			case "ReceiveBtn":
				foreach(MailMessage message in _inbox)
				{
					message.ConsumeMail(MailItem.LifeGift);
				}
				ActivateRecieveButton(false);
				break;
			case "SendBtn":
				foreach(MailMessage message in _inbox)
				{
					message.ConsumeMail(MailItem.LifeRequest);
				}
				ActivateSendButton(false);
				break;
			case "BackBtn":
				OnBackButton();
				break;
			default:
				break;
		}
	}

	public void UpdateButtonFades()
	{
		bool caresSend = false, caresRecieve = false;
		for(int i = 0; i < _inbox.Count; ++i)
		{
			switch(_inbox[i].Item)
			{
				case MailItem.LifeGift:
					// Gifts count only while the player's health is below 5; requests count only
					// if no gift has yet gone to that sender.
					if (!_inbox[i].GiftUsed && PlayerProfile.Inst.CurrentHealth < 5)
					{
						caresRecieve = true;
					}
					break;
				case MailItem.LifeRequest:
					if (!_inbox[i].GiftUsed && !WSApp.Inst.HasGiftBeenSent(_inbox[i].Sender))
					{
						caresSend = true;
					}
					break;
				default:
					break;
			}
		}

		ActivateRecieveButton(caresRecieve);
		ActivateSendButton(caresSend);
	}

	/// <summary>
	/// Asks every row to refresh its own life button; UpdateHelpFades does the same for help
	/// buttons.
	/// </summary>
	public void UpdateLifeFades()
	{
		for (int i = 0; i < _inbox.Count; ++i)
		{
			_inbox[i].UpdateLifeButton();
		}
	}

	public void UpdateHelpFades()
	{
		for (int i = 0; i < _inbox.Count; ++i)
		{
			_inbox[i].UpdateHelpButton();
		}
	}

	public override void ButtonPressed(GUIButton button, bool isDown)
	{
		switch (button.name)
		{
			case "ReceiveBtn":
				if(AllowRecieve)
				{
					AudioController.Play("sfx_ui_button_confirm");
					button.ResetAndPlayTweens();
				}
				break;
			case "SendBtn":
				if(AllowSend)
				{
					AudioController.Play("sfx_ui_button_confirm");
					button.ResetAndPlayTweens();
				}
				break;
			default:
				break;
		}
	}
}
