// The online services (WSApp and the WS* services) through the game's own persistent objects, on the
// stand-ins' sample data: one local account with friends Ann (server user 1) and Bob (server user 2).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the "engine" collection, so these tests run one at a time with the other engine classes.
/// </summary>
[Collection("engine")]
public class OnlineTests
{
	/// <summary>
	/// xUnit builds a new class instance per test, so each test starts with an empty list of
	/// startup statuses.
	/// </summary>
	readonly List<WSApp.StatusCode> startup = new List<WSApp.StatusCode>();
	static WSApp App { get { return WSApp.Inst; } }
	static NotificationDialog Dialog { get { return (NotificationDialog)CommonScreensMgr.Inst.getPanel("NotificationDialog"); } }

	static string DataFile(string file) { return Path.Combine(Application.persistentDataPath, file); }
	static JsonData Read(string file) { return JsonMapper.ToObject(File.ReadAllText(DataFile(file))); }
	/// <summary>
	/// Steps up to 3000 frames and stops early once done holds; it does not fail on its own, and
	/// the assertions after it catch a timeout.
	/// </summary>
	static void Until(Func<bool> done) { for (int i = 0; i < 3000 && !done(); i++) Host.Frame(); }

	// The persistent objects with their services started; edits (file, text, replacement) change the sample data first.
	void Start(params string[] edits)
	{
		TestEngine.Reset();
		// Edits come in threes and are applied before the Persistent prefab is created, so the
		// services read the changed data; the count must be a multiple of three.
		for (int i = 0; i < edits.Length; i += 3) TestEngine.Edit(edits[i], edits[i + 1], edits[i + 2]);
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Persistent"));
		App.StartupTasksEvent += startup.Add;
		// Waits for the first startup status and the server's game configuration, then loads the
		// local guest profile "DefaultUser".
		Until(() => startup.Count > 0 && App.WSFuse.GameConfig != null);
		PlayerProfile.Inst.SetupOnGameStart("DefaultUser");
	}

	WSApp.StatusCode Connect()
	{
		WSApp.StatusCode result = WSApp.StatusCode.UNKNOWN;
		// Connects through the dialog as the player would; UNKNOWN marks "not yet answered", so
		// the wait ends at any real status.
		Dialog.FacebookConnect(code => result = code);
		Until(() => result != WSApp.StatusCode.UNKNOWN);
		return result;
	}

	[Fact]
	public void StartupStartsTheServicesThenWaitsForConnectToRunTheRest()
	{
		Start();
		// Three idle seconds bring only STARTING_SERVICE: sign-in and the remaining steps wait for
		// the connect below.
		TestEngine.Wait(3);
		Assert.Equal(new[] { WSApp.StatusCode.STARTING_SERVICE }, startup);
		Assert.False(App.SignedIn);
		Assert.Equal(WSApp.StatusCode.SUCCESS, Connect());
		Assert.Equal(new[] { WSApp.StatusCode.STARTING_SERVICE, WSApp.StatusCode.STARTING_SIGNIN, WSApp.StatusCode.STARTING_GET_USER_DATA,
			WSApp.StatusCode.STARTING_GET_FRIEND_DATA, WSApp.StatusCode.ALL_STARTUP_TASKS_COMPLETED }, startup);
	}

	[Fact]
	public void SigningOutForgetsTheUserAndReturnsToTheGuestProfile()
	{
		Start();
		Connect();
		// Once connected, the local account's Facebook ID is 100001, its server ID becomes the
		// profile name, and that name is remembered as the most recent user.
		Assert.Equal("100001", App.Me.FacebookId);
		Assert.Equal(App.Me.Id, PlayerProfile.Inst.PlayerName);
		Assert.Equal(PlayerProfile.Inst.PlayerName, PlayerPrefs.GetString("MostRecentUser"));
		// Signing out clears Me, records SUCCESS for the sign-out, falls back to DefaultUser and
		// writes logged_in as false into the sample Facebook data.
		Dialog.LogOut(false);
		Until(() => !App.SignedIn);
		TestEngine.Wait(1);
		Assert.Null(App.Me);
		Assert.Equal(WSApp.StatusCode.SUCCESS, App.GetLastStatus("SignOutEvent"));
		Assert.Equal("DefaultUser", PlayerProfile.Inst.PlayerName);
		Assert.False((bool)Read("facebook.json")["logged_in"]);
	}

	[Fact]
	public void FriendsComeWithTheirScoresForTheLeaderboard()
	{
		Start();
		// As a guest, the leaderboard holds only the player's own entry, which has no image to
		// load.
		PlayerProfile.Inst.SetLevelMaxScore("LEVEL003", 100);
		FriendLeaderData guest = App.GetLeaderboardData("LEVEL003").Single();
		guest.UpdateImage();
		Assert.Null(guest.Image);
		Connect();
		Assert.True(App.WasSuccessful("GetFriendDataEvent"));
		Assert.Equal(new[] { "Ann Friend", "Bob Friend" }, App.Friends.Select(f => f.Name));
		// On LEVEL001 the two friends' scores come back as 12000, then 8000.
		Assert.Equal(new[] { 12000, 8000 }, App.GetLeaderboardData("LEVEL001").Select(d => d.Score));
		// Only the second friend has a LEVEL002 score.
		Assert.Equal("Bob Friend", App.GetLeaderboardData("LEVEL002").Single().Name);
	}

