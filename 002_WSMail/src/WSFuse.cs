/*
 * Wraps the static FuseAPI event interface in coroutines that a Unity caller can yield on. A
 * public coroutine resets a CompletionState field (or registers a RequestTracker in
 * pendingRequests) and fires a FuseAPI call. It then yields on WaitForCompletion with a wait
 * handler that reads that state. The FuseAPI event handlers subscribed in OnEnable later move the
 * state to COMP_TRUE or COMP_FAIL, and the coroutine passes the value it got back to the optional
 * callback. Start must run before SetGameData or GetGameData because it creates pendingRequests,
 * and GetGameData needs Me set by a SignIn.
 */
using System;
using System.Collections; //required for using IEnumerator coroutine
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using UnityEngine;

public class WSFuse : WebService
{
	/// <summary>
	/// Set by the error event handlers, with a prefix that names the operation; most request
	/// coroutines reset it to empty before starting, so it only describes the latest failure.
	/// </summary>
	string LastError;

	/// <summary>
	/// Each flag is reset to COMP_FALSE when its request starts and is moved to COMP_TRUE or
	/// COMP_FAIL by the matching FuseAPI event handler; the wait handlers below return these flags
	/// as they stand.
	/// </summary>
	CompletionState sessionOpened = CompletionState.COMP_FALSE;
	CompletionState signedIn = CompletionState.COMP_FALSE;
	CompletionState friendsKnown = CompletionState.COMP_FALSE;

	CompletionState adAvailable = CompletionState.COMP_FALSE;
	CompletionState adDisplayed = CompletionState.COMP_FALSE;
	CompletionState serverTimeUpdated = CompletionState.COMP_FALSE;
	
	/// <summary>
	/// Server time minus local UTC time, set by ServerTimeUpdated; it stays zero until a server
	/// time has arrived.
	/// </summary>
	public TimeSpan serverTimeDiscrepency = TimeSpan.Zero;

	/// <summary>
	/// Trackers for SetGameData and GetGameData calls that are still waiting, found by the id
	/// FuseAPI returned; the list is created in Start and replaced by SignOut.
	/// </summary>
	List<RequestTracker> pendingRequests;

	public bool SessionOpened { get { return sessionOpened == CompletionState.COMP_TRUE; } }
	public bool SignedIn { get { return signedIn == CompletionState.COMP_TRUE; } }
	public bool FriendsKnown { get { return friendsKnown == CompletionState.COMP_TRUE; } }

	public string SessionId { get; private set; }
	public FuseUser Me { get; private set; }
	public FuseUser[] Friends { get; private set; }
	public Dictionary<string,string> GameConfig { get; private set; }

	public string GetLastError()
	{
		return LastError;
	}

	//InstanceWaitHandlers
	public CompletionState SessionWaitHandler(object arg=null) { return sessionOpened; }
	public CompletionState SigninWaitHandler(object arg=null) { return signedIn; }
	public CompletionState GetFriendsWaitHandler(object arg=null) { return friendsKnown; }
	/// <summary>
	/// The boxed argument is the request id that was passed to WaitForCompletion, and it must be an
	/// int or the cast throws; an id that is not in pendingRequests reports COMP_FAIL.
	/// </summary>
	public CompletionState TrackedRequestWaitHandler(object requestId) { return GetTrackedRequestCompletionState((int)requestId); }

	public CompletionState AdAvailableWaitHandler(object arg=null) { return adAvailable; }
	public CompletionState AdDisplayedWaitHandler(object arg=null) { return adDisplayed; }
	public CompletionState ServerTimeWaitHandler(object arg=null) { return serverTimeUpdated; }
		
	//Debug Logging
	[System.Diagnostics.Conditional("WSLOG")] void Log(object message) 
	{	}

	/// <summary>
	/// Unity calls this before the first frame update, so pendingRequests is null until Start has
	/// run.
	/// </summary>
	void Start()
	{
		Friends = new FuseUser[0];
		pendingRequests = new List<RequestTracker>();
	}

