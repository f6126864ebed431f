/*
 * Acts as the one app-wide MonoBehaviour that ties together social sign-in, a game-data backend
 * (WSFuse), in-app purchases, achievements, mail, ads and local notifications. Start queues four
 * startup tasks (services, sign-in, user data, friend data). StartNextTask runs them one at a time
 * with per-task retries and pauses before sign-in until ContinueStartupTasks is called.
 * Long-running work runs as coroutines that record their names in RunningRoutines and report
 * through public events, and the latest StatusCode of each event is kept in LastStatus. Online
 * scores, info and owned durable purchases are reconciled against PlayerProfile and PlayerPrefs
 * save data. Ads rotate through a service order read from remote config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using LitJson;

public partial class WSApp : WebService
{
	#region Event Priorities
	
	/// <summary>
	/// Every event in this region that is raised without a null check gets a handler in
	/// EnableEvents, so raising it cannot hit a null delegate. That handler also stores the status
	/// for GetLastStatus.
	/// </summary>
	public event Action<StatusCode> StartupTasksEvent;	
	public event Action<StatusCode> SignOutEvent;
	public event Action<StatusCode> GetFriendDataEvent;	
	
	public event Action<StatusCode> ShowAdEvent;
	
	/// <summary>
	/// UpdateSkuEvent fires once per sku passed to UpdateSku, so the status recorded under
	/// "UpdateSkuEvent" is the one for the last sku reported. _Purchase relies on this by updating
	/// a single sku.
	/// </summary>
	public event Action<WSAppSku, StatusCode> UpdateSkuEvent;
	public event Action<WSAppSku, StatusCode> PurchaseEvent;
	public event Action<StatusCode> RestoreDurableInventoryEvent;
	/// <summary>
	/// Raised by UpdateDurableInventory only when the owned durable list actually changed. The
	/// source tells whether the change came from save data, the store, a single restore callback or
	/// a purchase.
	/// </summary>
	public event Action<InventoryUpdateSource> DurableInventoryUpdatedEvent;
	
	public event Action<StatusCode> FacebookPostEvent;

	/// <summary>
	/// These two relay WSAchievements' own events through the private lowercase handlers that
	/// OnEnable subscribes.
	/// </summary>
	public event Action<string> SetAchievementProgressSucceededEvent;
	public event Action<string, string> SetAchievementProgressFailedEvent;

	/// <summary>
	/// Carries the number of messages returned by a mailbox receive. It fires only while signed in
	/// and only when the receive reported no error.
	/// </summary>
	public event Action<int> NewMailArrivedEvent;
	
	public event Action<StatusCode> PostScoresEvent;
	
	/// <summary>
	/// Mirrors each PostScoresEvent raised while a ResetProfile post is pending. It is also raised
	/// with NOT_SIGNED_IN when a reset is impossible.
	/// </summary>
	public event Action<StatusCode> ResetProfileEvent;
	
	/// <summary>
	/// Delivers either a freshly fetched server time or the locally estimated one; see
	/// _GetServerTime for which applies.
	/// </summary>
	public event Action<DateTime, StatusCode> ServerTimeUpdatedEvent;	
		
	/// <summary>
	/// Completion state of building the Friends list. PopulateFriends sets it to COMP_FALSE while
	/// working and to COMP_TRUE or the failing state at the end. FriendsWaitHandler exposes it, and
	/// sign-out resets it so the list is rebuilt on the next sign-in.
	/// </summary>
	private WebService.CompletionState friendsUpdated = WebService.CompletionState.COMP_FALSE;

	#endregion
	
	#region Wait Handlers
	
	/// <summary>
	/// Wait handlers are polled by BatchedRequest and WaitForCompletion. The arg is the WSAppUser
	/// given to AddRequest, and each handler returns the per-user flag that GetScores, GetImage or
	/// _GetInfo writes when its request ends.
	/// </summary>
	public WebService.CompletionState ScoresWaitHandler(object arg)
	{
		WSAppUser user = (WSAppUser)arg;
		return user.scoresUpdated;
	}
	
	public WebService.CompletionState ImageWaitHandler(object arg)
	{
		WSAppUser user = (WSAppUser)arg;
		return user.imageUpdated;
	}
	
	public WebService.CompletionState InfoWaitHandler(object arg)
	{
		WSAppUser user = (WSAppUser)arg;
		return user.infoUpdated;
	}
	
	/// <summary>
	/// The argument is ignored; the default lets the method serve as a handler or be called
	/// directly.
	/// </summary>
	public WebService.CompletionState FriendsWaitHandler(object arg = null)
	{		
		return friendsUpdated;
	}
	
	/// <summary>
	/// Reports COMP_TRUE only once no named routine and no async request remains. _SignOut polls
	/// this so that sign-out waits for in-flight work to drain before clearing user state.
	/// </summary>
	public WebService.CompletionState RunningRoutinesWaitHandler(object arg = null)
	{
		if(RunningRoutines.Any() || AsyncRequestManager.Running.Any())
		{
			return WebService.CompletionState.COMP_FALSE;
		}
		
		return WebService.CompletionState.COMP_TRUE;
	}
	
	#endregion
	
	#region Debugging
	
	/// <summary>
	/// ConditionalAttribute removes every call to this method at compile time unless the WSLOG
	/// symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("WSLOG")]
	private void Log(System.Object message)
	{
	}
	
	#endregion
	
	#region Startup, Update, Shutdown
	
	/// <summary>
	/// Assigned in Awake, so Inst is null until this component has awoken.
	/// </summary>
	private static WSApp _inst;
	
	public static WSApp Inst
	{
		get { return _inst; }
	}
	
	public bool Initialized { get; private set; }
	/// <summary>
	/// SignedIn and SignedOut are flipped together: _SignIn sets them only after the profile fetch
	/// succeeds, and a successful _SignOut reverses both. Most public calls return early while
	/// SignedIn is false.
	/// </summary>
	public bool SignedIn { get; private set; }
	public bool SignedOut { get; private set; }	
			
	/// <summary>
	/// These service components are attached to this same GameObject in Awake and survive scene
	/// loads.
	/// </summary>
	public WSFacebook WSFacebook { get; private set; }
	public WSFuse WSFuse { get; private set; }
	public WSMail.MailBox MailBox { get; private set; }
	
	public WSAsync.RequestManager AsyncRequestManager { get; private set; }
	
	public WSPurchase WSPurchase { get; private set; }
	public WSAchievements WSAchievements { get; private set; }	
	
	public WSChartboost WSChartboost { get; private set; }
	
	/// <summary>
	/// Built from WSFuse.Me after backend sign-in. Its info, scores and image flags decide what
	/// _GetUserData still has to fetch. It is null before that and after sign-out.
	/// </summary>
	public WSAppUser Me { get; private set; }
	/// <summary>
	/// Rebuilt by PopulateFriends without the user's own entry. It is null before the first build
	/// and after sign-out.
	/// </summary>
	public List<WSAppUser> Friends { get; private set; }

	/// <summary>
	/// A static catalogue shared by every lookup. GetSkuByProductId, InventoryUpdatedCallback and
	/// _Purchase write Quantity, Price, TransactionId, Updated and LastPurchaseAttempt directly
	/// into these shared entries.
	/// </summary>
	public static List<WSAppSku> SkuList;	
	/// <summary>
	/// Public view of the owned durable skus, rebuilt from durableInventory only when that list
	/// changed.
	/// </summary>
	public List<WSAppSku> DurableInventorySkus { get; private set; }
	
	/// <summary>
	/// Latest status per event name, filled by the handlers attached in EnableEvents. It is created
	/// in Start, so status queries must wait for Start.
	/// </summary>
	private Dictionary<string, StatusCode> LastStatus;
	
	/// <summary>
	/// Keeps ReceiveMail to one receive at a time; ReceiveMailCallback clears it.
	/// </summary>
	public bool ReceivingMail = false;	
	/// <summary>
	/// Recipients gifted through SendGift during this object's lifetime. It exists only in memory
	/// and enforces one gift per recipient.
	/// </summary>
	private List<WSAppUser> GiftsSent = new List<WSAppUser>();
	
	/// <summary>
	/// Supplies, by KeyName, the service keys that _StartServices passes to each service.
	/// </summary>
	private WSUnobfuscate Unobfuscate = new WSUnobfuscate();
	/// <summary>
	/// Names of active coroutines. A name can appear several times, for example one GetScores per
	/// friend. RemoveRoutine drops one occurrence per call, so the list effectively counts work in
	/// flight.
	/// </summary>
	private List<string> RunningRoutines;
	/// <summary>
	/// True while _SignOut waits for running work. StartNextTask refuses to launch tasks during
	/// that time.
	/// </summary>
	private bool AttemptingSignOut;
	/// <summary>
	/// True only when the last services batch completed with COMP_TRUE; it gates push registration.
	/// </summary>
	private bool servicesStarted;
	/// <summary>
	/// Starts at tick 0, so the first _GetServerTime call always takes the fetch branch.
	/// </summary>
	private DateTime serverTimeLastUpdated = new DateTime(0L);
	
	/// <summary>
	/// The static constructor runs once before WSApp is first used, so SkuList is filled before any
	/// instance exists.
	/// </summary>
	static WSApp()
	{
		SkuList = new List<WSAppSku>();
		SkuList.Add(new WSAppSku("ScoreBoost", "boost_score_", "$0.99", 3, true));
		SkuList.Add(new WSAppSku("ScoreBoost_Med", "boost_score_med_", "$1.99", 7, true));
		SkuList.Add(new WSAppSku("ScoreBoost_Lrg", "boost_score_lrg_", "$2.99", 11, true));
		SkuList.Add(new WSAppSku("BlastTiles", "boost_blast_tiles_", "$0.99", 3, true));
		SkuList.Add(new WSAppSku("BlastTiles_Med", "boost_blast_tiles_med_", "$1.99", 7, true));
		SkuList.Add(new WSAppSku("BlastTiles_Lrg", "boost_blast_tiles_lrg_", "$2.99", 11, true));		
		SkuList.Add(new WSAppSku("WildTiles", "boost_wildcard_", "$1.99", 3, true));
		SkuList.Add(new WSAppSku("WildTiles_Med", "boost_wildcard_med_", "$2.99", 7, true));
		SkuList.Add(new WSAppSku("WildTiles_Lrg", "boost_wildcard_lrg_", "$3.99", 11, true));
		SkuList.Add(new WSAppSku("ExtraMatches", "boost_extra_matches_", "$0.99", 3, true));
		SkuList.Add(new WSAppSku("ExtraMatches_Med", "boost_extra_matches_med_", "$1.99", 7, true));
		SkuList.Add(new WSAppSku("ExtraMatches_Lrg", "boost_extra_matches_lrg_", "$2.99", 11, true));
		SkuList.Add(new WSAppSku("ExtraTime", "boost_extra_time_", "$0.99", 3, true));
		SkuList.Add(new WSAppSku("ExtraTime_Med", "boost_extra_time_med_", "$1.99", 7, true));
		SkuList.Add(new WSAppSku("ExtraTime_Lrg", "boost_extra_time_lrg_", "$2.99", 11, true));
		SkuList.Add(new WSAppSku("Demolition", "boost_demolition_", "$1.99", 3, true));
		SkuList.Add(new WSAppSku("Demolition_Med", "boost_demolition_med_", "$2.99", 7, true));
		SkuList.Add(new WSAppSku("Demolition_Lrg", "boost_demolition_lrg_", "$3.99", 11, true));
		SkuList.Add(new WSAppSku("LifeSteal", "boost_lifesteal_", "$1.99", 3, true));
		SkuList.Add(new WSAppSku("LifeSteal_Med", "boost_lifesteal_med_", "$2.99", 7, true));
		SkuList.Add(new WSAppSku("LifeSteal_Lrg", "boost_lifesteal_lrg_", "$3.99", 11, true));
		SkuList.Add(new WSAppSku("FreeBlast", "boost_free_blast_", "$0.99", 3, true));
		SkuList.Add(new WSAppSku("FreeBlast_Med", "boost_free_blast_med_", "$1.99", 7, true));
		SkuList.Add(new WSAppSku("FreeBlast_Lrg", "boost_free_blast_lrg_", "$2.99", 11, true));
		SkuList.Add(new WSAppSku("InstantNuclear", "boost_instant_nuclear_", "$1.99", 3, true));
		SkuList.Add(new WSAppSku("InstantNuclear_Med", "boost_instant_nuclear_med_", "$2.99", 7, true));
		SkuList.Add(new WSAppSku("InstantNuclear_Lrg", "boost_instant_nuclear_lrg_", "$3.99", 11, true));
		SkuList.Add(new WSAppSku("StunRoar", "boost_atomic_roar_", "$0.99", 3, true));
		SkuList.Add(new WSAppSku("StunRoar_Med", "boost_atomic_roar_med", "$1.99", 7, true));
		SkuList.Add(new WSAppSku("StunRoar_Lrg", "boost_atomic_roar_lrg_", "$2.99", 11, true));
		SkuList.Add(new WSAppSku("Continue", "continue_", "$0.99", 1, true));
		SkuList.Add(new WSAppSku("ResetUpgrades", "reset_upgrades_", "$0.99", 1, true));
		SkuList.Add(new WSAppSku("UnlockGate", "gate_bypass_", "$0.99", 1, true));
		SkuList.Add(new WSAppSku("BuyMoreLives", "more_lives_", "$0.99", 1, true));		
	}	
	
	#region Wait Handlers
	
	/// <summary>
	/// List.Remove drops only the first matching name, so concurrent routines that share a name
	/// each remove one entry. The Contains check makes an extra call harmless.
	/// </summary>
	private void RemoveRoutine(string routine)
	{
		if(RunningRoutines.Contains(routine))
		{
			RunningRoutines.Remove(routine);
		}
	}
	
	#endregion
	
	#region Status Events
	
	/// <summary>
	/// Creates the key on first report and otherwise overwrites the earlier status, so only the
	/// most recent status per event is kept.
	/// </summary>
	private	void SetLastStatus(string evt, StatusCode status, bool log = true)
	{
		if(!LastStatus.ContainsKey(evt))
		{
			LastStatus[evt] = StatusCode.SUCCESS;
		}
		
		LastStatus[evt] = status;
	}
	
	/// <summary>
	/// An event that was never raised reports UNKNOWN rather than a failure, which still makes
	/// WasSuccessful return false for it.
	/// </summary>
	public StatusCode GetLastStatus(string evt)
	{
		if(!LastStatus.ContainsKey(evt))
		{
			return StatusCode.UNKNOWN;
		}
		
		return LastStatus[evt];
	}
	
	public bool WasSuccessful(string evt)
	{
		return GetLastStatus(evt) == StatusCode.SUCCESS;
	}
	
	/// <summary>
	/// Subscribes to WSAchievements and WSPurchase, which Awake assigns earlier on the same object.
	/// OnDisable must mirror every subscription, so that a disabled or destroyed WSApp stops
	/// receiving these callbacks.
	/// </summary>
	private void OnEnable()
	{
		WSAchievements.SetAchievementProgressSucceededEvent += setAchievementProgressSucceededEvent;
		WSAchievements.SetAchievementProgressFailedEvent += setAchievementProgressFailedEvent;
		
		// InventoryUpdatedEvent brings store prices and transaction ids. RestoreTransaction fires
		// once per restored product id.
		WSPurchase.InventoryUpdatedEvent += InventoryUpdatedCallback;
		
		WSPurchase.RestoreTransaction += RestoreSkuEvent;
		
		EtceteraAndroidManager.notificationReceivedEvent += AndroidNotificationReceived;		
	}
	
	private void OnDisable()
	{
		WSAchievements.SetAchievementProgressSucceededEvent -= setAchievementProgressSucceededEvent;
		WSAchievements.SetAchievementProgressFailedEvent -= setAchievementProgressFailedEvent;
		
		WSPurchase.InventoryUpdatedEvent -= InventoryUpdatedCallback;
		
		WSPurchase.RestoreTransaction -= RestoreSkuEvent;
		
		EtceteraAndroidManager.notificationReceivedEvent -= AndroidNotificationReceived;
	}
	
	/// <summary>
	/// Each handler stores the event's status under the event's own name for GetLastStatus and
	/// WasSuccessful. Subscribing also keeps these events non-null, since most raise sites do not
	/// check for null. Start calls this once.
	/// </summary>
	private void EnableEvents()
	{
		StartupTasksEvent += delegate(StatusCode x) { SetLastStatus("StartupTasksEvent", x); };
		SignOutEvent += delegate(StatusCode x) { SetLastStatus("SignOutEvent", x); };
		GetFriendDataEvent += delegate(StatusCode x) { SetLastStatus("GetFriendDataEvent", x); };		
		
		ShowAdEvent += delegate(StatusCode x) { SetLastStatus("ShowAdEvent", x); };
		
		UpdateSkuEvent += delegate(WSAppSku sku, StatusCode x) { SetLastStatus("UpdateSkuEvent", x); };
		PurchaseEvent += delegate(WSAppSku sku, StatusCode x) { SetLastStatus("PurchaseEvent", x); };
		RestoreDurableInventoryEvent += delegate(StatusCode x) { SetLastStatus("RestoreDurableInventoryEvent", x); };
		
		FacebookPostEvent += delegate(StatusCode x) { SetLastStatus("FacebookPostEvent", x); };		
		
		PostScoresEvent += delegate(StatusCode x) { SetLastStatus("PostScoresEvent", x); };
		
		ResetProfileEvent += delegate(StatusCode x) { SetLastStatus("ResetProfileEvent", x); };
		
		// The empty handler only keeps the event non-null.
		DurableInventoryUpdatedEvent += delegate(InventoryUpdateSource x) { };
		
		ServerTimeUpdatedEvent += delegate(DateTime time, StatusCode x) { };
		// Recording this status lets the cached branch of _GetServerTime resend the status of the
		// last real fetch.
		ServerTimeUpdatedEvent += delegate(DateTime time, StatusCode x) { SetLastStatus("ServerTimeUpdatedEvent", x, false); };
	}
	
	private void DisableEvents()
	{
	}
	
	#endregion
	
	/// <summary>
	/// Registers the singleton and attaches every service component before OnEnable runs, because
	/// OnEnable subscribes to WSPurchase and WSAchievements. DontDestroyOnLoad keeps this object
	/// and its components alive across scene loads.
	/// </summary>
	private void Awake()
	{
		_inst = this;
		DontDestroyOnLoad(this);
				
		WSFacebook = this.gameObject.AddComponent<WSFacebook>();
		DontDestroyOnLoad(WSFacebook);

		WSFuse = this.gameObject.AddComponent<WSFuse>();
		DontDestroyOnLoad(WSFuse);
		
		MailBox = this.gameObject.AddComponent<WSMail.MailBox>();
		DontDestroyOnLoad(MailBox);
		
		AsyncRequestManager = this.gameObject.AddComponent<WSAsync.RequestManager>();
		DontDestroyOnLoad(AsyncRequestManager);
		
		// WSPurchase and WSAchievements are attached through their own AddTo factories instead of
		// AddComponent.
		WSPurchase = WSPurchase.AddTo(this.gameObject);		
		WSAchievements = WSAchievements.AddTo(this.gameObject);		
		
		WSChartboost = this.gameObject.AddComponent<WSChartboost>();
		DontDestroyOnLoad(WSChartboost);
	}
	
	/// <summary>
	/// -1 means not yet queried. The JNI lookup below runs once, and its integer result code is
	/// cached for later calls.
	/// </summary>
	private int googlePlayServicesAvailable = -1;

	public bool IsGooglePlayServicesMissing()
	{
		if (googlePlayServicesAvailable < 0) {
			// Reaches the Android application context through UnityPlayer's current activity, so
			// this works only on an Android player where these Java classes exist.
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject appContext = activity.Call<AndroidJavaObject>("getApplicationContext");
			AndroidJavaClass helper = new AndroidJavaClass("com.google.android.gms.common.GooglePlayServicesUtil");
			googlePlayServicesAvailable = helper.CallStatic<int>("isGooglePlayServicesAvailable", new AndroidJavaObject[]{ appContext });
		}
		return googlePlayServicesAvailable == 1; // connectionResult.SERVICE_MISSING
	}
	
	/// <summary>
	/// -1 means not yet checked, 1 means the installer package name contains "amazon", and 0 means
	/// anything else, including no recorded installer.
	/// </summary>
	private int installedThroughAmazonStore = -1;
	
	public bool InstalledThroughAmazonStore()
	{
		if (installedThroughAmazonStore < 0) {
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject appContext = activity.Call<AndroidJavaObject>("getApplicationContext");
			AndroidJavaObject pm = appContext.Call<AndroidJavaObject>("getPackageManager");
			// A null installer name, as for a side-loaded install, counts as not installed through
			// that store.
			string installer = pm.Call<string>("getInstallerPackageName", new object[]{ "com.rogue.smash3" });
			installedThroughAmazonStore = (installer != null && installer.Contains("amazon") ? 1 : 0);
		}
		return installedThroughAmazonStore > 0;
	}
	
	// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time
	private void Start()
	{		
		// State is reset before EnableEvents and before any task runs, because the tasks and the
		// status handlers read these collections.
		SignedIn = false;
		SignedOut = true;
		
		RunningRoutines = new List<string>();
		LastStatus = new Dictionary<string, StatusCode>();
		friendsUpdated = WebService.CompletionState.COMP_FALSE;
		EnableEvents();
		
		// This list must exist before ReconcileLocalDurableInventory, which ends in
		// UpdateDurableInventory filling it with the saved purchases.
		DurableInventorySkus = new List<WSAppSku>();
		ReconcileLocalDurableInventory();
		
		// start up
		StartupTasks.Add(new StartupTask("StartServices", _StartServices, 5, StatusCode.STARTING_SERVICE));
		// Each task may run up to its MaxRetries times. Its StartingCode is announced on the first
		// attempt, and its negation is reported when the retries run out.
		StartupTasks.Add(new StartupTask("SignIn", _SignIn, 5, StatusCode.STARTING_SIGNIN));
		StartupTasks.Add(new StartupTask("GetUserData", _GetUserData, 5, StatusCode.STARTING_GET_USER_DATA));
		StartupTasks.Add(new StartupTask("GetFriendData", _GetFriendData, 7, StatusCode.STARTING_GET_FRIEND_DATA));
		
		// StopAtTask starts as "SignIn", so this call runs only StartServices. Sign-in and the
		// later tasks wait for ContinueStartupTasks.
		StartNextTask();
	}
	
	private void OnDestroy()
	{		
		EndServices();
		DisableEvents();
	}
	
	/// <summary>
	/// Re-entry guard for _StartServices, so a second call while the first is waiting ends at once.
	/// </summary>
	private bool startingServices = false;
	
	/// <summary>
	/// For each service whose session is not open, this starts that service's coroutine and adds
	/// its session wait handler to one batch, then waits on the batch as a whole. Services that are
	/// already open are skipped, so a retry restarts only the missing ones.
	/// </summary>
	private IEnumerator _StartServices()
	{
		if(startingServices) 
		{
			yield break;
		}
		else 
		{
			startingServices = true;
		}
		
		RunningRoutines.Add("_StartServices");		
		
		// start FB, FBX, IAP
		BatchedRequest batch = new BatchedRequest(true);
				
		if(WSFacebook.SessionOpened == false)
		{
			batch.AddRequest("Facebook", WSFacebook.SessionWaitHandler);
			StartCoroutine(WSFacebook.StartServices(Unobfuscate.GetKey(WSUnobfuscate.KeyName.FB)));
		}
						
		if(WSFuse.SessionOpened == false)
		{
			batch.AddRequest("Fuse", WSFuse.SessionWaitHandler);
			// The backend is started with a different key when InstalledThroughAmazonStore reports
			// that installer.
			if (InstalledThroughAmazonStore()) {
				StartCoroutine(WSFuse.StartServices(Unobfuscate.GetKey(WSUnobfuscate.KeyName.FZ)));
			} else {
				StartCoroutine(WSFuse.StartServices(Unobfuscate.GetKey(WSUnobfuscate.KeyName.FA)));
			}
		}
		
		if(WSPurchase.SessionOpened == false)
		{
			batch.AddRequest("Purchase", WSPurchase.SessionWaitHandler);
			
			StartCoroutine(WSPurchase.StartServices(Unobfuscate.GetKey(WSUnobfuscate.KeyName.GP)));
		}

		if (WSAchievements.SessionOpened == false) {
			// Achievements is tracked by polling WSAchievements.ServicesState through an inline
			// handler.
			batch.AddRequest("Achievements", delegate(object x) {
				return WSAchievements.ServicesState;
			});
			StartCoroutine(WSAchievements.StartServices());
		}
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		// result stays COMP_FALSE unless the wait delivers a state. The batch counts as complete
		// only when every handler added to it does.
		yield return StartCoroutine(WaitForCompletion(batch.GetCompletionState, delegate(WebService.CompletionState x) { result = x; }, null, WaitInterval, 2f));
		
		startingServices = false;
		servicesStarted = (result == WebService.CompletionState.COMP_TRUE);
		
		// Push registration happens only after a fully successful services batch.
		if (servicesStarted) {
			WSFuse.RegisterForPushNotifications("YOUR_PUSH_SENDER_ID");
		}

		// The ad order is rebuilt even after a failure. Without the config key it falls back to
		// FUSE alone.
		PopulateAdServices();
		
		RemoveRoutine("_StartServices");
		
		// Reporting the result lets TaskCompleted either advance to SignIn or rerun this task.
		TaskCompleted("StartServices", result);
		startingServices = false;
	}	
	
	/// <summary>
	/// Called from OnDestroy; ends the Facebook, backend and achievements sessions.
	/// </summary>
	public void EndServices()
	{
		WSFacebook.EndServices();
		WSFuse.EndServices();
		WSAchievements.EndServices();
		
		Initialized = false;
	}
	
	/// <summary>
	/// Works in two stages: Facebook sign-in, waited on without a limit, then the Facebook profile
	/// fetch, waited on with a limit of 5. SignedIn is set only when the profile stage ends with
	/// COMP_TRUE. When Facebook is already signed in and the profile is already loaded, result
	/// keeps its initial COMP_TRUE and the task succeeds at once.
	/// </summary>
	private IEnumerator _SignIn()
	{
		RunningRoutines.Add("_SignIn");
		
		WebService.CompletionState result = CompletionState.COMP_TRUE;
		
		if(WSFacebook.SignedIn == false)
		{	
			StartCoroutine(WSFacebook.SignIn());
			result = CompletionState.COMP_FALSE;
			
			yield return StartCoroutine(WaitForCompletionIndefinitely(WSFacebook.SigninWaitHandler, delegate(WebService.CompletionState x) { result = x; }));
			
			if(result != WebService.CompletionState.COMP_TRUE)
			{
				RetryCount = StartupTasks.Find(x => x.Name == "SignIn").MaxRetries; //don't sit around retrying if it fails on the first attempt

				TaskCompleted("SignIn", result);
				RemoveRoutine("_SignIn");
				yield break;
			}
			
			// The analytics event is recorded only after an interactive sign-in that succeeded.
			Kochava.FireEvent("Facebook", "Sign In");			

			// Yielding 0 resumes on the next frame before permissions and the profile are touched.
			yield return 0;
		}
		
		WSFacebook.UpdatePermissions();
		
		// Set by WSFacebook's SignOutRequiredEvent during GetMe. The handler is removed after the
		// wait, so it cannot fire into a later attempt.
		bool signOutRequired = false;
		
		if(WSFacebook.GetMeWaitHandler(null) != WebService.CompletionState.COMP_TRUE)	
		{
			System.Action signOutRequiredCallback = delegate { signOutRequired = true; };
			
			WSFacebook.SignOutRequiredEvent += signOutRequiredCallback;
			
			StartCoroutine(WSFacebook.GetMe());
			result = CompletionState.COMP_FALSE;
			
			yield return StartCoroutine(WaitForCompletion(WSFacebook.GetMeWaitHandler, delegate(WebService.CompletionState x) { result = x; }, null, WaitInterval, 5f));
			
			WSFacebook.SignOutRequiredEvent -= signOutRequiredCallback;
		}
		
		if(result == WebService.CompletionState.COMP_TRUE)
		{
			SignedOut = false;
			SignedIn = true;
		}
		else if(signOutRequired == true)
		{
			WSFacebook.SignOut();
		}
		
		// Any result other than COMP_TRUE makes StartNextTask rerun SignIn until its MaxRetries is
		// used up.
		TaskCompleted("SignIn", result);
		
		RemoveRoutine("_SignIn");
	}
	
	/// <summary>
	/// With indefinite true, sign-out waits for all running work with no limit. Otherwise
	/// WaitForCompletion gets a limit of 20, and a timeout is reported as TIMEOUT with nothing
	/// cleared.
	/// </summary>
	public void SignOut(bool indefinite = false)
	{
		StartCoroutine(_SignOut(indefinite));
	}
	
	private IEnumerator _SignOut(bool indefinite = false)
	{		
		// While this is true, StartNextTask announces STOPPING_TASKS_DUE_TO_SIGN_OUT instead of
		// launching tasks.
		AttemptingSignOut = true;
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		
		if(indefinite == true)
		{
			yield return StartCoroutine(WaitForCompletionIndefinitely(RunningRoutinesWaitHandler, delegate(WebService.CompletionState x) { result = x; }));
		}
		else
		{
			yield return StartCoroutine(WaitForCompletion(RunningRoutinesWaitHandler, delegate(WebService.CompletionState x) { result= x; }, null, WaitInterval, 20f));
		}
		
		switch (result)
		{
		case WebService.CompletionState.COMP_TRUE:
			
			Kochava.FireEvent("Facebook", "Sign Out");			
			
			WSFacebook.SignOut();
			WSFuse.SignOut();
			
			SignedIn = false;
			SignedOut = true;
			
			friendsUpdated = WebService.CompletionState.COMP_FALSE;
			
			TaskIndex = 1; // start at SignIn next time
			// Resetting the count gives the next SignIn attempt its full MaxRetries.
			RetryCount = 0;
			
			// Dropping Me, Friends and every mailbox list removes the previous user's data.
			// friendsUpdated is reset above, so _GetUserData rebuilds the friend list.
			Me = null;
			Friends = null;
			
			MailBox.Inbox.Clear();
			MailBox.Outbox.Clear();
			MailBox.Trash.Clear();
			
			SignOutEvent(StatusCode.SUCCESS);
			break;
		case WebService.CompletionState.COMP_TIMEOUT:
			SignOutEvent(StatusCode.TIMEOUT);
			break;
		default:
			SignOutEvent(StatusCode.FAILURE);
			break;
		}
		
		AttemptingSignOut = false;
	}
	
	/// <summary>
	/// Runs in order: backend sign-in with the Facebook identity, building Me, the friend list
	/// (limit 2), then a parallel batch for Me's info, scores and image (limit 5). Only pieces not
	/// already COMP_TRUE are requested, so a retry fetches only what is missing. Save data is
	/// reconciled only after a complete success.
	/// </summary>
	private IEnumerator _GetUserData()
	{
		if(SignedIn == false) 
		{
			// Being signed out counts as a failure of this task, so StartNextTask retries it until
			// MaxRetries.
			TaskCompleted("GetUserData", WebService.CompletionState.COMP_FAIL);
			yield break;
		}
				
		RunningRoutines.Add("_GetUserData");
		
		WebService.CompletionState result = CompletionState.COMP_FALSE;
		
		BatchedRequest batch = new BatchedRequest(true);
				
		if(WSFuse.SignedIn == false)
		{			
			// The backend signs in with the Facebook user id, name and access token, so the
			// Facebook profile from _SignIn must already be loaded.
			string token = WSFacebook.GetAccessToken();			
			yield return StartCoroutine(WSFuse.SignIn(WSFacebook.Me.id, WSFacebook.Me.name, token));
			
			// A failed backend sign-in ends the attempt before PopulateMe, because Me is built
			// from WSFuse.Me.
			if(WSFuse.SignedIn == false)
			{
				TaskCompleted("GetUserData", WebService.CompletionState.COMP_FAIL);
				RemoveRoutine("_GetUserData");
				yield break;
			}
		}
		
		PopulateMe();		
		
		if(friendsUpdated != WebService.CompletionState.COMP_TRUE)
		{
			StartCoroutine(PopulateFriends());
			result = CompletionState.COMP_FALSE;
			yield return StartCoroutine(WaitForCompletion(FriendsWaitHandler, delegate(WebService.CompletionState x) { result = x; }, null, WaitInterval, 2f));
			
			if(result != WebService.CompletionState.COMP_TRUE)
			{
				TaskCompleted("GetUserData", result);
				RemoveRoutine("_GetUserData");
				yield break;
			}
		}
		
		batch = new BatchedRequest(true);
		
		if(Me.infoUpdated != WebService.CompletionState.COMP_TRUE) 
		{
			batch.AddRequest("App-GetMyInfo", InfoWaitHandler, Me);
			StartCoroutine(_GetInfo(Me));
		}
		
		if(Me.scoresUpdated != WebService.CompletionState.COMP_TRUE) 
		{
			batch.AddRequest("App-GetMyScores", ScoresWaitHandler, Me);
			StartCoroutine(GetScores(Me));
		}
				
		if(ImageWaitHandler(Me) != WebService.CompletionState.COMP_TRUE) 
		{
			batch.AddRequest("App-GetMyImage", ImageWaitHandler, Me);
			// Requests a 100 by 100 profile image for Me.
			StartCoroutine(GetImage(Me, 100, 100));
		}
		
		result = CompletionState.COMP_FALSE;
		yield return StartCoroutine(WaitForCompletion(batch.GetCompletionState, delegate(WebService.CompletionState x) { result = x; }, null, WaitInterval, 5f));
		
		if(result == WebService.CompletionState.COMP_TRUE)
		{
			// ReconcileSaveData needs both info and scores loaded, which a COMP_TRUE batch
			// guarantees here.
			ReconcileSaveData();
		}
		
		TaskCompleted("GetUserData", result);
		RemoveRoutine("_GetUserData");
	}
	
	/// <summary>
	/// Starts one score request for each friend whose scores are not yet COMP_TRUE. Batch keys
	/// carry the friend's index so that they are unique. The batch is waited on with a limit of 10,
	/// and friends already loaded are skipped, so a retry refetches only the failures.
	/// </summary>
	private IEnumerator _GetFriendData()
	{
		if(SignedIn == false) 
		{
			TaskCompleted("GetFriendData", WebService.CompletionState.COMP_FAIL);
			yield break;
		}
		
		RunningRoutines.Add("_GetFriendData");				
		
		BatchedRequest batch = new BatchedRequest(true);
		
		for(int i = 0; i < Friends.Count(); i++)
		{
			if(Friends[i].scoresUpdated != WebService.CompletionState.COMP_TRUE)
			{
				batch.AddRequest("App-GetFriendScores_" + i.ToString(), ScoresWaitHandler, Friends[i]);
				
				StartCoroutine(GetScores(Friends[i]));
			}
		}
		
		CompletionState result = CompletionState.COMP_FALSE;
		yield return StartCoroutine(WaitForCompletion(batch.GetCompletionState, delegate(WebService.CompletionState x) { result = x; }, null, WaitInterval, 10f));
		
		RemoveRoutine("_GetFriendData");
		TaskCompleted("GetFriendData", result);
	}
	
	/// <summary>
	/// The id must first be known to WSFacebook, and then a friend is matched by Facebook id. Null
	/// comes back for a null id, an id WSFacebook does not know, or a known user who is not in
	/// Friends.
	/// </summary>
	public WSAppUser GetKnownFriend(string friendId)
	{
		WSAppUser result = null;
		
		if(friendId != null) 
		{
			FacebookUser fbUser = WSFacebook.GetKnownUser(friendId);
			
			if(fbUser != null)
			{
				result = Friends.Find(fbu => fbu.FacebookId == fbUser.id);
			}
		}
		
		return result;
	}
	
	#endregion
	
	#region Users
		
	private void PopulateMe()
	{
		// Me wraps WSFuse.Me, so this must follow a successful backend sign-in.
		Me = new WSAppUser(WSFuse.Me);
	}
	
	/// <summary>
	/// Fetches from the backend, and from Facebook when signed in, only when forced or when the
	/// backend has not loaded friends yet. It then rebuilds Friends from WSFuse.Friends. A failed
	/// fetch leaves friendsUpdated at that failure and Friends unchanged.
	/// </summary>
	private IEnumerator PopulateFriends(bool forceRefresh = false)
	{
		if(SignedIn == false) 
		{
			friendsUpdated = WebService.CompletionState.COMP_FAIL;
			yield break;
		}
		
		RunningRoutines.Add("PopulateFriends");
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		// Publishing COMP_FALSE first makes FriendsWaitHandler report work in progress instead of
		// an older result.
		friendsUpdated = result;
		
		if(forceRefresh == true || WSFuse.FriendsKnown == false)
		{
			yield return StartCoroutine(WSFuse.GetFriends(delegate(WebService.CompletionState value) { result = value; }));
			
			if(result != WebService.CompletionState.COMP_TRUE)
			{	
				friendsUpdated = result;
				RemoveRoutine("PopulateFriends");
				yield break;
			}
			
			if(WSFacebook.SignedIn)
			{
				yield return StartCoroutine(WSFacebook.GetFriends(delegate(WebService.CompletionState value) { result = value; }));
				
				if(result != WebService.CompletionState.COMP_TRUE)
				{	
					friendsUpdated = result;
					RemoveRoutine("PopulateFriends");
					yield break;
				}
			}
		}
		
		int friendsCount = WSFuse.Friends.Count();
		
		// A new list is built each time, so callers that hold the old list do not see it change.
		Friends = new List<WSAppUser>();		
				
		for(int i = 0; i < friendsCount; i++)
		{
			// The entry whose fuseId matches the user's own is skipped, so Friends never includes
			// the user.
			if(WSFuse.Friends[i].Friend.fuseId == WSFuse.Me.Friend.fuseId) continue;
			
			Friends.Add(new WSAppUser(WSFuse.Friends[i]));
		}
		
		friendsUpdated = WebService.CompletionState.COMP_TRUE;
		RemoveRoutine("PopulateFriends");
	}
	
	public void DisplayMe()
	{
		if(Me != null)
		{
		}
	}
	
	public void DisplayFriends()
	{
		if(Friends == null) return;
	}
	
	/// <summary>
	/// Runs only when signed in with both info and scores loaded. A new online account with no
	/// scores, paired with a local profile still named "DefaultUser", gets the Facebook account
	/// attached before SetupOnGameStart ties the profile to Me.Id.
	/// </summary>
	public void ReconcileSaveData()
	{
		if(SignedIn == false) return;		
		if(Me.infoUpdated != WebService.CompletionState.COMP_TRUE) return;		
		if(Me.scoresUpdated != WebService.CompletionState.COMP_TRUE) return;
		
		if(Me.scores.Count == 0 && PlayerProfile.Inst.PlayerName == "DefaultUser")
		{
			PlayerProfile.Inst.AttachFacebookAccount();
		}
		
		PlayerProfile.Inst.SetupOnGameStart(Me.Id);
		
		if(PlayerProfile.Inst.CorruptData == false) // if corrupt, protect the player's data by not overwriting
		{
			ReconcileInfo();
			ReconcileScores();
		}
	}
	
	// sync local game data with the online game data
	public void ReconcileScores()
	{
		// Merges level by level. A higher online score overwrites the local one, and a different
		// online score is replaced by a positive local score that is then reposted. For example,
		// online 120 and local 90 make local 120; online 50 and local 80 set online to 80 and post
		// it; online 30 and local 0 make local 30.
		if(SignedIn == false) return;
		if(Me.infoUpdated != WebService.CompletionState.COMP_TRUE) return;
		if(Me.scoresUpdated != WebService.CompletionState.COMP_TRUE) return;
		
		bool postNewScores = false;
		
		// We're going to iterate over the actual dictionary we're updating, and so we will
		// need to store what we intend to update now, to be updated after the fact (if any) 
		Dictionary<string, int> scoresToUpdate = new Dictionary<string, int>();
		
		// patch old data when new game data is added:
		IEnumerable<KeyValuePair<string, int>> diff = Me.scores.Except(PlayerProfile.Inst.MyData.Scores.LevelScores);
		// Except yields the online pairs that do not appear locally with the same value. Levels
		// missing locally are therefore added before the loop below reads LevelScores, and levels
		// present with a different score also pass through AddNewLevel.
		foreach(KeyValuePair<string, int> result in diff) 
		{			
			PlayerProfile.Inst.AddNewLevel(result.Key);
		}
		
		foreach(string key in PlayerProfile.Inst.MyData.Scores.LevelScores.Keys) 
		{
			int online = Me.scores.GetScore(key);
			int local = PlayerProfile.Inst.MyData.Scores.LevelScores[key];
			
			if (online > local) {
				scoresToUpdate[key] = online;
			} else if (online != local && local > 0) { // corrupt local data
				Me.scores.SetScore(key, local);
				postNewScores = true;
			}
		}
		
		foreach(string key in scoresToUpdate.Keys) {
			PlayerProfile.Inst.MyData.Scores.LevelScores[key] = scoresToUpdate[key];
		}
		
		// gate data ... new Dictionary values C/O AppScores doesn't have a concrete set of 
		// score data tied to unlocked gates, so this is the only recorded data indicating that
		// a gate has been unlocked
		int localGateData = PlayerProfile.Inst.MyData.Scores.UnlockedGates.Count;		
		// The online "GATES" score holds a count of unlocked gates. For example, 2 gates locally
		// and 4 online unlock "GATE03" and "GATE04". With 1 online and 3 locally, online is set to
		// 3 and posted. A local count of 0 never overwrites online.
		int onlineGateData = Me.scores.GetScore("GATES");

		if (onlineGateData > localGateData) {
			for (int i = localGateData + 1; i <= onlineGateData; i++) {
				PlayerProfile.Inst.SetGateUnlocked("GATE" + i.ToString().PadLeft(2, '0'));
			}
		} else if (onlineGateData != localGateData && localGateData > 0) {
			Me.scores.SetScore("GATES", localGateData);
			postNewScores = true;
		}

		//  store to Fuse if there is new score data to post
		if(postNewScores == true)
		{
			StartCoroutine(_PostScores());
		}
	}
	
	/// <summary>
	/// Makes sure the DATA_VERSION and PAYING_USER keys exist online and merges the paying flag as
	/// an OR: a local paying user sets online 1, and online 1 sets the local flag. Any online
	/// change is posted through _PostInfo.
	/// </summary>
	public void ReconcileInfo()
	{
		if(SignedIn == false) return;
		if(Me.infoUpdated != WebService.CompletionState.COMP_TRUE) return;				
		
		bool postNewInfo = false;
			
		// check DATA_VERSION
		if(Me.info.ContainsKey("DATA_VERSION") == false) // add version number if missing
		{
			Me.info.Add("DATA_VERSION", WSAppUser.dataVersion);
			postNewInfo = true;
		}		
		
		bool localPayingUserData = PlayerProfile.Inst.MyData.Player.payingUser;
		if(Me.info.ContainsKey("PAYING_USER") == false)
		{
			Me.info.Add("PAYING_USER", 0);
			postNewInfo = true;
		}
		if(localPayingUserData == true && Me.info["PAYING_USER"] != 1)
		{
			Me.info["PAYING_USER"] = 1;
			postNewInfo = true;
		}
		else if(Me.info["PAYING_USER"] == 1)
		{
			PlayerProfile.Inst.MyData.Player.payingUser = true;
		}		
		
		// store to Fuse if there is new info data to post
		if(postNewInfo == true)
		{
			StartCoroutine(_PostInfo());
		}
	}
	
	// Reset the player's online scores and post them to the server
	public void ResetProfile()
	{
		// Zeroes every online score and posts the result. The keys are copied to a list first, so
		// SetScore never changes the collection being enumerated.
		if(SignedIn == false || Me == null)
		{
			ResetProfileEvent(StatusCode.NOT_SIGNED_IN);			
			return;
		}
		
		List<string> keyCopy = Me.scores.Keys.ToList();
		foreach(string key in keyCopy)
		{
			Me.scores.SetScore(key, 0);		
		}
		
		// ResetProfileCallback removes this subscription once a status no greater than SUCCESS
		// arrives.
		PostScoresEvent += ResetProfileCallback;
		StartCoroutine(_PostScores());
	}
	
	private void ResetProfileCallback(StatusCode status)
	{
		// Every status from the pending post is relayed, including the intermediate ones above
		// SUCCESS that keep the subscription in place.
		ResetProfileEvent(status);
		
		if(status > StatusCode.SUCCESS) return; //Still waiting
		PostScoresEvent -= ResetProfileCallback;
	}
	
	// Add score to current user's high score, and then posts to Fuse:
	public void UpdateScore(string levelName, int newScore, bool forceUpdate = false)
	{
		// Raises a stored score only; forceUpdate allows lowering it. For example, with a stored
		// 100, a new score of 80 does nothing, but with forceUpdate 80 is stored and posted. Calls
		// made while signed out are ignored.
		if(SignedIn == false) return;
		if(Me == null) return;
				
		if(Me.scores.GetScore(levelName) < newScore || forceUpdate)
		{
			Me.scores.SetScore(levelName, newScore);				
			StartCoroutine(_PostScores());
		}
	}	
	
	public void PostScores()
	{
		StartCoroutine(_PostScores());
	}
	
	/// <summary>
	/// Stores Me.scores as JSON under the "scores" label, which GetScores reads back. The result
	/// becomes a PostScoresEvent status and is then passed to the optional state callback.
	/// </summary>
	private IEnumerator _PostScores(System.Action<WebService.CompletionState> state = null)
	{
		if(SignedIn == false) 
		{
			PostScoresEvent(StatusCode.NOT_SIGNED_IN);			
			yield break;
		}
		
		RunningRoutines.Add("_PostScores");
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		
		Hashtable data = new Hashtable();
		string json = JsonMapper.ToJson(Me.scores);
		data.Add("scores", json);
		
		yield return StartCoroutine(WSFuse.SetGameData(data: data, state: delegate(WebService.CompletionState value) { result = value; }));
		
		switch (result)
		{
		case WebService.CompletionState.COMP_TRUE:
			PostScoresEvent(StatusCode.SUCCESS);
			break;
		case WebService.CompletionState.COMP_TIMEOUT:
			PostScoresEvent(StatusCode.TIMEOUT);
			break;
		default:
			PostScoresEvent(StatusCode.FAILURE);
			break;
		}
		
		if (state != null) {
			state(result);
		}
		
		RemoveRoutine("_PostScores");
	}
	
	/// <summary>
	/// Sets user.scoresUpdated to COMP_FALSE during the request and to the result afterwards. An
	/// empty stored string yields an empty AppScoreSet. A response without the label keeps the old
	/// scores but still sets the flag.
	/// </summary>
	public IEnumerator GetScores(WSAppUser user, System.Action<WebService.CompletionState> state = null)
	{
		if(SignedIn == false) 
		{
			user.scoresUpdated = WebService.CompletionState.COMP_FAIL;
			if(state != null) state(WebService.CompletionState.COMP_FAIL);
			yield break;
		}
		
		RunningRoutines.Add("GetScores");
		
		Hashtable data = null;
		string label = "scores";
		string[] labelList = new string[]{label};
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		user.scoresUpdated = result;
		
		yield return StartCoroutine(WSFuse.GetGameData(user, delegate(Hashtable value) { data = value; }, labelList, state: delegate(WebService.CompletionState value) { result = value; }));
		
		user.scoresUpdated = result;
		if(result == WebService.CompletionState.COMP_TRUE && data.ContainsKey(label)) // WebService caller handles result state
		{
			string json = data[label] as string;
			user.scores = json.Length > 0 ? JsonMapper.ToObject<AppScoreSet>(data[label] as string) : new AppScoreSet();
		}
		
		if(state != null) state(result);
		
		RemoveRoutine("GetScores");
	}	
	
	public void PostInfo()
	{
		StartCoroutine(_PostInfo());
	}
	
	/// <summary>
	/// Stores Me.info as JSON under the "info" label, which _GetInfo reads back. Only the optional
	/// state callback reports the outcome, because no event is raised.
	/// </summary>
	private IEnumerator _PostInfo(System.Action<WebService.CompletionState> state = null)
	{		
		RunningRoutines.Add("_PostInfo");
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		
		Hashtable data = new Hashtable();
		string json = JsonMapper.ToJson(Me.info);
		data.Add("info", json);
		
		yield return StartCoroutine(WSFuse.SetGameData(data: data, state: delegate(WebService.CompletionState value) { result = value; }));

		if (state != null) {
			state(result);
		}
		
		RemoveRoutine("_PostInfo");
	}
	
	public void GetInfo(WSAppUser user)
	{
		StartCoroutine(_GetInfo(user));
	}
	
	/// <summary>
	/// Follows the GetScores pattern, but decodes the label into a Dictionary&lt;string, int&gt;
	/// and sets user.infoUpdated. The state callback runs before infoUpdated and info are assigned.
	/// </summary>
	private IEnumerator _GetInfo(WSAppUser user, System.Action<WebService.CompletionState> state = null)
	{				
		RunningRoutines.Add("_GetInfo");
		
		Hashtable data = null;
		string label = "info";
		string[] labelList = new string[]{label};
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		user.infoUpdated = WebService.CompletionState.COMP_FALSE;
		
		yield return StartCoroutine(WSFuse.GetGameData(user, delegate(Hashtable value) { data = value; }, labelList, state: delegate(WebService.CompletionState value) { result = value; }));

		if(state != null) {
			state(result);
		}
		
		user.infoUpdated = result;
		if(result == WebService.CompletionState.COMP_TRUE && data.ContainsKey(label)) // WebService caller handles result state
		{
			string json = data[label] as string;
			user.info = json.Length > 0 ? JsonMapper.ToObject<Dictionary<string, int>>(data[label] as string) : new Dictionary<string, int>();
		}
		
		RemoveRoutine("_GetInfo");
	}

	/// <summary>
	/// Combines friends that have a positive online score for the level with the user's own local
	/// profile score, leaving out zero scores. The comparer takes y against x, so the sort is
	/// descending; for example, 40, 90, 70 become 90, 70, 40.
	/// </summary>
	public List<FriendLeaderData> GetLeaderboardData(string levelName) {
		List<FriendLeaderData> fld = new List<FriendLeaderData>();
		List<WSAppUser> friends = Friends;
		
		if(friends != null && friends.Count > 0) {
			for(int i = 0; i < friends.Count; i++) {
				int friendScore = friends[i].scores.GetScore(levelName);
				
				if(friendScore > 0) {
					fld.Add(new FriendLeaderData(friends[i], friendScore));
				}
			}
		}
		
		int myScore = PlayerProfile.Inst.GetLevelScore(levelName);
		
		if(myScore > 0) {
			fld.Add(new FriendLeaderData(Me, myScore));
		}
		
		fld.Sort(delegate(FriendLeaderData x, FriendLeaderData y) { return y.Score.CompareTo(x.Score); });
		
		return fld;
	}
	
	#endregion
	
	#region Services
	
	public void GetServerTime(bool forceUpdate = false)
	{
		StartCoroutine(_GetServerTime(forceUpdate));
	}
	
	/// <summary>
	/// Fetches at most once per 5 minutes of estimated server time unless forced. For example,
	/// after an update at 12:00, a call at 12:03 is answered from the estimate and a call at 12:05
	/// fetches. The stamp is set before the request, so a second call during the fetch takes the
	/// cached branch.
	/// </summary>
	private IEnumerator _GetServerTime(bool forceUpdate = false)
	{
		int minutesUntilRefresh = 5;
		DateTime serverTime = DateTime.UtcNow.Add(WSFuse.serverTimeDiscrepency);
		if(forceUpdate == true || serverTime >= serverTimeLastUpdated.AddMinutes(minutesUntilRefresh))
		{			
			serverTimeLastUpdated = DateTime.UtcNow.Add(WSFuse.serverTimeDiscrepency);
			
			WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;			
			StatusCode status = StatusCode.FAILURE;
			
			yield return StartCoroutine(WSFuse.TimeFromServer(delegate(WebService.CompletionState x) { result = x; }));
			
			if(result == WebService.CompletionState.COMP_TRUE)
			{	
				status = StatusCode.SUCCESS;
			}	
			
			serverTimeLastUpdated = DateTime.UtcNow.Add(WSFuse.serverTimeDiscrepency);
			
			// The reported time is the estimate taken after TimeFromServer has run, using the
			// discrepancy WSFuse holds at that point.
			ServerTimeUpdatedEvent(serverTimeLastUpdated, status);
		}		
		else
		{
			// The cached branch reports UtcNow plus the stored discrepancy, together with the
			// status of the last real fetch.
			ServerTimeUpdatedEvent(serverTime, GetLastStatus("ServerTimeUpdatedEvent"));
		}
	}	
	
	public delegate void LoadedImageDelegate(string friendId, Texture2D image);
	
	public void GetFriendImage(string friendId, LoadedImageDelegate loadedCallback, int width = 100, int height = 100)
	{
		StartCoroutine(_GetFriendImage(friendId, loadedCallback, width, height));
	}
	
	/// <summary>
	/// Resolves the id to Me or a friend and fetches the image only when it is not already loaded.
	/// The callback is invoked once on every path, with a null image on the early exits.
	/// </summary>
	private IEnumerator _GetFriendImage(string friendId, LoadedImageDelegate loadedCallback, int width = 100, int height = 100)
	{
		if(SignedIn == false)
		{
			loadedCallback(friendId, null);
			yield break;
		}
		
		RunningRoutines.Add("_GetFriendImage");
		
		if(Friends == null)
		{
			loadedCallback(friendId, null);
			RemoveRoutine("_GetFriendImage");
			yield break;
		}
		
		WSAppUser user = Me.Id == friendId ? Me : Friends.FirstOrDefault(item => item.Id == friendId);
		
		if(user == null) 
		{
			loadedCallback(friendId, null);
			RemoveRoutine("_GetFriendImage");
			yield break;
		}
		
		if(user.imageUpdated != WebService.CompletionState.COMP_TRUE)
		{
			yield return StartCoroutine(GetImage(user, width, height));
		}
		
		loadedCallback(friendId, user.image);	
		RemoveRoutine("_GetFriendImage");
	}
	
	/// <summary>
	/// Reports COMP_FALSE and leaves imageUpdated unchanged when Facebook is not signed in. Reports
	/// COMP_FAIL, with imageUpdated left at COMP_FALSE, for a user WSFacebook does not know.
	/// Otherwise the profile image is copied into user.image on success.
	/// </summary>
	public IEnumerator GetImage(WSAppUser user, int width = 0, int height = 0, System.Action<WebService.CompletionState> state = null)
	{
		RunningRoutines.Add("GetImage");
		
		if(WSFacebook.SignedIn == false)
		{
			if(state != null) state(WebService.CompletionState.COMP_FALSE);
			
			RemoveRoutine("GetImage");
			
			yield break;
		}
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		user.imageUpdated = result;
		
		FacebookUser fbUser = WSFacebook.GetKnownUser(user.Friend.accountId);
		
		if(fbUser == null)
		{
			if(state != null) state(WebService.CompletionState.COMP_FAIL);
			
			RemoveRoutine("GetImage");
			
			yield break;
		}
		
		yield return StartCoroutine(WSFacebook.GetProfileImage(fbUser, width, height, delegate(WebService.CompletionState value) { result = value; }));
		
		user.imageUpdated = result;
		if(result == WebService.CompletionState.COMP_TRUE)
		{
			user.image = fbUser.profileImage;
		}
		
		if(state != null) state(result);
		
		RemoveRoutine("GetImage");
	}	
	
	public void PostLinkAndImage(string message, string link, string linkName, string linkToImage, string caption)
	{
		StartCoroutine(_PostLinkAndImage(message, link, linkName, linkToImage, caption));
	}
	
	/// <summary>
	/// Requests the publish_actions permission first if it is missing, then posts. Each wait has a
	/// limit of 2, and a timeout and a failure map to different FacebookPostEvent codes, both for
	/// the permission stage and for the post itself.
	/// </summary>
	private IEnumerator _PostLinkAndImage(string message, string link, string linkName, string linkToImage, string caption)
	{
		if(SignedIn == false)
		{
			FacebookPostEvent(StatusCode.NOT_SIGNED_IN);
			yield break;
		}
		
		RunningRoutines.Add("_PostLinkAndImage");
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		
		if(WSFacebook.Permissions.Contains("publish_actions") == false)
		{
			string[] requestedPublishPermissions = new string[] { "publish_actions" };
			
			WSFacebook.SetRequestedPublishPermissions(requestedPublishPermissions);
			StartCoroutine(WSFacebook.ReauthorizeForPublishPermissions(FacebookSessionDefaultAudience.Friends));
			
			yield return StartCoroutine(WaitForCompletion(WSFacebook.ReauthorizeWaitHandler, delegate(WebService.CompletionState x) { result = x; }, null, WaitInterval, 2f));
			
			switch (result)
			{
			case WebService.CompletionState.COMP_TRUE:
				break;
			case WebService.CompletionState.COMP_TIMEOUT:
				FacebookPostEvent(StatusCode.REQUEST_PUBLISH_PERMISSIONS_TIMED_OUT);
				RemoveRoutine("_PostLinkAndImage");
				yield break;
			default:
				FacebookPostEvent(StatusCode.REQUEST_PUBLISH_PERMISSIONS_FAILED);
				RemoveRoutine("_PostLinkAndImage");
				yield break;
			}
		}
		
		result = WebService.CompletionState.COMP_FALSE;
		StartCoroutine(WSFacebook.PostLinkAndImage(message, link, linkName, linkToImage, caption));
		yield return StartCoroutine(WaitForCompletion(WSFacebook.PostMessageWaitHandler, delegate(WebService.CompletionState x) { result = x; }, null, WaitInterval, 2f));
		
		switch (result)
		{
		case WebService.CompletionState.COMP_TRUE:
			FacebookPostEvent(StatusCode.SUCCESS);
			break;
		case WebService.CompletionState.COMP_TIMEOUT:
			FacebookPostEvent(StatusCode.TIMEOUT);
			break;
		default:
			FacebookPostEvent(StatusCode.FAILURE);
			break;
		}
		
		RemoveRoutine("_PostLinkAndImage");
	}
	
	/// <summary>
	/// mailTo may be a WSAppUser, a friend id string or null. A resolved friend is addressed by
	/// Facebook id, and an unresolved string is used as given. The feed is queued on the "facebook"
	/// channel and sent, and the queued object is returned.
	/// </summary>
	public WSMail.Feed PostFeed(string message, string link, string linkName, string linkToImage, string caption, System.Object mailTo = null)
	{
		if(SignedIn == false) return null;
		
		string mailToAsString = mailTo as string;
		WSAppUser mailtoAsAppUser = mailTo as WSAppUser;
		if(mailtoAsAppUser == null)
		{
			mailtoAsAppUser = GetKnownFriend(mailTo as string);
		}
		
		if(mailtoAsAppUser != null)
		{
			mailToAsString = mailtoAsAppUser.FacebookId;
		}
		
		WSMail.Feed feedToSend = new WSMail.Feed();
		feedToSend.To = mailToAsString;
		feedToSend.Body = message;
		feedToSend.Subject = linkName;
		feedToSend.Link = link;
		feedToSend.Picture = linkToImage;
		feedToSend.Caption = caption;		
		
		MailBox.SendMessage("facebook", feedToSend);
		MailBox.Send(SendMailCallback);
		
		return feedToSend;
	}
	
	private void ReceiveMailCallback(List<WSMail.Message> messages, string error)
	{
		// The flag is cleared even on error, so the next ReceiveMail can start a receive.
		ReceivingMail = false;
		if(SignedIn == true && error == null && NewMailArrivedEvent != null)
		{
			NewMailArrivedEvent(messages.Count);
		}
	}
	
	private void SendMailCallback(WSMail.Message message, string error)
	{
	}
	
	public void ReceiveMail()
	{
		if(SignedIn == false) return;
		
		// A call made while a receive is pending is dropped, not queued.
		if(ReceivingMail == false)
		{
			ReceivingMail = true;
			MailBox.Receive(ReceiveMailCallback);
		}
	}
	
	#region Send and Receive Gifts
	
	public bool HasGiftBeenSent(WSAppUser mailto)
	{
		if(SignedIn == false) return false;
		
		return GiftsSent.Contains(mailto);				
	}
	
	/// <summary>
	/// Allows one gift per recipient during this object's lifetime. The recipient is marked before
	/// sending, whatever the outcome. The body carries the sender's Facebook id, which
	/// ReceiveAllMail uses as the gift's sender. Returns null when signed out or already gifted.
	/// </summary>
	public WSMail.Gift SendGift(WSAppUser mailto, MailItem giftId, int giftQuantity = 1)
	{
		if(SignedIn == false) return null;
		
		if(HasGiftBeenSent(mailto))
		{
			return null;
		}
		
		GiftsSent.Add(mailto);
		
		WSMail.Gift giftToSend = new WSMail.Gift();
		giftToSend.To = mailto.Id;
		giftToSend.Body = Me.FacebookId;		
		giftToSend.GiftId = (int)giftId;
		giftToSend.GiftQuantity = giftQuantity;
		
		MailBox.SendMessage("fuse", giftToSend);
		MailBox.Send(SendMailCallback);
		
		return giftToSend;
	}
	
	/// <summary>
	/// Converts each inbox message into a WSAppMail and moves every message to trash, including
	/// invite requests, which are not returned. Walking from the last index keeps the indices of
	/// unvisited messages valid if MoveToTrash removes a message from Inbox.
	/// </summary>
	public List<WSAppMail> ReceiveAllMail()
	{
		if(SignedIn == false) return null;
		
		List<WSAppMail> wsAppMail = new List<WSAppMail>();
		
		for(int i = MailBox.Inbox.Count - 1; i >= 0; i--)
		{
			WSAppMail appMail;
			
			WSMail.Message msg = MailBox.Inbox[i];
			WSMail.Gift gift = msg as WSMail.Gift;
			WSMail.Request request = msg as WSMail.Request;
			
			if(gift != null)
			{
				appMail = new WSAppMail(gift.Body, (MailItem)gift.GiftId, gift.Timestamp);
			}
			else if(request != null)
			{
				int requestItem;
				// Request Data holds the MailItem number written by SendRequest; for example, Data
				// "3" becomes MailItem value 3. Unparsable Data is treated as an invite, so that
				// request is dropped.
				if(int.TryParse(request.Data, out requestItem) == false) requestItem = (int)MailItem.InviteRequest;

				appMail = new WSAppMail(request.Sender, (MailItem)requestItem, request.Timestamp);
				
			}
			else
			{
				appMail = new WSAppMail(msg.Sender, MailItem.None, msg.Timestamp);
			}
			
			if(appMail.Item != MailItem.InviteRequest) // filter out invite requests
			{
				wsAppMail.Add(appMail);
			}
			
			MailBox.MoveToTrash(msg);
		}

		return wsAppMail;
	}

	/// <summary>
	/// Counts the same messages ReceiveAllMail would return: every non-request, plus requests whose
	/// Data parses to an item other than InviteRequest.
	/// </summary>
	public int GetMessageCount()
	{
		if(SignedIn == false) return 0;
		
		int count = 0;
		
		foreach(WSMail.Message msg in MailBox.Inbox)
		{
			WSMail.Request request = msg as WSMail.Request;
			int requestItem;
			
			if(request == null || (int.TryParse(request.Data, out requestItem) && requestItem != (int)MailItem.InviteRequest)) // filter out invite requests
			{
				count++;
			}
		}

		return count;
	}

	//Sends a request to mailto (null for all) with no dailog, applicable to all friends
	public WSMail.Request SendRequest(string title, string message, MailItem requestId, string mailto = null)
	{
		if(SignedIn == false) return null;
		
		WSMail.Request requestToSend = new WSMail.Request();
		requestToSend.To = mailto;
		requestToSend.Subject = title;
		requestToSend.Body = message;
		// Stores the MailItem as its integer text, which ReceiveAllMail and GetMessageCount parse
		// back.
		requestToSend.Data = Convert.ToString((int)requestId);
		requestToSend.Frictionless = true;
		
		MailBox.SendMessage("facebook", requestToSend);
		MailBox.Send(SendMailCallback);
		
		return requestToSend;
	}
	
	#endregion
	
	#endregion
	
	#region IAP
	
	/// <summary>
	/// Product ids of owned non-consumable skus. Only AddProductToDurableInventory adds to this
	/// list, and nothing removes from it.
	/// </summary>
	private List<string> durableInventory = new List<string>();
	/// <summary>
	/// Dirty flag read and cleared by UpdateDurableInventory.
	/// </summary>
	private bool durableInventoryChanged;
	/// <summary>
	/// True during a bulk restore, so RestoreSkuEvent only marks products and defers publishing.
	/// </summary>
	private bool restoringPurchases;
	/// <summary>
	/// Per product id, whether the last purchase outcome was good. It is loaded from PlayerPrefs on
	/// demand.
	/// </summary>
	private Dictionary<string, bool> TransactionState;
	
	/// <summary>
	/// Finds the shared catalogue entry and overrides its Quantity from the remote config key
	/// "iap_" plus PurchaseName plus "_qty" when that value parses as an int. For example, "5" sets
	/// Quantity to 5 and "abc" leaves it unchanged. Returns null for an unknown id.
	/// </summary>
	public WSAppSku GetSkuByProductId(string productId)
	{
		WSAppSku sku = SkuList.FirstOrDefault(x => x.ProductId == productId);
		
		int data;
		if(sku != null &&
			WSFuse.GameConfig != null && 
			WSFuse.GameConfig.Keys.Contains("iap_" + sku.PurchaseName + "_qty") &&
			int.TryParse(WSFuse.GameConfig["iap_" + sku.PurchaseName + "_qty"], out data))
		{
			sku.Quantity = data;
		}
		
		return sku;
	}
	
	/// <summary>
	/// Applies the same Quantity override as GetSkuByProductId, but finds the entry by
	/// PurchaseName.
	/// </summary>
	public WSAppSku GetSkuByPurchaseName(string purchaseName)
	{
		WSAppSku sku = SkuList.FirstOrDefault(x => x.PurchaseName == purchaseName);

		int data;
		if(sku != null &&
			WSFuse.GameConfig != null && 
			WSFuse.GameConfig.Keys.Contains("iap_" + sku.PurchaseName + "_qty") &&
			int.TryParse(WSFuse.GameConfig["iap_" + sku.PurchaseName + "_qty"], out data))
		{
			sku.Quantity = data;
		}
		
		return sku;		
	}
	
	public void UpdateSku(WSAppSku[] skus, bool forceUpdate = false)
	{
		StartCoroutine(_UpdateSku(skus, forceUpdate));
	}
	
	/// <summary>
	/// Reports ERROR_NULL_SKU once for a null or empty array or any null entry. Before the first
	/// successful update it refreshes the whole catalogue. After that it refreshes only skus
	/// updated more than 2 minutes ago, or all of them when forced. If nothing is stale, each sku
	/// gets SUCCESS without a store call.
	/// </summary>
	private IEnumerator _UpdateSku(WSAppSku[] skus, bool forceUpdate = false)
	{
		if(skus == null || skus.Any() == false)
		{
			UpdateSkuEvent(null, StatusCode.ERROR_NULL_SKU);
			yield break;
		}
		
		foreach(WSAppSku sku in skus)
		{
			if(sku == null)
			{
				UpdateSkuEvent(null, StatusCode.ERROR_NULL_SKU);
				yield break;
			}
		}
		
		List<string> productIds = new List<string>();
		
		if(WSAppSku.InitialUpdateCompleted)
		{
			foreach(WSAppSku sku in skus)
			{
				// Updated is stamped by InventoryUpdatedCallback. For example, a sku stamped 90
				// seconds ago is skipped, and one stamped 3 minutes ago is requested.
				TimeSpan timeSinceLastUpdate = new TimeSpan(DateTime.UtcNow.Ticks - sku.Updated.Ticks);
				if(forceUpdate == true || timeSinceLastUpdate.TotalMinutes > 2)
				{
					productIds.Add(sku.ProductId);
				}
			}
		}
		else
		{
			foreach(WSAppSku sku in SkuList)
			{
				productIds.Add(sku.ProductId);
			}
		}

		if(productIds.Any() == false)
		{
			foreach(WSAppSku sku in skus)
			{
				UpdateSkuEvent(sku, StatusCode.SUCCESS);
			}
			yield break;
		}
		
		RunningRoutines.Add("_UpdateSku");
		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		yield return StartCoroutine(WSPurchase.UpdateInventory(productIds.ToArray(), delegate(WebService.CompletionState x) { result = x; }));		
		
		if(result == WebService.CompletionState.COMP_TRUE)
		{
			WSAppSku.InitialUpdateCompleted = true;
			
			foreach(WSAppSku sku in skus)
			{
				WSSku iapSku = WSPurchase.Skus.FirstOrDefault(x => x.productId == sku.ProductId);
				
				// A sku the store did not return in WSPurchase.Skus is reported as not recognized,
				// even though the batch request succeeded.
				UpdateSkuEvent(sku, iapSku == null ? StatusCode.ERROR_PRODUCT_ID_NOT_RECOGNIZED : StatusCode.SUCCESS);
			}	
		} 
		else
		{	
			foreach(WSAppSku sku in skus)
			{
				UpdateSkuEvent(sku, StatusCode.ERROR_UPDATE_INVENTORY_FAILED);
			}
		}
		
		RemoveRoutine("_UpdateSku");
	}
	
	/// <summary>
	/// For each product the store just updated, copies the price and stamps Updated. A non-empty
	/// transaction id also marks the product owned, which applies only to durables. Changes are
	/// then published with the PLATFORM_STORE source.
	/// </summary>
	private void InventoryUpdatedCallback()
	{
		foreach(string prodId in WSPurchase.RecentlyUpdatedProducts)
		{
			WSAppSku sku = GetSkuByProductId(prodId);
			WSSku iapSku = WSPurchase.Skus.FirstOrDefault(x => x.productId == prodId);

			if(sku != null && iapSku != null)
			{
				if(!string.IsNullOrEmpty(iapSku.transactionId))
				{	
					sku.TransactionId = iapSku.transactionId;
					AddProductToDurableInventory(sku.ProductId);
				}
				
				sku.Price = iapSku.price;
				sku.Updated = DateTime.UtcNow;
			}
		}
		
		UpdateDurableInventory(WSApp.InventoryUpdateSource.PLATFORM_STORE);
	}

	/// <summary>
	/// Ignores unknown ids, consumables and ids already present. Otherwise it adds the id and sets
	/// the dirty flag.
	/// </summary>
	private void AddProductToDurableInventory(string pid)
	{
		WSAppSku sku = GetSkuByProductId(pid);
		
		if(sku != null && !sku.Consumable && !durableInventory.Contains(pid))
		{
			durableInventory.Add(pid);
			durableInventoryChanged = true;
		}
	}

	// update our public-facing list of durable skus that users
	// own per their local save profile or the platform store's records
	private void UpdateDurableInventory(InventoryUpdateSource source)
	{
		// Does nothing unless something was added since the last call. Sources other than
		// LOCAL_SAVE write back through ReconcileLocalDurableInventory, which calls in again with
		// LOCAL_SAVE and so ends the loop.
		if(durableInventoryChanged == false) return;
		
		durableInventoryChanged = false;
		
		// only update the list of skus that we present to the world when necessary
		DurableInventorySkus.Clear();
		foreach(string iapID in durableInventory)
		{
			// The lookup cannot return null here, because only known product ids ever enter
			// durableInventory.
			DurableInventorySkus.Add(GetSkuByProductId(iapID));
		}
		
		if(DurableInventoryUpdatedEvent != null)
		{
			DurableInventoryUpdatedEvent(source);
		}
		
		// if anything changes outside of a save reconciliation, reconcile durable inventory immediately
		if(source != WSApp.InventoryUpdateSource.LOCAL_SAVE)
		{
			ReconcileLocalDurableInventory();	
		}
	}

	/// <summary>
	/// Collects the non-consumable product ids from the catalogue. If there are none, success is
	/// reported without contacting the store.
	/// </summary>
	public void RestoreDurableInventory()
	{
		// if there are no durable skus, then skip the process and return success
		List<string> productIds = new List<string>();		
		foreach(WSAppSku sku in SkuList)
		{
			if(sku.Consumable) continue;
			
			productIds.Add(sku.ProductId);	
		}

		if(productIds.Any() == false)
		{
			RestoreDurableInventoryEvent(StatusCode.SUCCESS);
			return;
		}
		
		StartCoroutine(_RestoreDurableInventory(productIds.ToArray()));
	}
	
	private IEnumerator _RestoreDurableInventory(string[] skus)
	{
		RunningRoutines.Add("_RestoreDurableInventory");
		
		restoringPurchases = true;
				
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		yield return StartCoroutine(WSPurchase.RestoreTransactions(skus, delegate(WebService.CompletionState x) { result = x; }));
		
		// Cleared before the update below, so that restore callbacks arriving later are published
		// one by one.
		restoringPurchases = false;
		
		// RestoreSkuEvent should take care of adding products to the durable inventory
		// however, we do it again here to make sure that there are no missed skus
		UpdateDurableInventory(WSApp.InventoryUpdateSource.PLATFORM_STORE);
		
		// Only COMP_TRUE counts as success; a timeout is reported as FAILURE.
		switch (result)
		{
		case WebService.CompletionState.COMP_TRUE:
			RestoreDurableInventoryEvent(StatusCode.SUCCESS);
			break;
		default:
			RestoreDurableInventoryEvent(StatusCode.FAILURE);
			break;
		}
		
		RemoveRoutine("_RestoreDurableInventory");
	}
	
	/// <summary>
	/// During a bulk restore this only marks the product. Otherwise it publishes at once with
	/// PLATFORM_STORE_INDIVIDUAL_ASYNC.
	/// </summary>
	private void RestoreSkuEvent(string pid)
	{
		AddProductToDurableInventory(pid);
		
		if(restoringPurchases == false)
		{
			UpdateDurableInventory(WSApp.InventoryUpdateSource.PLATFORM_STORE_INDIVIDUAL_ASYNC);	
		}	
	}
	
	// reconciles local save data with what the platform store claims we own. (you can't trust local data)
	private void ReconcileLocalDurableInventory()
	{
		// gather local durable inventory records		
		List<string> iapList = new List<string>();
		// The saved list is JSON product ids under "DurableInventory", and unparsable data counts
		// as empty. Ids owned in memory are merged in and written back only when new, then every
		// saved id is added to memory.
		if(PlayerPrefs.HasKey("DurableInventory"))
		{
			try
			{
				iapList = JsonMapper.ToObject<List<string>>(PlayerPrefs.GetString("DurableInventory"));
			}
			catch(JsonException)
			{}
		}
		
		// check our current durable inventory against the save data
		bool changes = false;
		foreach(string iapId in durableInventory)
		{
			if(iapList.Contains(iapId)) continue;
			
			iapList.Add(iapId);
			changes = true;
		}
		
		// if there are changes, save them to the local game profile
		if(changes)
		{
			PlayerPrefs.SetString("DurableInventory", JsonMapper.ToJson(iapList));
		}
		
		// update WSApps durable inventory		
		foreach(string iapId in iapList)
		{
			// Saved ids that are consumable or unknown are ignored by
			// AddProductToDurableInventory.
			AddProductToDurableInventory(iapId);
		}
		
		UpdateDurableInventory(InventoryUpdateSource.LOCAL_SAVE);
	}

	public void Purchase(WSAppSku sku)
	{
		StartCoroutine(_Purchase(sku));
	}
	
	/// <summary>
	/// Runs in this order: an optional wait since the last attempt, a forced sku refresh, a
	/// pre-consume for consumables, an ownership check for durables, the purchase, then recording
	/// the durable or consuming the item. One call can raise PurchaseEvent several times, with
	/// PRE_PURCHASE_SUCCEEDED and possibly a warning before the final status.
	/// </summary>
	private IEnumerator _Purchase(WSAppSku sku)
	{
		if (sku == null)
		{
			PurchaseEvent(sku, StatusCode.ERROR_NULL_SKU);
			yield break;
		}
		
		WebService.CompletionState result;
		
		RunningRoutines.Add("_Purchase");
		
		int retryDelay = 0;
		if(WSFuse.GameConfig != null && WSFuse.GameConfig.ContainsKey("iap_retry_delay"))
		{
			int.TryParse(WSFuse.GameConfig["iap_retry_delay"], out retryDelay);
		}
		// The delay comes from config "iap_retry_delay", clamped to 0 to 60. For example, a delay
		// of 10 with a last attempt 4 seconds ago waits 6 seconds, and 12 seconds ago gives a
		// negative value and no wait.
		retryDelay = Mathf.Clamp(retryDelay, 0, 60);
		TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - sku.LastPurchaseAttempt.Ticks);
		int seconds = Mathf.Min(retryDelay - ts.Seconds, retryDelay);
		if(seconds > 0)
		{
			yield return StartCoroutine(WaitRealUnsuspendedTime(seconds));
		}
		
		yield return StartCoroutine(_UpdateSku(new WSAppSku[]{sku}, true));
		// The recorded UpdateSkuEvent status is this sku's own, because only one sku was
		// refreshed.
		if(WasSuccessful("UpdateSkuEvent") == false)
		{
			AnalyticsMgr.Inst.IAPFailed(sku, PurchaseFailureReason.UPDATE_INVENTORY_FAILED);			
			PurchaseEvent(sku, StatusCode.ERROR_UPDATE_INVENTORY_FAILED);
			RemoveRoutine("_Purchase");
			yield break;
		}		
		
		bool itemNotOwnedResponse = false;
		
		// Consumables are consumed once before buying. An abort or an item-not-owned reply is
		// reported and the purchase still goes ahead. Any other failure ends the purchase.
		if(sku.Consumable)
		{
			bool aborted = false;
			
			Action Aborted = delegate { aborted = true; };
			// The item-not-owned flag is read again if the purchase is later cancelled.
			Action ItemNotOwnedResponse = delegate { itemNotOwnedResponse = true; };
			
			WSPurchase.ConsumeAborted += Aborted;
			WSPurchase.ConsumeFailedItemNotOwnedResponse += ItemNotOwnedResponse;
			
			result = WebService.CompletionState.COMP_FALSE;
			StartCoroutine(WSPurchase.Consume(sku.ProductId));
			yield return StartCoroutine(WaitForCompletionIndefinitely(WSPurchase.ConsumeWaitHandler, delegate(WebService.CompletionState x) { result = x; }));
			
			WSPurchase.ConsumeAborted -= Aborted;
			WSPurchase.ConsumeFailedItemNotOwnedResponse -= ItemNotOwnedResponse;			
			
			switch (result)
			{
			case WebService.CompletionState.COMP_TRUE:
				break;
			default:
				if(aborted)
				{
					PurchaseEvent(sku, StatusCode.PRE_CONSUME_ABORTED);
				}
				else if(itemNotOwnedResponse)
				{
					PurchaseEvent(sku, StatusCode.PRE_CONSUME_FAILED_ITEM_NOT_OWNED);
				}
				else
				{		
					AnalyticsMgr.Inst.IAPFailed(sku, PurchaseFailureReason.PRE_CONSUME_FAILED);		
					PurchaseEvent(sku, StatusCode.ERROR_PRE_CONSUME_FAILED);
					RemoveRoutine("_Purchase");
					yield break;
				}
				break;
			}
		}
		
		// A durable already in inventory is not bought again.
		if(sku.Consumable == false && durableInventory.Contains(sku.ProductId))
		{						
			PurchaseEvent(sku, StatusCode.ERROR_ITEM_ALREADY_OWNED);
			RemoveRoutine("_Purchase");
			yield break;
		}
		
		PurchaseEvent(sku, StatusCode.PRE_PURCHASE_SUCCEEDED);
		bool cancelled = false;
		
		Action PurchaseCancelled = delegate { cancelled = true; };
		WSPurchase.PurchaseCancelledEvent += PurchaseCancelled;
		
		result = WebService.CompletionState.COMP_FALSE;
		
		yield return StartCoroutine(WSPurchase.Purchase(sku.ProductId, false, delegate(WebService.CompletionState x) { result = x; }));
		
		WSPurchase.PurchaseCancelledEvent -= PurchaseCancelled;
		
		// The attempt is stamped whatever the outcome, and the retry delay at the top measures
		// from this stamp.
		sku.LastPurchaseAttempt = new DateTime(DateTime.UtcNow.Ticks);
		
		switch (result)
		{
		case WebService.CompletionState.COMP_TRUE:
			break;
		default:
			// A cancellation after an item-not-owned reply is logged as a bad transaction, new if
			// its id was unseen. It marks the product's state bad and tells listeners to award the
			// item anyway. A plain cancellation is treated as a real cancel only when the
			// product's state is good; otherwise it is also awarded.
			if(cancelled)
			{
				if(itemNotOwnedResponse)
				{
					if(RecordNewBadTransaction(sku))
					{
						AnalyticsMgr.Inst.IAPFailed(sku, PurchaseFailureReason.LOCALLY_UNIQUE_BAD_TRANSACTION);
					}
					else
					{
						AnalyticsMgr.Inst.IAPFailed(sku, PurchaseFailureReason.OLD_BAD_TRANSACTION);	
					}
					
					SetTransactionState(sku, false);
					
					PurchaseEvent(sku, StatusCode.FAILURE_OVERRIDE_AWARD_ITEM);
				}
				else
				{
					if(GetTransactionState(sku))
					{
						AnalyticsMgr.Inst.IAPFailed(sku, PurchaseFailureReason.CANCELLED);		
						PurchaseEvent(sku, StatusCode.ERROR_PURCHASE_CANCELLED);
					}
					else
					{
						AnalyticsMgr.Inst.IAPFailed(sku, PurchaseFailureReason.OLD_BAD_TRANSACTION);
						PurchaseEvent(sku, StatusCode.FAILURE_OVERRIDE_AWARD_ITEM);
					}
				}
			}
			else
			{
				AnalyticsMgr.Inst.IAPFailed(sku, PurchaseFailureReason.FAILURE);		
				PurchaseEvent(sku, StatusCode.FAILURE);
			}
			
			RemoveRoutine("_Purchase");
			yield break;
		}
		
		// A bought durable is recorded and published with the PURCHASE source, which also writes
		// it to save data.
		if(sku.Consumable == false)
		{
			AddProductToDurableInventory(sku.ProductId);
			UpdateDurableInventory(InventoryUpdateSource.PURCHASE);
		}

		
		// A consumable is consumed right after purchase. Failure here raises only a warning, and
		// SUCCESS still follows.
		if(sku.Consumable)
		{
			result = WebService.CompletionState.COMP_FALSE;
			StartCoroutine(WSPurchase.Consume(sku.ProductId));
			yield return StartCoroutine(WaitForCompletionIndefinitely(WSPurchase.ConsumeWaitHandler, delegate(WebService.CompletionState x) { result = x; }));
			
			switch (result)
			{
			case WebService.CompletionState.COMP_TRUE:
				break;
			default:
				PurchaseEvent(sku, StatusCode.WARNING_IMMEDIATE_CONSUME_FAILED);
				break;
			}
		}
		
		// A successful purchase puts the product's state back to good.
		if(!GetTransactionState(sku))
		{
			SetTransactionState(sku, true);
		}
		PurchaseEvent(sku, StatusCode.SUCCESS);
		RemoveRoutine("_Purchase");
	}
	
	/// <summary>
	/// Returns true only when the sku has a transaction id not yet recorded for its product. The id
	/// is then added to the JSON map of product id to transaction ids under "BadIAPTransactions".
	/// Unparsable saved data starts a new empty map.
	/// </summary>
	private bool RecordNewBadTransaction(WSAppSku sku)
	{
		if(string.IsNullOrEmpty(sku.TransactionId)) return false;
		
		string transactionId = sku.TransactionId;
		
		Dictionary<string, List<string>> DpidListDtransactionId;
		if(PlayerPrefs.HasKey("BadIAPTransactions"))
		{
			try
			{
				DpidListDtransactionId = JsonMapper.ToObject<Dictionary<string, List<string>>>(PlayerPrefs.GetString("BadIAPTransactions"));
			}
			catch(JsonException)
			{
				DpidListDtransactionId = new Dictionary<string, List<string>>();
			}
		}
		else
		{
			DpidListDtransactionId = new Dictionary<string, List<string>>();
		}
		
		if(!DpidListDtransactionId.ContainsKey(sku.ProductId))
		{
			DpidListDtransactionId.Add(sku.ProductId, new List<string>());
		}
		
		if(!DpidListDtransactionId[sku.ProductId].Contains(transactionId))
		{
			DpidListDtransactionId[sku.ProductId].Add(transactionId);
			PlayerPrefs.SetString("BadIAPTransactions", JsonMapper.ToJson(DpidListDtransactionId));
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Loads the TransactionState map from PlayerPrefs. A missing or unparsable value yields an
	/// empty map.
	/// </summary>
	private void UpdateTransactionStateDictionary()
	{
		if(PlayerPrefs.HasKey("TransactionState"))
		{
			try
			{
				TransactionState = JsonMapper.ToObject<Dictionary<string, bool>>(PlayerPrefs.GetString("TransactionState"));
			}
			catch(JsonException)
			{
				TransactionState = new Dictionary<string, bool>();
			}
		}
		else
		{
			TransactionState = new Dictionary<string, bool>();
		}
	}
	
	/// <summary>
	/// Loads the map only once, on first use. A product with no recorded state counts as good.
	/// </summary>
	private bool GetTransactionState(WSAppSku sku)
	{
		if(TransactionState == null)
		{
			UpdateTransactionStateDictionary();
		}
		
		if(!TransactionState.ContainsKey(sku.ProductId))
		{
			return true; //Assume things are good until you run into a failed purchase
		}
		else
		{
			return TransactionState[sku.ProductId];
		}
	}
	
	/// <summary>
	/// Reloads from PlayerPrefs before changing one entry, then saves the whole map as JSON.
	/// </summary>
	private void SetTransactionState(WSAppSku sku, bool goodState)
	{
		UpdateTransactionStateDictionary();
		
		if(!TransactionState.ContainsKey(sku.ProductId))
		{
			TransactionState.Add(sku.ProductId, goodState);
		}
		else
		{
			TransactionState[sku.ProductId] = goodState;
		}
		
		PlayerPrefs.SetString("TransactionState", JsonMapper.ToJson(TransactionState));
	}
	
	#endregion
	
	#region Ad Services		
	
	/// <summary>
	/// PopulateAdServices maps config tokens to these values.
	/// </summary>
	public enum AdService
	{
		FUSE,
		CHARTBOOST,
		SKIP
	}
	
	/// <summary>
	/// LOCAL_SAVE marks changes that came from save data, so UpdateDurableInventory does not write
	/// them back.
	/// </summary>
	public enum InventoryUpdateSource
	{
		LOCAL_SAVE,
		ONLINE_SAVE,
		PLATFORM_STORE,
		PLATFORM_STORE_INDIVIDUAL_ASYNC,
		PURCHASE
	}
	
	/// <summary>
	/// Reasons passed to AnalyticsMgr when a purchase fails.
	/// </summary>
	public enum PurchaseFailureReason
	{
		FAILURE,
		UPDATE_INVENTORY_FAILED,
		PRE_CONSUME_FAILED,
		CANCELLED,
		LOCALLY_UNIQUE_BAD_TRANSACTION,
		OLD_BAD_TRANSACTION
	}
	
	/// <summary>
	/// Queue of ad services: the head is the current one, IncrementAdService pops it, and the queue
	/// is rebuilt from config once it is empty.
	/// </summary>
	private List<AdService> adServiceOrder = new List<AdService>();
	/// <summary>
	/// Fallbacks left for the current ad, set to the number of configured services.
	/// </summary>
	private int maxAdServiceRetries;
	/// <summary>
	/// Passed unchanged to every WSChartboost.CacheAd call.
	/// </summary>
	private Dictionary<string, int> cacheChartboostAdParameter = new Dictionary<string, int>() { { "retry", 5 } };
	/// <summary>
	/// Time scale saved by PauseForAd and restored after the ad.
	/// </summary>
	private float lastTimeScale = 1f;
	private bool pausedForAd;
	/// <summary>
	/// False until the first ad, so that ad uses the head of the queue; every later ad advances the
	/// queue first.
	/// </summary>
	private bool incrementAdService;
	
	#endregion
	
	public void ShowAd(string adSpot, int occurrence)
	{
		// A failure is reported when the backend session is closed, because every setting below
		// comes from its GameConfig.
		if(WSFuse.SessionOpened == false)
		{
			ShowAdEvent(StatusCode.FAILURE);
			return;
		}
		
		// don't show ads on the first level
		string levelName = "";
		if(WSFuse.GameConfig.ContainsKey(FuseConfigKeys.AdStartOnStage))
		{
			// The config value names the first stage allowed to show ads; for example, "5" becomes
			// "LEVEL005". No ad is shown until that stage has a positive score.
			levelName = "LEVEL" + WSFuse.GameConfig[FuseConfigKeys.AdStartOnStage].PadLeft(3, '0');
		}
		if(PlayerProfile.Inst.GetLevelScore(levelName) <= 0)
		{
			ShowAdEvent(StatusCode.FAILURE);
			return;
		}
		
		if(WSFuse.GameConfig.ContainsKey(adSpot))
		{
			int occurrenceMod;
			if(int.TryParse(WSFuse.GameConfig[adSpot], out occurrenceMod))
			{
				// The config value for the spot is a modulus. With "3", occurrences 3, 6 and 9
				// show an ad and 4 does not. A value of 0 or less disables the spot.
				if(occurrenceMod > 0 && occurrence % occurrenceMod == 0)
				{	
					maxAdServiceRetries = 0;
					if(WSFuse.GameConfig.ContainsKey(FuseConfigKeys.AdServiceOrder))
					{
						string[] serviceOrder = WSFuse.GameConfig[FuseConfigKeys.AdServiceOrder].Split(',');						
						// One fallback is allowed per service listed in the config.
						maxAdServiceRetries = serviceOrder.Length;
					}
					
					// With an order of "fuse,cb", the first ad uses FUSE and the second pops it to
					// use CHARTBOOST. The third empties the queue, so GetAdService rebuilds it and
					// FUSE comes first again.
					if(incrementAdService)
					{
						IncrementAdService();
					}
					else
					{
						incrementAdService = true;
					}
					
					TryShowAd();
					return;
				}
			}
		}
		
		ShowAdEvent(StatusCode.FAILURE);
	}
	
	/// <summary>
	/// Starts the current service. SKIP raises AD_SKIPPED followed by SUCCESS. The Chartboost path
	/// subscribes a one-shot callback, and the Fuse path runs as a coroutine.
	/// </summary>
	private void TryShowAd()
	{
		AdService service = GetAdService();
		switch (service)
		{
		case AdService.SKIP:
			ShowAdEvent(StatusCode.AD_SKIPPED);
			ShowAdCallback(StatusCode.SUCCESS);
			break;
		case AdService.CHARTBOOST:
			WSChartboost.ShowAdEvent += ShowChartboostAdCallback;
			WSChartboost.ShowAd();
			break;
		default:
			StartCoroutine(ShowFuseAd());
			break;
		}

		// Ad occurrences reset on every attempt, including fallback retries. Analytics count only
		// real services.
		PlayerProfile.Inst.ResetAdOccurrences();
		if(service != AdService.SKIP)
		{
			AnalyticsMgr.Inst.AdsPerSession(service.ToString());
		}
	}
	
	/// <summary>
	/// Statuses below SUCCESS fall back to the next service while retries remain; after that the
	/// error is raised. Statuses above SUCCESS are ignored.
	/// </summary>
	private void ShowAdCallback(StatusCode status)
	{
		if(status == StatusCode.SUCCESS)
		{
			ShowAdEvent(StatusCode.SUCCESS);
		}
		else if(status < StatusCode.SUCCESS)
		{
			if(maxAdServiceRetries > 0)
			{
				IncrementAdService();
				maxAdServiceRetries--;
				
				TryShowAd();
			}
			else
			{
				ShowAdEvent(status);
			}
		}
	}

	/// <summary>
	/// The saved scale is restored only if this code paused it, and repeated pause or resume calls
	/// do nothing.
	/// </summary>
	private void PauseForAd(bool pause)
	{
		if(pause==true&&pausedForAd==false)
		{
			lastTimeScale = Time.timeScale;
			Time.timeScale = 0f;
			pausedForAd = true;
		}
		else if(pause==false&&pausedForAd==true)
		{
			Time.timeScale = lastTimeScale;
			pausedForAd = false;
		}
	}
	
	/// <summary>
	/// Tokens are trimmed and compared case-insensitively: "skip", then "cb" or "chartboost", and
	/// anything else means FUSE. For example, "Fuse, CB ,skip" becomes FUSE, CHARTBOOST, SKIP. A
	/// Chartboost ad is cached when that service is listed. Missing or null config yields FUSE
	/// alone.
	/// </summary>
	private void PopulateAdServices()
	{
		if(adServiceOrder == null) 
		{
			adServiceOrder = new List<AdService>();
		}
		else
		{
			adServiceOrder.Clear();
		}
		
		if(WSFuse.GameConfig != null && WSFuse.GameConfig.ContainsKey(FuseConfigKeys.AdServiceOrder))
		{
			string[] config = WSFuse.GameConfig[FuseConfigKeys.AdServiceOrder].Split(',');				
			bool cachChartboostAd = false;
			
			foreach(string conf in config)
			{
				switch(conf.ToLower().Trim())
				{
				case "skip":
					adServiceOrder.Add(AdService.SKIP);
					break;
				case "cb":
				case "chartboost":
					adServiceOrder.Add(AdService.CHARTBOOST);
					cachChartboostAd = true;
					break;
				default:
					adServiceOrder.Add(AdService.FUSE);
					break;
				}
			}
			
			if(cachChartboostAd)
			{
				WSChartboost.CacheAd(cacheChartboostAdParameter);
			}
		}
		
		if(adServiceOrder.Count == 0)
		{
			adServiceOrder.Add(AdService.FUSE);
		}
	}
	
	/// <summary>
	/// Rebuilds the queue when it is empty, so it never indexes an empty list after
	/// PopulateAdServices.
	/// </summary>
	private AdService GetAdService()
	{
		if(adServiceOrder == null || adServiceOrder.Count == 0)
		{
			PopulateAdServices();
		} 
		
		return adServiceOrder[0];
	}
	
	private void IncrementAdService()
	{
		// An empty queue is rebuilt instead of popped.
		if(adServiceOrder == null || adServiceOrder.Count == 0)
		{
			PopulateAdServices();
		}
		else
		{
			adServiceOrder.RemoveAt(0);
		}
	}
	
	/// <summary>
	/// Checks availability first and pauses time only when an ad is about to show. It waits for
	/// display without a limit and then reports SUCCESS, whatever the wait returned.
	/// </summary>
	private IEnumerator ShowFuseAd()
	{		
		WebService.CompletionState result = WebService.CompletionState.COMP_FALSE;
		yield return StartCoroutine(WSFuse.CheckAdAvailable(delegate(WebService.CompletionState x) { result = x; }));
		
		if(result != WebService.CompletionState.COMP_TRUE)
		{
			ShowAdCallback(StatusCode.ERROR_AD_UNAVAILABLE);
			yield break;
		}
		PauseForAd(true);
		
		result = WebService.CompletionState.COMP_FALSE;
		WSFuse.ShowAd();
		yield return StartCoroutine(WaitForCompletionIndefinitely(WSFuse.AdDisplayedWaitHandler, delegate(WebService.CompletionState x) { result = x; }));	
		
		PauseForAd(false);
		
		ShowAdCallback(StatusCode.SUCCESS);
	}
	
	private void ShowChartboostAdCallback(WebService.CompletionState state, string error)
	{
		// The subscription is one-shot, and another ad is cached after every attempt so the next
		// one is ready.
		WSChartboost.ShowAdEvent -= ShowChartboostAdCallback;
		WSChartboost.CacheAd(cacheChartboostAdParameter);
		
		switch (state)
		{
		case WebService.CompletionState.COMP_TRUE:
			ShowAdCallback(StatusCode.SUCCESS);
			break;
		default:
			// An error containing "NoAdFound" maps to ERROR_AD_UNAVAILABLE; other errors map to
			// FAILURE. Both lead ShowAdCallback to try the next service.
			if(error.Contains("NoAdFound"))
			{
				ShowAdCallback(StatusCode.ERROR_AD_UNAVAILABLE);
			}
			else
			{
				ShowAdCallback(StatusCode.FAILURE);
			}
			break;
		}
	}

	// Register an analytics event with Fuse
	public void BI(string message, System.Collections.Hashtable values)
	{
		// Analytics events are dropped while the backend session is closed.
		if(WSFuse.SessionOpened)
		{
			WSFuse.RegisterEvent(message, values);
		}
	}
	
	public void BI(string message, string paramName, string paramValue, System.Collections.Hashtable values)
	{
		if(WSFuse.SessionOpened)
		{
			WSFuse.RegisterEvent(message, paramName, paramValue, values);
		}
	}
	
	// total number of stars
	public void RegisterTotalStars(int stars)
	{
		WSFuse.RegisterCurrency(1, stars);
	}
	
	/// <summary>
	/// Only stage names starting with "LEVEL", in any case, are registered. The five prefix
	/// characters are stripped; for example, "LEVEL012" becomes 12. A non-numeric remainder is
	/// ignored.
	/// </summary>
	public void RegisterNewStageCompleted(string stage)
	{
		if(!stage.ToUpper().StartsWith("LEVEL"))
		{
			return;
		}
		
		int stageLvl;
		if(int.TryParse(stage.Remove(0,5), out stageLvl))
		{
			WSFuse.RegisterLevel(stageLvl);
		}
	}

	public string GetMessageOfDay(SystemLanguage language)
	{
		// Maps the language to a "mod_" config key, with English for any other language. Returns
		// null when the session is closed or the key is missing.
		if(WSFuse.SessionOpened)
		{
			string key;
			switch (language)
			{
				case SystemLanguage.English:
					key = "mod_en";
					break;
				case SystemLanguage.French:
					key = "mod_fr";
					break;
				case SystemLanguage.Italian:
					key = "mod_it";
					break;
				case SystemLanguage.German:
					key = "mod_de";
					break;
				case SystemLanguage.Spanish:
					key = "mod_es";
					break;
				case SystemLanguage.Portuguese:
					key = "mod_pt";
					break;
				default:
					key = "mod_en";
					break;
			}
			
			if(WSFuse.GameConfig.ContainsKey(key))
			{
				return WSFuse.GameConfig[key];
			}
		}

		return null;
	}

	/// <summary>
	/// These two relay the WSAchievements events to this class's public events when they have
	/// subscribers.
	/// </summary>
	private void setAchievementProgressSucceededEvent(string achievementId) {
		if(SetAchievementProgressSucceededEvent != null) {
			SetAchievementProgressSucceededEvent(achievementId);
		}
	}

	private void setAchievementProgressFailedEvent(string achievementId, string error) {
		if(SetAchievementProgressFailedEvent != null) {
			SetAchievementProgressFailedEvent(achievementId, error);
		}
	}

	public void SetAchievementProgress(string achievementId, float percentageComplete, bool showsCompletionNotification = true) {
		WSAchievements.SetAchievementProgress(achievementId, percentageComplete, showsCompletionNotification);
	}

	public void ShowAchievements() {
		WSAchievements.ShowAchievements();
	}

	public void DisplayFuseNotifications() {
		WSFuse.DisplayNotifications();
	}

	public void AndroidNotificationReceived(string extraData) {
	}

	// local notifications
	public void ClearNotifications() {
		EtceteraAndroid.cancelAllNotifications();
	}
	
	public void ClearBadgeNotification(int badgeNum = -1) {
	}

	/// <summary>
	/// seconds is a delay from now. A negative value returns 0 without scheduling. The badge number
	/// travels in the extra data as "badge=N".
	/// </summary>
	public int SendLocalNotification(string title, string message, int seconds, int id = 0, int badgeNumber = 1) {
		if(seconds >= 0) {
			return EtceteraAndroid.scheduleNotification((long)seconds, title, message, title, "badge=" + badgeNumber);
		}
		return 0;
	}

	public int SendLocalNotification(string title, string message, DateTime when, int id = 0, int badgeNumber = 1) {
		// Converts the target time to seconds from local now; for example, a time 90 seconds ahead
		// gives 90. A past time gives a negative value, so nothing is scheduled.
		return SendLocalNotification(title, message, (int)(when - DateTime.Now).TotalSeconds, id, badgeNumber);
	}

	public void CancelLocalNotification(int id) {
		EtceteraAndroid.cancelNotification(id);
		EtceteraAndroid.cancelNotification(100);
	}
	#region Startup tasks
	
	public delegate IEnumerator StartTaskFunc();
	
	/// <summary>
	/// Holds one startup step: the coroutine factory, its name, its last completion state, whether
	/// it is running, its retry limit and the code announced when it starts.
	/// </summary>
	public class StartupTask
	{		
		public StartTaskFunc Task;
		public string Name;
		public WebService.CompletionState State;
		public bool Running;
		public int MaxRetries;
		public StatusCode StartingCode;
		
		public StartupTask(string name, StartTaskFunc task, int maxRetries, StatusCode startingCode)
		{
			Name = name;
			Task = task;
			State = WebService.CompletionState.COMP_FALSE;
			StartingCode = startingCode;
			Running = false;
			
			MaxRetries = maxRetries;
		}
	}
	
	/// <summary>
	/// TaskIndex points at the current task, and RetryCount counts attempts at it since the last
	/// advance.
	/// </summary>
	private List<StartupTask> StartupTasks = new List<StartupTask>();
	private int TaskIndex;
	private int RetryCount;
	
	/// <summary>
	/// StartNextTask returns without running anything when the current task has this name. The
	/// initial value pauses before SignIn until ContinueStartupTasks clears it.
	/// </summary>
	private string StopAtTask = "SignIn";

	public void ContinueStartupTasks()
	{
		// Clearing the stop name and the retry count lets the current task run with its full
		// retries.
		StopAtTask = "";
		RetryCount = 0;
		StartNextTask();
	}
	
	/// <summary>
	/// For example, with SignIn allowing 5 retries, failures rerun it with RetryCount 1 to 4. After
	/// the fifth run fails, RetryCount is 5 and the negated code is reported. Success advances
	/// TaskIndex and resets RetryCount.
	/// </summary>
	private void StartNextTask(bool increment = false)
	{
		if(increment)
		{
			TaskIndex += 1;
			RetryCount = 0;
		}
		
		if(TaskIndex < StartupTasks.Count)
		{
			StartupTask task = StartupTasks[TaskIndex];

			if(task.Name == StopAtTask)
			{
				return;
			}
			
			if(AttemptingSignOut)
			{
				StartupTasksEvent(StatusCode.STOPPING_TASKS_DUE_TO_SIGN_OUT);				
				return;
			}
			
			if(RetryCount >= task.MaxRetries)
			{
				// The failure code is the negative of the task's starting code, for example
				// negated STARTING_SIGNIN for SignIn.
				StatusCode failureCode = (StatusCode)(-(int)task.StartingCode);
				StartupTasksEvent(failureCode);
				
				if(task.Name == "GetFriendData")
				{
					GetFriendDataEvent(StatusCode.FAILURE);					
				}
				
				return;
			}
			
			// A task that is already running is not started twice. The starting code is announced
			// only on the first attempt.
			if(task.Running == false)
			{				
				if(RetryCount == 0)
				{
					StartupTasksEvent(task.StartingCode);
					if(task.Name == "GetFriendData")
					{
						GetFriendDataEvent(StatusCode.UPDATING);					
					}
				}
				
				RetryCount++;
				
				task.Running = true;							
				StartCoroutine(task.Task());
			}
		}
		else
		{
			// Past the last task, completion is announced on every later call.
			StartupTasksEvent(StatusCode.ALL_STARTUP_TASKS_COMPLETED);
		}
	}
	
	/// <summary>
	/// Ignores reports for a task other than the current one or one not marked running, so stale or
	/// duplicate completions cannot advance the sequence. Only COMP_TRUE advances; any other state
	/// retries the same task.
	/// </summary>
	private void TaskCompleted(string name, WebService.CompletionState state)
	{
		if(TaskIndex < StartupTasks.Count)
		{
			StartupTask task = StartupTasks[TaskIndex];
			
			if(task.Running == true && name == task.Name)
			{
				task.State = state;
				task.Running = false;				
				
				if(task.State == WebService.CompletionState.COMP_TRUE)
				{
					if(task.Name == "GetFriendData")
					{
						GetFriendDataEvent(StatusCode.SUCCESS);
					}
					
					StartNextTask(true);
				}
				else
				{
					StartNextTask(false);
				}
				
				return;
			}
		}
	}
	
	#endregion
}
