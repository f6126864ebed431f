using UnityEngine;
using System;

/// <summary>
/// The common busy dialog shown while the game signs in to or out of the social network or makes
/// a purchase. It starts the request on WSApp, waits for its final status and then closes: a
/// sign-in remembers the player (PlayerProfile.SetRecentUser), a failed one plays on the guest
/// profile, and a paid purchase is handed to PurchaseScreen.ActivatePurchase.
/// </summary>
public class NotificationDialog : GUIPanel
{
	[SerializeField] private UILabel _message;

	private Action<WSApp.StatusCode> _signInCallback;

	public override void TransitionIn()
	{
		CommonScreensMgr.Inst.SetCommonCamera(this.name, true);
		base.TransitionIn();
	}

	public override void TransitionComplete()
	{
		if (_transitionDir < 0)
			CommonScreensMgr.Inst.SetCommonCamera(this.name, false);
		base.TransitionComplete();
	}

	// The callback gets SUCCESS once every startup task is done, else the failing task's code.
	public void FacebookConnect(Action<WSApp.StatusCode> callback)
	{
		_signInCallback = callback;
		Show("notify_connecting");
		WSApp.Inst.StartupTasksEvent += OnStartupTasks;
		WSApp.Inst.ContinueStartupTasks();
	}

	public void LogOut(bool indefinite)
	{
		Show("notify_loggingout");
		WSApp.Inst.SignOutEvent += OnSignOut;
		WSApp.Inst.SignOut(indefinite);
	}

	public void MakePurchase(WSAppSku sku)
	{
		Show("notify_purchasing");
		WSApp.Inst.PurchaseEvent += OnPurchase;
		WSApp.Inst.Purchase(sku);
	}

	private void Show(string messageKey)
	{
		_message.text = Localization.Localize(messageKey);
		TransitionIn();
	}

	private void OnStartupTasks(WSApp.StatusCode status)
	{
		if (status != WSApp.StatusCode.ALL_STARTUP_TASKS_COMPLETED && status >= WSApp.StatusCode.SUCCESS)
			return;
		WSApp.Inst.StartupTasksEvent -= OnStartupTasks;
		if (WSApp.Inst.SignedIn)
			PlayerProfile.Inst.SetRecentUser(WSApp.Inst.Me.Id);
		else
			PlayerProfile.Inst.SetupOnGameStart("DefaultUser");
		TransitionOut();
		if (_signInCallback != null)
			_signInCallback(status == WSApp.StatusCode.ALL_STARTUP_TASKS_COMPLETED ? WSApp.StatusCode.SUCCESS : status);
	}

	// A finished sign-out goes back to the guest profile and the title screen's log-in button.
	private void OnSignOut(WSApp.StatusCode status)
	{
		WSApp.Inst.SignOutEvent -= OnSignOut;
		TransitionOut();
		if (status != WSApp.StatusCode.SUCCESS)
			return;
		PlayerProfile.Inst.SetRecentUser("DefaultUser");
		PlayerProfile.Inst.SetupOnGameStart("DefaultUser");
		GUIPanel title = ShellManager.Inst ? ShellManager.Inst.getPanel("TitleScreen") : null;
		if (title && title.IsActive)
			title.TransitionIn();
	}

	// Codes above SUCCESS report progress; SUCCESS pays out, anything below is a failure.
	private void OnPurchase(WSAppSku sku, WSApp.StatusCode status)
	{
		if (status > WSApp.StatusCode.SUCCESS)
			return;
		WSApp.Inst.PurchaseEvent -= OnPurchase;
		TransitionOut();
		if (status == WSApp.StatusCode.SUCCESS)
			((PurchaseScreen)CommonScreensMgr.Inst.getPanel("PurchaseScreen")).ActivatePurchase(sku.Quantity);
	}
}