	/// <summary>
	/// Subscribes to the static FuseAPI events while the component is enabled; OnDisable removes
	/// the same set, so a disabled component gets no responses and its state fields stay as they
	/// are.
	/// </summary>
	void OnEnable()
	{
		FuseAPI.SessionStartReceived += SessionOpenedEvent;
		FuseAPI.AccountLoginComplete += LoginComplete;
		FuseAPI.SessionLoginError += LoginError;
		FuseAPI.FriendsListUpdated += GetFriendsCompletionHandler;
		FuseAPI.FriendsListError += GetFriendsError;
		FuseAPI.GameConfigurationReceived += GetGameConfigCompletionHandler;
		FuseAPI.GameDataSetAcknowledged += SetGameDataCompletionHandler;
		FuseAPI.GameDataReceived += GetGameDataCompletionHandler;
		FuseAPI.GameDataError += GetGameDataError;
		FuseAPI.AdAvailabilityResponse += AdAvailability;
		FuseAPI.AdWillClose += AdClosed;
		FuseAPI.AdDisplayed += AdShown;
		FuseAPI.AdClicked += AdClicked;
		FuseAPI.TimeUpdated += ServerTimeUpdated;
	}
	void OnDisable()
	{
		FuseAPI.SessionStartReceived -= SessionOpenedEvent;
		FuseAPI.AccountLoginComplete -= LoginComplete;
		FuseAPI.SessionLoginError -= LoginError;
		FuseAPI.FriendsListUpdated -= GetFriendsCompletionHandler;
		FuseAPI.FriendsListError -= GetFriendsError;
		FuseAPI.GameConfigurationReceived -= GetGameConfigCompletionHandler;
		FuseAPI.GameDataSetAcknowledged -= SetGameDataCompletionHandler;
		FuseAPI.GameDataReceived -= GetGameDataCompletionHandler;
		FuseAPI.GameDataError -= GetGameDataError;
		FuseAPI.AdAvailabilityResponse -= AdAvailability;
		FuseAPI.AdWillClose -= AdClosed;
		FuseAPI.AdDisplayed -= AdShown;
		FuseAPI.AdClicked -= AdClicked;
		FuseAPI.TimeUpdated -= ServerTimeUpdated;
	}
	/// <summary>
	/// NotificationAction is the one subscription that OnEnable and OnDisable don't manage;
	/// RegisterForPushNotifications adds it and it stays until the object is destroyed.
	/// </summary>
	void OnDestroy()
	{
		FuseAPI.NotificationAction -= NotificationAction;
	}

	void SessionOpenedEvent()
	{
		sessionOpened = CompletionState.COMP_TRUE;
	}
	/// <summary>
	/// The id from the login event becomes SessionId; the account type is ignored.
	/// </summary>
	void LoginComplete(FuseAPI.AccountType at, string id)
	{
		signedIn = CompletionState.COMP_TRUE;
		SessionId = id;
	}
	/// <summary>
	/// The code is kept only as text in LastError, e.g. code 5 gives "FuseLoginError: 5".
	/// </summary>
	void LoginError(int error)
	{
		signedIn = CompletionState.COMP_FAIL;
		LastError = "FuseLoginError: " + error;
	}
	void GetFriendsError(int error)
	{
		friendsKnown = CompletionState.COMP_FAIL;
		LastError = "GetFriends error: " + error;
	}


	/// <summary>
	/// sessionOpened is reset before StartSession so that the wait handler only reflects the
	/// session event of this call.
	/// </summary>
	public IEnumerator StartServices(string fuseAPIKey, Action<WebService.CompletionState> state=null)
	{
		var result = CompletionState.COMP_FALSE;
		LastError = string.Empty;

		sessionOpened = result;
		FuseAPI.StartSession(fuseAPIKey);

		yield return StartCoroutine(WaitForCompletion(this.SessionWaitHandler, "FuseStartServices", null,
			(value)=>{ result = value; } ));

		if (state != null) state(result);
	}
	/// <summary>
	/// Resets only the session, sign-in and friends flags; Me, Friends, ad state and server time
	/// are kept.
	/// </summary>
	public void EndServices()
	{
		signedIn = sessionOpened = friendsKnown = CompletionState.COMP_FALSE;
	}