	[Fact]
	public void OnlineGameDataComesDownAndNewScoresGoUp()
	{
		// Adds server user 3, tied to Facebook account 100001, with saved scores (LEVEL001 at
		// 5000, GATES at 1) and info marking a paying user, each stored as JSON text inside JSON.
		Start("fuse.json", "\"users\": {", "\"users\": {\"3\": {\"type\": \"FACEBOOK\", \"account\": \"100001\", \"data\": {\"\": " +
			"{\"scores\": \"{\\\"LEVEL001\\\":5000,\\\"GATES\\\":1}\", \"info\": \"{\\\"DATA_VERSION\\\":1,\\\"PAYING_USER\\\":1}\"}}},");
		Connect();
		Assert.Equal(5000, PlayerProfile.Inst.GetLevelScore("LEVEL001"));
		// A GATES value of 1 becomes the unlocked GATE01.
		Assert.Contains("GATE01", PlayerProfile.Inst.MyData.Scores.UnlockedGates);
		Assert.True(PlayerProfile.Inst.MyData.Player.payingUser);
		// The new score reaches user 3's stored scores within a second.
		App.UpdateScore("LEVEL001", 6000);
		TestEngine.Wait(1);
		Assert.Contains("\"LEVEL001\":6000", Read("fuse.json")["users"]["3"]["data"][""]["scores"].ToString());
	}

	[Fact]
	public void MailArrivesFromBothServicesAndGiftsAndRequestsGoOut()
	{
		// Adds one more app request, from Facebook user 100003, to the sample Facebook data.
		Start("facebook.json", "\"apprequests\": [", "\"apprequests\": [{\"id\": \"900002_100001\", \"from\": {\"id\": \"100003\"}, " +
			"\"created_time\": \"2014-01-02T10:00:00+0000\", \"data\": \"-2\"},");
		Connect();
		int arrived = -1;
		App.NewMailArrivedEvent += n => arrived = n;
		App.ReceiveMail();
		TestEngine.Wait(1);
		// Two mails arrive across the two services, while GetMessageCount reports 1.
		Assert.Equal(2, arrived);
		Assert.Equal(1, App.GetMessageCount());
		// Resolving leaves one life gift, from the first friend; within a second, the handled app
		// requests are deleted from the Facebook data.
		PlayerProfile.Inst.ResolveIncomingMail();
		WSAppMail mail = PlayerProfile.Inst.UnreadMail.Single();
		Assert.Equal(MailItem.LifeGift, mail.Item);
		Assert.Equal("Ann Friend", App.GetKnownFriend(mail.Sender).Name);
		TestEngine.Wait(1);
		Assert.Equal(0, Read("facebook.json")["apprequests"].Count);

		WSAppUser ann = App.Friends[0];
		Assert.NotNull(App.SendGift(ann, MailItem.LifeGift));
		// A second gift to the same friend right after the first is refused with null.
		Assert.Null(App.SendGift(ann, MailItem.LifeGift));
		App.SendRequest("Help", "A life please", MailItem.LifeRequest, ann.FacebookId);
		TestEngine.Wait(1);
		// Within a second, the outbox is emptied.
		Assert.Empty(App.MailBox.Outbox);
		// The gift lands in server user 1's mail, with the sender's Facebook ID as its message and
		// a gift value of 1.
		JsonData gifts = Read("fuse.json")["users"]["1"]["mail"], gift = gifts[0];
		Assert.Equal(1, gifts.Count);
		Assert.Equal("100001", gift["message"].ToString());
		Assert.Equal(1, (int)gift["gift"]);
		// The request goes to the first friend's Facebook ID, 100002, with data "-1".
		JsonData request = Read("facebook.json")["sent_requests"][0];
		Assert.Equal("-1", request["data"].ToString());
		Assert.Equal("100002", request["to"].ToString());
	}

	List<WSApp.StatusCode> Buy(string purchaseName)
	{
		List<WSApp.StatusCode> codes = new List<WSApp.StatusCode>();
		// The handler is added on every call, so each Buy collects its codes in a new list.
		App.PurchaseEvent += (sku, code) => codes.Add(code);
		Dialog.MakePurchase(App.GetSkuByPurchaseName(purchaseName));
		// The wait ends at the first code ordered at or below SUCCESS in the status enum.
		Until(() => codes.Any(c => c <= WSApp.StatusCode.SUCCESS));
		return codes;
	}

