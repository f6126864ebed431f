/*
 * Wraps the Prime31 Facebook plugin in a component whose coroutines report results as
 * CompletionState values. Most request methods clear LastError, reset their own flag to
 * COMP_FALSE, call the plugin, and then yield on WaitForCompletion. They pass it a wait handler
 * that returns that flag and a lambda that stores the final state. The plugin events and the
 * completion handlers below set the flags to COMP_TRUE or COMP_FAIL and store either data or
 * LastError. Results go into shared properties such as Me, Friends, Permissions and GraphUrl.
 * Scores are matched against Me and Friends, so they land only on users that GetMe and GetFriends
 * have already loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Prime31;

using LitJson;

public class WSFacebook : WebService {
	#region Events
	/// <summary>
	/// Raised only from GetMeCompletionHandler, when a failed "me" request's error text points at a
	/// FileNotFoundException on a URL that carried an access token.
	/// </summary>
	public event Action SignOutRequiredEvent;
	#endregion

	#region Event Handlers
	// The WebService events will have to be set completed, so we catch them and use a flag to indicate they happened
	void SigninEvent() { signedIn = CompletionState.COMP_TRUE; }
	/// <summary>
	/// The stored error is what UpdateSignInMethod inspects after SignIn's wait ends in COMP_FAIL.
	/// </summary>
	void SigninFailedEvent(P31Error error) {
		signedIn = CompletionState.COMP_FAIL;
		lastSignInError = error;
		LastError = error.ToString();
	}

	void DialogCompletedWithUrlEvent(string url) {
		dialogComplete = CompletionState.COMP_TRUE;
		dialogUrl = url;
	}
	void DialogFailedEvent(P31Error error) {
		dialogComplete = CompletionState.COMP_FAIL;
		LastError = error.ToString();
	}

	void GraphRequestCompletedEvent(object obj) {
		graphRequestComplete = CompletionState.COMP_TRUE;
		graphRequestObject = obj;
	}
	/// <summary>
	/// Drops any earlier graph result on failure; GraphRequestObject also hides the field unless
	/// the state is COMP_TRUE.
	/// </summary>
	void GraphRequestFailed(P31Error error) {
		graphRequestComplete = CompletionState.COMP_FAIL;
		graphRequestObject = null;
		LastError = error.ToString();
	}

	void FacebookComposerCompletedEvent(bool didSucceed) { }
	void ReauthorizationSucceededEvent() { reauthorized = CompletionState.COMP_TRUE; }
	void ReauthorizationFailedEvent(P31Error error) {
		reauthorized = CompletionState.COMP_FAIL;
		LastError = error.ToString();
	}
	void ShareDialogSucceededEvent(Dictionary<string, object> dict) {
		shareComplete = CompletionState.COMP_TRUE;
		shareObjects = dict;
	}
	void ShareDialogFailedEvent(P31Error error) {
		shareComplete = CompletionState.COMP_FAIL;
		shareObjects = null;
		LastError = error.ToString();
	}
	#endregion

	#region Properties
	/// <summary>
	/// Most requests clear this to an empty string before starting, so it holds only the latest
	/// failure text.
	/// </summary>
	public string LastError { get; private set; }

	public bool SessionOpened {
		get { return sessionOpened == CompletionState.COMP_TRUE; }
	}
	public bool SignedIn {
		get { return signedIn == CompletionState.COMP_TRUE; }
	}
	public string AppId { get; set; }
	public string[] RequestedReadPermissions { get; private set; }
	public string[] RequestedPublishPermissions { get; private set; }
	public string[] Permissions { get; private set; }
	public FacebookUser	Me { get; private set; }
	public FacebookUser[] Friends { get; private set; }
	/// <summary>
	/// Hands back the URL only after a successful dialog event; after a dialog failure it returns
	/// null even though the last URL is still stored.
	/// </summary>
	public string DialogUrl {
		get { return dialogComplete == CompletionState.COMP_TRUE ? dialogUrl : null; }
	}
	public string GraphUrl { get; private set; }
	public object GraphRequestObject {
		get { return graphRequestComplete == CompletionState.COMP_TRUE ? graphRequestObject : null; }
	}
	public Dictionary<string, object> ShareObjects {
		get { return shareComplete == CompletionState.COMP_TRUE ? shareObjects : null; }
	}

	/// <summary>
	/// Clamps to two levels. Zero or below selects SSO_ONLY login on Android and stores 0; any
	/// positive value selects SUPPRESS_SSO and stores 1, so setting 5 stores 1.
	/// </summary>
	public int SignInMethodLevel {
		get { return signInMethodLevel; }
		set {
			if (value <= 0) {
				FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.SSO_ONLY);
				signInMethodLevel = 0;
			} else {
				FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.SUPPRESS_SSO);
				signInMethodLevel = 1;
			}
		}
	}
	#endregion

	#region Fields

	string dialogUrl;
	object graphRequestObject;
	Dictionary<string, object> shareObjects;
	int signInMethodLevel;
	/// <summary>
	/// Per-operation progress flags: request methods reset them to COMP_FALSE, and events or
	/// handlers move them to COMP_TRUE or COMP_FAIL.
	/// </summary>
	CompletionState sessionOpened, signedIn, identityKnown, profileImageReceived,
		friendsKnown, reauthorized, scorePosted, messagePosted, scoresReceived,
		dialogComplete, graphRequestComplete, shareComplete;
	/// <summary>
	/// Created empty in Start and searched by requestId in GetTrackedRequestCompletionState.
	/// </summary>
	List<RequestTracker> pendingRequests;
	P31Error lastSignInError;
	#endregion

	#region Local objects

	/// <summary>
	/// Calls to Log are dropped unless the WSLOG symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("WSLOG")]
	void Log(System.Object message) {
	}

	/// <summary>
	/// From here to PostMessageWaitHandler, the wait handlers given to WaitForCompletion ignore arg
	/// and return their flag unchanged.
	/// </summary>
	public CompletionState SessionWaitHandler(System.Object arg = null) {
		return sessionOpened;
	}

	public CompletionState ReauthorizeWaitHandler(System.Object arg = null) {
		return reauthorized;
	}

	public CompletionState GetMeWaitHandler(System.Object arg = null) {
		return identityKnown;
	}

	public CompletionState GetFriendsWaitHandler(System.Object arg = null) {
		return friendsKnown;
	}

	public CompletionState GetProfileImageWaitHandler(System.Object arg = null) {
		return profileImageReceived;
	}

	public CompletionState PostScoreWaitHandler(System.Object arg = null) {
		return scorePosted;
	}

	public CompletionState GetScoresWaitHandler(System.Object arg = null) {
		return scoresReceived;
	}

	public CompletionState PostMessageWaitHandler(System.Object arg = null) {
		return messagePosted;
	}

	/// <summary>
	/// Also counts an already valid plugin session as signed in, so SignIn's wait can finish even
	/// if no sessionOpenedEvent arrives.
	/// </summary>
	public CompletionState SigninWaitHandler(System.Object arg = null) {
		if (FacebookCombo.isSessionValid()) {
			signedIn = CompletionState.COMP_TRUE;
		}
		return signedIn;
	}

	/// <summary>
	/// Returns the state of the first tracker with a matching requestId. When nothing matches,
	/// including on an empty list, it returns COMP_FAIL.
	/// </summary>
	CompletionState GetTrackedRequestCompletionState(int requestId) {
		foreach (RequestTracker p in pendingRequests)
		{
			if (p.requestId == requestId) { return p.state; }
		}
		return CompletionState.COMP_FAIL;
	}
	#endregion

	/// <summary>
	/// Empty arrays instead of null let SignIn and the reauthorize methods call Count(), and let
	/// GetKnownUser loop over Friends, before any data arrives.
	/// </summary>
	void Start() {
		pendingRequests = new List<RequestTracker>();
		RequestedReadPermissions = new string[0];
		RequestedPublishPermissions = new string[0];
		Friends = new FacebookUser[0];
		Permissions = new string[0];
	}

	/// <summary>
	/// Plugin events are hooked only while the component is enabled; OnDisable removes the same
	/// eleven handlers, so the flags stop changing once it is disabled.
	/// </summary>
	void OnEnable() {
		FacebookManager.sessionOpenedEvent += SigninEvent;
		FacebookManager.loginFailedEvent += SigninFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent += DialogCompletedWithUrlEvent;
		FacebookManager.dialogFailedEvent += DialogFailedEvent;
		FacebookManager.graphRequestCompletedEvent += GraphRequestCompletedEvent;
		FacebookManager.graphRequestFailedEvent += GraphRequestFailed;
		FacebookManager.facebookComposerCompletedEvent += FacebookComposerCompletedEvent;
		FacebookManager.reauthorizationFailedEvent += ReauthorizationFailedEvent;
		FacebookManager.reauthorizationSucceededEvent += ReauthorizationSucceededEvent;
		FacebookManager.shareDialogFailedEvent += ShareDialogFailedEvent;
		FacebookManager.shareDialogSucceededEvent += ShareDialogSucceededEvent;
	}
	void OnDisable() {
		FacebookManager.sessionOpenedEvent -= SigninEvent;
		FacebookManager.loginFailedEvent -= SigninFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent -= DialogCompletedWithUrlEvent;
		FacebookManager.dialogFailedEvent -= DialogFailedEvent;
		FacebookManager.graphRequestCompletedEvent -= GraphRequestCompletedEvent;
		FacebookManager.graphRequestFailedEvent -= GraphRequestFailed;
		FacebookManager.facebookComposerCompletedEvent -= FacebookComposerCompletedEvent;
		FacebookManager.reauthorizationFailedEvent -= ReauthorizationFailedEvent;
		FacebookManager.reauthorizationSucceededEvent -= ReauthorizationSucceededEvent;
		FacebookManager.shareDialogFailedEvent -= ShareDialogFailedEvent;
		FacebookManager.shareDialogSucceededEvent -= ShareDialogSucceededEvent;
	}


	/// <summary>
	/// Initializes the plugin, marks the session open and resets login behavior to SSO_ONLY through
	/// SignInMethodLevel. It finishes without waiting on any plugin event and reports COMP_TRUE.
	/// </summary>
	public IEnumerator StartServices(string appId, Action<CompletionState> state = null) {
		AppId = appId;
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		sessionOpened = result;
		FacebookCombo.init();
		sessionOpened = CompletionState.COMP_TRUE;
		SignInMethodLevel = 0;
		if (state != null) state(CompletionState.COMP_TRUE);
		yield break;
	}
	/// <summary>
	/// Logs out and resets the session, sign-in, reauthorization, identity, friends and score-post
	/// flags; the cached Me, Friends and Permissions values are left in place.
	/// </summary>
	public void EndServices() {
		FacebookCombo.logout();
		sessionOpened = signedIn = reauthorized = identityKnown = friendsKnown = scorePosted = CompletionState.COMP_FALSE;
	}


	/// <summary>
	/// Reports COMP_TRUE at once if already signed in. Otherwise it logs in with
	/// RequestedReadPermissions when any are set, or with a plain login when none are.
	/// </summary>
	public IEnumerator SignIn(Action<CompletionState> state = null) {
		if (signedIn == CompletionState.COMP_TRUE) {
			if (state != null) state(CompletionState.COMP_TRUE);
			yield break;
		}
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		signedIn = result;
		if (RequestedReadPermissions.Count() > 0) {
			FacebookCombo.loginWithReadPermissions(RequestedReadPermissions);
		}
		else {
			FacebookCombo.login();
		}
		// A 15 second timeout is passed along with SigninWaitHandler, which also accepts an
		// already valid session.
		float timeout = 15f;
		yield return StartCoroutine(WaitForCompletion(SigninWaitHandler, (CompletionState x) => { result = x; },
			null, WaitInterval, timeout));
		// On failure at level 0, UpdateSignInMethod switches to SUPPRESS_SSO and a new SignIn
		// coroutine takes over the same callback, while this one ends without calling it. If that
		// retry fails again at level 1, the level cannot rise, so its callback gets COMP_FAIL.
		if (result == CompletionState.COMP_FAIL && UpdateSignInMethod()) {
			StartCoroutine(SignIn(state));
			yield break;
		}
		if (state != null) state(result);
	}

	/// <summary>
	/// Always ends at level 1 and returns true only when the level was lower before: an old level
	/// of 0 gives true, an old level of 1 gives false.
	/// </summary>
	bool UpdateSignInMethod() {
		bool updatedSignInMethod = false;
		int old_level = SignInMethodLevel;
		string code = string.Empty;
		if (lastSignInError != null && lastSignInError.ToString().Contains("com.facebook.sdk:ErrorLoginFailedReason") &&
			lastSignInError.userInfo.ContainsKey("com.facebook.sdk:ErrorLoginFailedReason")) {
			code = (string)lastSignInError.userInfo["com.facebook.sdk:ErrorLoginFailedReason"];
			code = code.Replace("com.facebook.sdk:", string.Empty);
		}
		SignInMethodLevel = 1;
		if (old_level < SignInMethodLevel) {
			updatedSignInMethod = true;
		}
		return updatedSignInMethod;
	}

	public void SignOut() {
		EndServices();
	}

	#region API functions

	public string GetAccessToken() {
		return FacebookCombo.getAccessToken();
	}


	/// <summary>
	/// Matches Me by id first, then the first friend whose id or name equals the argument. It
	/// returns null whenever Me is unknown, even if Friends is already filled.
	/// </summary>
	public FacebookUser GetKnownUser(string facebookId) {
		if (Me != null) {
			if (facebookId == Me.id) {
				return Me;
			}
			foreach (FacebookUser f in Friends) {
				if (facebookId == f.id || facebookId == f.name) {
					return f;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Replaces Permissions with the plugin's current session permissions, casting each entry to
	/// string.
	/// </summary>
	public void UpdatePermissions() {
		List<object> permissions = FacebookCombo.getSessionPermissions();
		Permissions = new string[permissions.Count];
		for (int i = 0; i < permissions.Count; i++) {
			Permissions[i] = (string)permissions[i];
		}
	}

	/// <summary>
	/// A null argument is ignored and the previous list, empty from Start, is kept.
	/// </summary>
	public void SetRequestedReadPermissions(string[] permissions) {
		if (permissions != null) RequestedReadPermissions = permissions;
	}
	public void SetRequestedPublishPermissions(string[] permissions) {
		if (permissions != null) RequestedPublishPermissions = permissions;
	}

	/// <summary>
	/// Exits without calling the callback when not signed in or when no read permissions were
	/// requested. On success, Permissions is refreshed after the callback has run.
	/// </summary>
	public IEnumerator ReauthorizeForReadPermissions(Action<CompletionState> state = null) {
		if (signedIn != CompletionState.COMP_TRUE) {
			yield break;
		}
		if (RequestedReadPermissions.Count() == 0) { yield break; }
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		reauthorized = result;
		FacebookCombo.reauthorizeWithReadPermissions(RequestedReadPermissions);
		yield return StartCoroutine(WaitForCompletion(ReauthorizeWaitHandler, "FacebookReauthorize", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
		if (result == CompletionState.COMP_TRUE) {
			UpdatePermissions();
		}
	}

	/// <summary>
	/// Follows the same flow as the read version, using the publish list and the given default
	/// audience.
	/// </summary>
	public IEnumerator ReauthorizeForPublishPermissions(FacebookSessionDefaultAudience audience, Action<CompletionState> state = null) {
		if (signedIn != CompletionState.COMP_TRUE) {
			yield break;
		}
		if (RequestedPublishPermissions.Count() == 0) { yield break; }
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		reauthorized = result;
		FacebookCombo.reauthorizeWithPublishPermissions(RequestedPublishPermissions, audience);
		yield return StartCoroutine(WaitForCompletion(ReauthorizeWaitHandler, "FacebookReauthorize", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
		if (result == CompletionState.COMP_TRUE) {
			UpdatePermissions();
		}
	}

	/// <summary>
	/// Requests the "me" graph object with a 5 second timeout; GetMeCompletionHandler sets
	/// identityKnown.
	/// </summary>
	public IEnumerator GetMe(Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		identityKnown = result;
		Facebook.instance.graphRequest("me", GetMeCompletionHandler);
		yield return StartCoroutine(WaitForCompletion(GetMeWaitHandler, (CompletionState value) => { result = value; },
			null, WaitInterval, 5f));
		if (state != null) state(result);
	}
	void GetMeCompletionHandler(string error, object result) {
		if (error != null) {
			LastError = error;
			this.identityKnown = CompletionState.COMP_FAIL;
			// Takes the text after the last "access_token" in the error. A length above 1 means
			// something follows the "=", so "me?access_token=abc" leaves "=abc" and raises the
			// event.
			if (SignOutRequiredEvent != null && error.Contains("FileNotFoundException") && error.Contains("me?access_token=") && error.Split(new string[] { "access_token" }, StringSplitOptions.None).Last().Length > 1) {
				SignOutRequiredEvent();
			}
		} else {
			// Builds Me from the id and name keys only; other keys in the result are skipped.
			FacebookUser f = new FacebookUser();
			Dictionary<string,object> d = (Dictionary<string,object>)result;
			foreach (KeyValuePair<string,object> p in d) {
				switch (p.Key) {
				case "id":
					f.id = (string)p.Value;
					break;
				case "name":
					f.name = (string)p.Value;
					break;
				}
			}
			Me = f;
			identityKnown = CompletionState.COMP_TRUE;
		}
	}

	public IEnumerator GetProfileImage(FacebookUser user, int width = 0, int height = 0, Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		profileImageReceived = result;
		string parms = "?fields=picture";
		// A width alone is copied to height, so width 50 gives ".width(50).height(50)". A height
		// alone keeps width 0, so height 50 gives ".width(0).height(50)".
		if (width > 0 || height > 0) {
			if (width > 0 && height == 0) height = width;
			parms += ".width(" + width + ").height(" + height + ")";
		}
		string error = string.Empty;
		object data = null;
		Facebook.instance.graphRequest(user.id + parms, (string e, object d) =>
		                               {
			if (e != null) { error = e; }
			data = d;
		});
		// Steps through WaitRealUnsuspendedTime(1) until the graph callback supplies either an
		// error or data.
		while (error.Length == 0 && data == null) {
			yield return StartCoroutine(WaitRealUnsuspendedTime(1));
		}
		if ((error.Length > 0)) {
			user.profileImage = null;
			LastError = error;
			if (state != null) state(CompletionState.COMP_FAIL);
			yield break;
		}
		string url = string.Empty;
		Dictionary<string, object> results = data as Dictionary<string, object>;
		// The picture value is serialized back to JSON and mapped into FacebookImagePayload to
		// reach data.url.
		foreach (KeyValuePair<string, object> entry in results) {
			switch (entry.Key) {
				case "id": {
					break;
				}
				case "picture": {
					string json = JsonMapper.ToJson(entry.Value);
					FacebookImagePayload image_container = JsonMapper.ToObject<FacebookImagePayload>(json);
					FacebookImage image = image_container.data;
					url = image.url;
					break;
				}
			}
		}
		if (user == null || url.Length == 0) {
			LastError = "Failed to get image URL";
			if (state != null) state(CompletionState.COMP_FAIL);
			yield break;
		}
		// Downloads the picture URL; on success the texture is stored on user.profileImage before
		// COMP_TRUE is reported.
		WWW download = new WWW(url);
		yield return download;
		if (download.error != null) {
			user.profileImage = null;
			LastError = download.error;
			if (state != null) state(CompletionState.COMP_FAIL);
			yield break;
		}
		user.profileImage = download.texture;
		if (state != null) state(CompletionState.COMP_TRUE);
	}

	public IEnumerator GetFriends(Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		friendsKnown = result;
		Facebook.instance.getFriends(GetFriendsCompletionHandler);
		yield return StartCoroutine(WaitForCompletion(GetFriendsWaitHandler, "FacebookGetFriends", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
	}
	void GetFriendsCompletionHandler(string error, FacebookFriendsResult result) {
		if (error != null) {
			LastError = error;
			friendsKnown = CompletionState.COMP_FAIL;
		} else {
			// Replaces Friends with new name and id users, so scores or images held on the old
			// entries are not carried over.
			Friends = new FacebookUser[result.data.Count];
			for (int i = 0; i < result.data.Count; ++i) {
				Friends[i] = new FacebookUser(result.data[i].name, result.data[i].id);
			}
			friendsKnown = CompletionState.COMP_TRUE;
		}
	}

	public IEnumerator PostScore(int score, Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		scorePosted = result;
		Facebook.instance.postScore(score, (bool success) => {
			PostScoreCompletionHandler(success);
		});
		yield return StartCoroutine(WaitForCompletion(PostScoreWaitHandler, "FacebookPostScore", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
	}
	/// <summary>
	/// The plugin gives only a bool, so a failed post sets COMP_FAIL without adding text to
	/// LastError.
	/// </summary>
	void PostScoreCompletionHandler(bool result) {
		scorePosted = result ? CompletionState.COMP_TRUE : CompletionState.COMP_FAIL;
	}

	public IEnumerator GetScores(string which, Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		scoresReceived = result;
		// Selects the query: "me" asks for the user's scores field, and "friends" asks for the
		// friends' scores fields. Any other value goes to the plugin's getScores unchanged, and
		// all three end in GetScoresCompletionHandler.
		switch (which) {
			case "me":
				Facebook.instance.graphRequest("me?fields=scores", GetScoresCompletionHandler);
				break;
			case "friends":
				Facebook.instance.graphRequest("me/friends?fields=scores", GetScoresCompletionHandler);
				break;
			default:
				Facebook.instance.getScores(which, GetScoresCompletionHandler);
				break;
		}
		yield return StartCoroutine(WaitForCompletion(GetScoresWaitHandler, "FacebookGetScores", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
	}
	void GetScoresCompletionHandler(string error, object result) {
		if (error != null) {
			LastError = error;
			scoresReceived = CompletionState.COMP_FAIL;
		} else {
			string json;
			Dictionary<string, object> dict = result as Dictionary<string, object>;
			// Reads the response by key. "scores" holds one score payload, "data" holds scores or
			// per-friend packages, and "paging" supplies the next-page URL. Every score found goes
			// through AssignScore.
			foreach (KeyValuePair<string, object> p in dict) {
				switch (p.Key) {
					case "id": {
						// ignore
						break;
					}
					case "scores": {
						json = JsonMapper.ToJson(p.Value);
						FacebookScorePayload payload = JsonMapper.ToObject<FacebookScorePayload>(json);
						foreach (FacebookScore d in payload.data) {
							AssignScore(d);
						}
						break;
					}
					case "data": {
						// FRIENDSONLY
						try {
							json = JsonMapper.ToJson(p.Value);
							FacebookScore[] array = JsonMapper.ToObject<FacebookScore[]>(json);
							foreach (FacebookScore d in array) {
								AssignScore(d);
							}
						} catch {
							json = JsonMapper.ToJson(p.Value);
							FacebookScorePackage[] array = JsonMapper.ToObject<FacebookScorePackage[]>(json);
							foreach (FacebookScorePackage d in array) {
								FacebookScorePayload payload = d.scores;
								foreach (FacebookScore score in payload.data) {
									AssignScore(score);
								}
							}
						}
						break;
					}
					case "paging": {
						json = JsonMapper.ToJson(p.Value);
						FacebookPageInfo page_info = JsonMapper.ToObject<FacebookPageInfo>(json);
						// Keeps the next-page URL from the most recent response that had paging; a
						// response without paging leaves it unchanged.
						GraphUrl = page_info.next;
						break;
					}
				}
			}
			scoresReceived = CompletionState.COMP_TRUE;
		}
	}

	void AssignScore(FacebookScore data) {
		// Skips scores whose application id differs from AppId. A score for Me's id goes to Me;
		// otherwise it goes to the first friend with that user id, and scores for users not found
		// are dropped.
		if (data != null && data.application.id == AppId) {
			if (Me != null && data.user.id == Me.id) {
				Me.score = data.score;
			} else if (Friends != null) {
				foreach (FacebookUser f in Friends) {
					if (data.user.id == f.id) {
						f.score = data.score;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// PostMessage, PostLinkAndImage and PostImage share messagePosted and
	/// PostMessageCompletionHandler, so overlapping calls would read one shared result.
	/// </summary>
	public IEnumerator PostMessage(string message, Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		messagePosted = result;
		Facebook.instance.postMessage(message, PostMessageCompletionHandler);
		yield return StartCoroutine(WaitForCompletion(PostMessageWaitHandler, "FacebookPostMessage", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
	}
	void PostMessageCompletionHandler(string error, object result) {
		if (error != null) {
			LastError = error;
			messagePosted = CompletionState.COMP_FAIL;
		} else {
			messagePosted = CompletionState.COMP_TRUE;
		}
	}

	public IEnumerator PostLinkAndImage(string message, string link, string linkName, string linkToImage, string caption, Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		messagePosted = result;
		Facebook.instance.postMessageWithLinkAndLinkToImage(message, link, linkName, linkToImage, caption, PostMessageCompletionHandler);
		yield return StartCoroutine(WaitForCompletion(PostMessageWaitHandler, "FacebookPostMessage", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
	}

	public IEnumerator PostImage(Texture2D image, string message, Action<CompletionState> state = null) {
		CompletionState result = CompletionState.COMP_FALSE;
		LastError = string.Empty;
		messagePosted = result;
		// Unity's EncodeToPNG needs the texture to be readable before its bytes can be uploaded.
		byte[] bytes = image.EncodeToPNG();
		Facebook.instance.postImage(bytes, message, PostMessageCompletionHandler);
		yield return StartCoroutine(WaitForCompletion(PostMessageWaitHandler, "FacebookPostMessage", null, (CompletionState value) => { result = value; }));
		if (state != null) state(result);
	}

	#endregion
}