	/// <summary>
	/// If the user is already signed in, the callback gets COMP_TRUE and no login is sent;
	/// otherwise signedIn is reset so that LoginComplete or LoginError for this attempt decides the
	/// result.
	/// </summary>
	public IEnumerator SignIn(string facebookId, string facebookName, string facebookAuthToken, Action<WebService.CompletionState> state=null)
	{
		if (signedIn == CompletionState.COMP_TRUE) {
			if (state!=null) state(CompletionState.COMP_TRUE);
			yield break;
		}

		var result = CompletionState.COMP_FALSE;
		LastError = string.Empty;

		signedIn = result;
		FuseAPI.FacebookLogin(facebookId, facebookName, facebookAuthToken);

		yield return StartCoroutine(WaitForCompletion(this.SigninWaitHandler, "FuseSignIn", null,
			(value)=>{ result = value; } ));
		
		if (state!=null) state(result);
		if (result != CompletionState.COMP_TRUE) {
			Log("Error: " + GetLastError());
		}

		// Runs whatever the result, so Me is set even after a failed attempt. GetGameData reads
		// Me.Friend without a null check.
		InitMe(facebookId, facebookName, true);
	}

	/// <summary>
	/// Device login for a name with no Facebook account; Me is then built with account id "0" and
	/// facebookAuthorized false.
	/// </summary>
	public IEnumerator SignIn(string username, Action<WebService.CompletionState> state=null)
	{
		if (signedIn == CompletionState.COMP_TRUE) {
			if (state!=null) state(CompletionState.COMP_TRUE);
			yield break;
		}

		var result = CompletionState.COMP_FALSE;
		LastError = string.Empty;

		signedIn = result;
		FuseAPI.DeviceLogin(username);

		yield return StartCoroutine(WaitForCompletion(this.SigninWaitHandler, "FuseSignIn", null,
			(value)=>{ result = value; } ));
		
		if (state!=null) state(result);
		if (result != CompletionState.COMP_TRUE) {
			Log("Error: " + GetLastError());
		}

		InitMe("0", username, false);
	}
	
	/// <summary>
	/// Clears user state locally without calling FuseAPI. Because pendingRequests is replaced, a
	/// coroutine still waiting on a tracked request no longer finds its tracker, so its wait
	/// handler reports COMP_FAIL, and late responses for it are ignored.
	/// </summary>
	public void SignOut()
	{
		signedIn = friendsKnown = CompletionState.COMP_FALSE;
		Me = null;
		Friends = new FuseUser[0];
		pendingRequests = new List<RequestTracker>();
	}


	/// <summary>
	/// Builds the local user record from FuseAPI.GetFuseId plus the given id and name; GetGameData
	/// compares against Me.Friend.fuseId to tell the player's own data from a friend's.
	/// </summary>
	void InitMe(string id, string name, bool facebookAuthorized = false)
	{
		Me = new FuseUser();
		Me.Friend.fuseId = FuseAPI.GetFuseId();
		Me.Friend.accountId = id;
		Me.Friend.alias = name;
		Me.facebookAuthorized = facebookAuthorized;
		Me.Friend.pending = false;
	}
	public FuseUser GetMe()
	{
		return Me;
	}

	/// <summary>
	/// Friends is replaced only when FriendsListUpdated fires; on failure the previous array is
	/// kept.
	/// </summary>
	public IEnumerator GetFriends (Action< WebService.CompletionState > state = null)
	{
		var result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		
		friendsKnown = result;
		FuseAPI.UpdateFriendsListFromServer();

		yield return StartCoroutine(WaitForCompletion(this.GetFriendsWaitHandler, "FuseGetFriends", null,
			(value)=>{ result = value; } ));

		if (state != null) state(result);
	}
	/// <summary>
	/// Rebuilds Friends from the event's list, wrapping each entry in a FuseUser; an empty list
	/// gives an empty array.
	/// </summary>
	void GetFriendsCompletionHandler(List<FuseAPI.Friend> _friends)
	{
		Friends = new FuseUser[_friends.Count];
		for (int i=0; i<_friends.Count; ++i) {
			Friends[i] = new FuseUser(_friends[i]);
		}
		friendsKnown = CompletionState.COMP_TRUE;
	}

	/// <summary>
	/// GameConfig stays null until the configuration event fires; nothing here requests it.
	/// </summary>
	void GetGameConfigCompletionHandler()
	{
		GameConfig = FuseAPI.GetGameConfig();
	}