	[Fact]
	public void APurchaseIsAnsweredUnpaid()
	{
		Start();
		// Without payment, the store answers with a cancelled purchase after the pre-purchase
		// steps.
		Assert.Equal(new[] { WSApp.StatusCode.PRE_CONSUME_ABORTED, WSApp.StatusCode.PRE_PURCHASE_SUCCEEDED, WSApp.StatusCode.ERROR_PURCHASE_CANCELLED },
			Buy("BuyMoreLives"));
	}

	[Fact]
	public void APaidConsumableIsConsumedSoItCanBeBoughtAgain()
	{
		Start();
		// TestPaid makes the store pay; buying Continue again also ends in SUCCESS, so the first
		// purchase was consumed.
		GoogleIAB.TestPaid = true;
		Assert.Equal(WSApp.StatusCode.SUCCESS, Buy("Continue").Last());
		Assert.Equal(new[] { WSApp.StatusCode.PRE_CONSUME_ABORTED, WSApp.StatusCode.PRE_PURCHASE_SUCCEEDED, WSApp.StatusCode.SUCCESS }, Buy("Continue"));
	}

	[Fact]
	public void NoAdIsShownAndNoneIsTriedBeforeTheConfiguredStage()
	{
		// Inserts an ad_spot entry of "2" into the server config ahead of mod_en.
		Start("fuse.json", "\"mod_en\"", "\"ad_spot\": \"2\", \"mod_en\"");
		List<WSApp.StatusCode> shown = new List<WSApp.StatusCode>();
		App.ShowAdEvent += shown.Add;
		// Before the configured stage, the ad fails at once, with no wait.
		App.ShowAd("ad_spot", 2);
		Assert.Equal(new[] { WSApp.StatusCode.FAILURE }, shown);
		// Once LEVEL003 has a score, the ad is tried and answers unavailable, and game time runs
		// at full speed again.
		PlayerProfile.Inst.SetLevelMaxScore("LEVEL003", 100);
		App.ShowAd("ad_spot", 2);
		TestEngine.Wait(2);
		Assert.Equal(new[] { WSApp.StatusCode.FAILURE, WSApp.StatusCode.ERROR_AD_UNAVAILABLE }, shown);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void AFailedSignInIsNotRetried()
	{
		// Renaming the "me" entry leaves sign-in nothing to find.
		Start("facebook.json", "\"me\"", "\"nobody\"");
		Assert.Equal(WSApp.StatusCode.STARTING_SIGNIN_FAILED, Connect());
		// STARTING_SIGNIN appears just once, so the failure is not followed by a second attempt.
		Assert.Single(startup, WSApp.StatusCode.STARTING_SIGNIN);
	}

	[Fact]
	public void AFirstLoginThatFailsIsTriedOnceMoreWithoutSingleSignOn()
	{
		Start("facebook.json", "\"me\"", "\"nobody\"");
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		// Runs the Facebook sign-in coroutine directly; SignInMethodLevel reaching 1 marks the
		// second attempt, and restoring "me" at that point lets it succeed.
		App.StartCoroutine(App.WSFacebook.SignIn(state => result = state));
		Until(() => App.WSFacebook.SignInMethodLevel == 1);
		TestEngine.Edit("facebook.json", "\"nobody\"", "\"me\"");
		Until(() => result != WebService.CompletionState.COMP_FALSE);
		Assert.Equal(WebService.CompletionState.COMP_TRUE, result);
	}

	[Fact]
	public void UserDataFailsAfterItsRetriesWhenAPartOfItCannotBeLoaded()
	{
		// Renaming the picture entry makes one part of the user data fail to load.
		Start("facebook.json", "\"Local Player\", \"picture\"", "\"Local Player\", \"nopicture\"");
		Assert.Equal(WSApp.StatusCode.STARTING_GET_USER_DATA_FAILED, Connect());
		// The sign-in itself stands, but the friend data step is never reached.
		Assert.True(App.SignedIn);
		Assert.False(App.WasSuccessful("GetFriendDataEvent"));
	}

	[Fact]
	public void NewMailIsKeptOverTheOldestWhenTwentyAreStored()
	{
		Start();
		Connect();
		// Fills the unread mail with twenty life requests, all dated earlier than any new mail.
		for (int i = 0; i < 20; i++) PlayerProfile.Inst.UnreadMail.Add(new WSAppMail("2000" + i, MailItem.LifeRequest, new DateTime(2013, 1, 1 + i)));
		App.ReceiveMail();
		TestEngine.Wait(1);
		// Cleared so that the next assertion shows resolving sets it again.
		PlayerProfile.Inst.NewMail = false;
		PlayerProfile.Inst.ResolveIncomingMail();
		Assert.True(PlayerProfile.Inst.NewMail);
		// The count holds at 20 and the newly arrived life gift is last, so an older message made
		// room for it.
		Assert.Equal(20, PlayerProfile.Inst.UnreadMail.Count);
		Assert.Equal(MailItem.LifeGift, PlayerProfile.Inst.UnreadMail.Last().Item);
	}
}