	/// <summary>
	/// A non-null category selects the categorized SetGameData overload. The tracker is added
	/// before yielding so that SetGameDataCompletionHandler can find it by id, and it is removed
	/// only after the callback has run.
	/// </summary>
	public IEnumerator SetGameData (Hashtable data, string category = null, Action<WebService.CompletionState> state = null)
	{
		var result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		
		var request = new RequestTracker();
		if (category != null) request.requestId = FuseAPI.SetGameData(category, data);
		else request.requestId = FuseAPI.SetGameData(data);
		pendingRequests.Add(request);

		yield return StartCoroutine(WaitForCompletion(this.TrackedRequestWaitHandler, "FuseSetGameData", request.requestId,
			(value)=>{ result = value; } ));
		
		if (state != null) state(result);
		
		pendingRequests.Remove(request);
	}

	/// <summary>
	/// Marks the first tracker with a matching id as done; acknowledgements for ids that are not
	/// pending, such as after SignOut, are dropped.
	/// </summary>
	void SetGameDataCompletionHandler(int requestId)
	{
		foreach (var req in pendingRequests) {
			if (req.requestId == requestId) {
				req.state = CompletionState.COMP_TRUE;
				return;
			}
		}
	}

	/// <summary>
	/// Linear search through pendingRequests; a missing id reads as COMP_FAIL rather than pending,
	/// so a tracker that has been removed counts as a failure.
	/// </summary>
	CompletionState GetTrackedRequestCompletionState(int requestId)
	{
		foreach (var req in pendingRequests) {
			if (req.requestId == requestId) return req.state;
		}
		return CompletionState.COMP_FAIL;
	}

	/// <summary>
	/// When user is the signed-in user, userId is null and the player's own data is fetched.
	/// Otherwise the friend's fuseId is sent: e.g. with Me.Friend.fuseId "A" and user "B", this
	/// calls GetFriendGameData("B", keys).
	/// </summary>
	public IEnumerator GetGameData (FuseUser user, Action< Hashtable > data, string[] keys, string category = null, Action< WebService.CompletionState > state = null)
	{
		var userId = (user.Friend.fuseId == Me.Friend.fuseId) ? null : user.Friend.fuseId;

		var result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		
		var request = new RequestTracker();
		
		if (userId != null) {
			if (category != null) request.requestId = FuseAPI.GetFriendGameData(userId, category, keys);
			else request.requestId = FuseAPI.GetFriendGameData(userId, keys);
		} else {
			if (category != null) request.requestId = FuseAPI.GetGameData(category, keys);
			else request.requestId = FuseAPI.GetGameData(keys);
		}
		
		pendingRequests.Add(request);

		yield return StartCoroutine(WaitForCompletion(this.TrackedRequestWaitHandler, "FuseGetGameData", request.requestId,
			(value)=>{ result = value; } , 0f, 30));

		if (state != null) state(result);

		// request.data is set only by GetGameDataCompletionHandler, so a failure or a missing
		// response yields an empty Hashtable; data is called without a null check and must be
		// supplied.
		if (request.data == null) 
			 data(new Hashtable());
		else data(request.data[0] as Hashtable);

		pendingRequests.Remove(request);
	}

	/// <summary>
	/// Stores the payload as a one-element array that GetGameData reads back; fuseId and type are
	/// not used.
	/// </summary>
	void GetGameDataCompletionHandler(string fuseId, string type, Hashtable data, int requestId)
	{
		foreach (var req in pendingRequests) {
			if (req.requestId == requestId) {
				req.data = new object[1] {data};
				req.state = CompletionState.COMP_TRUE;
			return;
			}
		}
	}
	
	/// <summary>
	/// LastError is set only when the id belongs to a pending tracker, so errors for other requests
	/// leave it unchanged.
	/// </summary>
	void GetGameDataError(int error, int requestId)
	{
		foreach (var req in pendingRequests) {
			if (req.requestId == requestId) {
				LastError = "GetGameData error: " + error;
				req.state = CompletionState.COMP_FAIL;
			return;
			}
		}
	}

	/// <summary>
	/// Unlike the other requests, this one does not clear LastError and waits through a different
	/// WaitForCompletion overload.
	/// </summary>
	public IEnumerator TimeFromServer(Action<CompletionState> state=null)
	{
		var result = CompletionState.COMP_FALSE;
		serverTimeUpdated = CompletionState.COMP_FALSE;

		FuseAPI.TimeFromServer();
		
		yield return StartCoroutine(WaitForCompletion(ServerTimeWaitHandler,
			(value)=>{ result = value; }, null,
			WaitInterval, 2f));
		
		if (state!=null) state(result);
	}
		
	/// <summary>
	/// Example: a server time of 12:00:05 against a local UTC time of 12:00:00 gives +5 s, so
	/// DateTime.UtcNow plus serverTimeDiscrepency estimates the server time.
	/// </summary>
	public void ServerTimeUpdated(DateTime time)
	{
		serverTimeDiscrepency = time.Subtract(DateTime.UtcNow);
		serverTimeUpdated = CompletionState.COMP_TRUE;
	}

	/// <summary>
	/// adAvailable is reset so that only this call's availability response decides the result.
	/// </summary>
	public IEnumerator CheckAdAvailable (Action< WebService.CompletionState > state=null)
	{
		var result = CompletionState.COMP_FALSE;
		adAvailable = result;
		LastError = string.Empty;

		FuseAPI.CheckAdAvailable();
		
		yield return StartCoroutine(WaitForCompletion(this.AdAvailableWaitHandler, "FuseAdAvailable", null,
			(value)=>{ result = value; } ));
		
		if (state!=null) state(result);
	}
	
	/// <summary>
	/// Returns at once; adDisplayed goes back to COMP_FALSE and turns COMP_TRUE when the ad closes
	/// or is clicked, which AdDisplayedWaitHandler reports.
	/// </summary>
	public void ShowAd()
	{
		adDisplayed = CompletionState.COMP_FALSE;
		FuseAPI.ShowAd();
	}

	/// <summary>
	/// An ad counts as available only with a non-zero flag and a zero error: (1, 0) gives
	/// COMP_TRUE, while (1, 3) or (0, 0) gives COMP_FAIL.
	/// </summary>
	void AdAvailability(int available, int error)
	{
		if (available == 0 || error != 0) adAvailable = CompletionState.COMP_FAIL;
		else adAvailable = CompletionState.COMP_TRUE;
	}
	void AdClosed()
	{
		adDisplayed = CompletionState.COMP_TRUE;
	}
	/// <summary>
	/// Showing an ad does not change adDisplayed; only closing it or clicking it does.
	/// </summary>
	void AdShown()
	{
		
	}
	void AdClicked()
	{
		adDisplayed = CompletionState.COMP_TRUE;
	}

	/// <summary>
	/// These register methods pass straight through to FuseAPI without tracking or waiting for a
	/// result.
	/// </summary>
	public void RegisterEvent(string message, Hashtable values)
	{
		FuseAPI.RegisterEvent(message, values);
		
	}
	
	public void RegisterEvent(string name, string paramName, string paramValue, Hashtable variables)
	{
		FuseAPI.RegisterEvent(name, paramName, paramValue, variables);
	}
	
	public void RegisterLevel(int level)
	{
		FuseAPI.RegisterLevel(level);
	}
	
	public void RegisterCurrency(int type, int balance)
	{
		FuseAPI.RegisterCurrency(type, balance);
	}

	void  NotificationAction (string action)
	{
	}
	/// <summary>
	/// A null gcmProjectID skips SetupPushNotifications but still subscribes to NotificationAction.
	/// </summary>
	public void RegisterForPushNotifications(string gcmProjectID = null)
	{
		if (gcmProjectID != null) {
			FuseAPI.SetupPushNotifications(gcmProjectID);
		}
		// A repeated call keeps one subscription to the static event; OnDestroy removes it.
		FuseAPI.NotificationAction -= NotificationAction;
		FuseAPI.NotificationAction += NotificationAction;
	}
	
	/// <summary>
	/// Does nothing until a session has opened.
	/// </summary>
	public void DisplayNotifications()
	{
		if (SessionOpened) {
			FuseAPI.DisplayNotifications();
		}
	}
}
