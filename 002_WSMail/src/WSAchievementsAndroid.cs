/*
 * Connects the shared achievement interface to the Play Game Services plugin. OnEnable subscribes
 * to the plugin's static GPGManager callbacks, and StartServices then requests sign-in. A
 * successful sign-in records the user id, marks the player authenticated and loads achievement
 * metadata into a cache. SetAchievementProgress unlocks only when the player is signed in and
 * progress is complete. The unlock callbacks check and update the cache, raise this class's events
 * and forward the result to the base class. EndServices signs out and resets both states so
 * services can be started again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class WSAchievementsAndroid : WSAchievements {
    /// <summary>
    /// The values are compared against the integer state field of the plugin's achievement
    /// metadata.
    /// </summary>
    enum GPGAchievementState
    {
        GPGAchievementStateUnknown = -1,
        GPGAchievementStateUnlocked = 0,
        GPGAchievementStateRevealed = 1,
        GPGAchievementStateHidden = 2
    }

    /// <summary>
    /// Filled by refreshAchievementMetaData; IsAchievementUnlocked edits entries in place when
    /// asked to mark one unlocked.
    /// </summary>
    private List<GPGAchievementMetadata> PGCAchievementMetadata;

    public event System.Action<string, bool> UnlockAchievementSucceededEvent;
    public event System.Action<string, string> UnlockAchievementFailedEvent;

    public string LastError { get; private set; }

    public WSAchievementsAndroid() {}

    public bool SessionOpened
    {
        get { return ServicesState == CompletionState.COMP_TRUE; }
    }

    public bool Authenticated
    {
        get { return AuthenticatedState == CompletionState.COMP_TRUE; }
    }

    public bool Authenticating
    {
        // True whenever the state is COMP_FALSE, and EndServices sets that value, so this also
        // reads true after sign-out.
        get { return AuthenticatedState == CompletionState.COMP_FALSE; }
    }

    public string          AuthenticatedResult { get; private set; }


    /// <summary>
    /// Calls to Log are removed at compile time unless the WSLOG symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("WSLOG")]
    void Log(object message)
    {
    }
    void authenticationSucceededEvent(string userId)
    {
        AuthenticatedResult = userId;
        AuthenticatedState = CompletionState.COMP_TRUE;
        refreshAchievementMetaData();
    }
    void authenticationFailedEvent(string error)
    {
        LastError = error;
        AuthenticatedResult = error;
        AuthenticatedState = CompletionState.COMP_FAIL;
    }
    void licenseCheckFailedEvent()
    {
        // AuthenticatedResult is left unchanged here, unlike the other failure path.
        LastError = "License Check Failed";
        AuthenticatedState = CompletionState.COMP_FAIL;
    }

    public void unlockAchievementSucceededEvent(string achievementId, bool justUnlocked)
    {
        // The plugin's flag is replaced by a check of the cache. If the cache lacks the entry or
        // shows it locked, justUnlocked is true and the entry is marked unlocked, so a repeat
        // report for the same id gives false.
        justUnlocked = !IsAchievementUnlocked(achievementId, true);
        if (UnlockAchievementSucceededEvent != null)
        {
            UnlockAchievementSucceededEvent(achievementId, justUnlocked);
        }
        CallSetAchievementProgressSucceededEvent(achievementId);
    }

    public void unlockAchievementFailedEvent(string achievementId, string error)
    {
        if (UnlockAchievementFailedEvent != null)
        {
            UnlockAchievementFailedEvent(achievementId, error);
        }
        CallSetAchievementProgressFailedEvent(achievementId, error);
    }

    public void refreshAchievementMetaData()
    {
        PGCAchievementMetadata = PlayGameServices.getAllAchievementMetadata();

        if (PGCAchievementMetadata == null || PGCAchievementMetadata.Count == 0) 
        {
            // Only a reload is requested and the list is not fetched again here;
            // IsAchievementUnlocked refreshes again when it finds the cache empty.
            PlayGameServices.reloadAchievementAndLeaderboardData();
        }
        else
        { 
        
        }
    }

    void OnEnable()
    {
        // The events are static, so each subscription is paired with a removal in OnDisable to
        // stop callbacks reaching a disabled component.
        GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
        GPGManager.authenticationFailedEvent += authenticationFailedEvent;
        GPGManager.licenseCheckFailedEvent += licenseCheckFailedEvent;
        GPGManager.unlockAchievementSucceededEvent += unlockAchievementSucceededEvent;
        GPGManager.unlockAchievementFailedEvent += unlockAchievementFailedEvent;
    }

    void OnDisable()
    {
        GPGManager.authenticationSucceededEvent -= authenticationSucceededEvent;
        GPGManager.authenticationFailedEvent -= authenticationFailedEvent;
        GPGManager.licenseCheckFailedEvent -= licenseCheckFailedEvent;
        GPGManager.unlockAchievementSucceededEvent -= unlockAchievementSucceededEvent;
        GPGManager.unlockAchievementFailedEvent -= unlockAchievementFailedEvent;
    }
    
    public override IEnumerator StartServices()
    {

        if (ServicesState != CompletionState.COMP_TRUE)
        {
            PlayGameServices.authenticate();
            // Set right after the request rather than on its result, so repeat calls do nothing
            // until EndServices. Authenticated tracks the actual outcome.
            ServicesState = CompletionState.COMP_TRUE;
        }
        yield break;

    }

    public override void EndServices()
    {
        // Sign-out happens only after a successful sign-in; the state is reset either way, so
        // StartServices authenticates again after a failed sign-in.
        if (AuthenticatedState == CompletionState.COMP_TRUE)
        {
            PlayGameServices.signOut();
        }
        AuthenticatedState = CompletionState.COMP_FALSE;
        ServicesState = CompletionState.COMP_FALSE;
    }

    public override void SetAchievementProgress(string achievementId, float percentageComplete, bool showsCompletionNotification = true)
    {
        // A value of 0.5 is dropped, while 1.0 or more unlocks. Calls made while signed out are
        // not queued.
        if (Authenticated && percentageComplete >= 1f)
        {
            PlayGameServices.unlockAchievement(achievementId, showsCompletionNotification);
        }
        else
        { 
        }
    }

    public bool IsAchievementUnlocked(string achievementId, bool setUnlocked = false)
    {
        if (Authenticated)
        {
            if (PGCAchievementMetadata == null || PGCAchievementMetadata.Count == 0)
                 refreshAchievementMetaData();
                
            if (PGCAchievementMetadata != null)
            {
                // Linear search by id. False is returned when the player is signed out, no
                // metadata exists or the id is missing.
                foreach (GPGAchievementMetadata metadata in PGCAchievementMetadata)
                {
                    if (achievementId == metadata.achievementId)
                    {
                        GPGAchievementState state = ((GPGAchievementState)metadata.state);
                        bool unlocked = state == GPGAchievementState.GPGAchievementStateUnlocked;
                        if (setUnlocked) 
                        {
                            // The cache is marked after the state is read, so the return value
                            // still reflects the earlier state.
                            metadata.state = (int)GPGAchievementState.GPGAchievementStateUnlocked;
                        }
                        return unlocked;
                    }
                }
            }
        }
        else
        {
            return false;
        }
        return false;
    }

    
    public override void ShowAchievements()
    {
        if (Authenticated)
        {
            PlayGameServices.showAchievements();
        }
        else
        {
            // A signed-out player gets a sign-in request, and the achievements UI is not opened
            // afterwards.
            PlayGameServices.authenticate();
        }
    }

    public void ResetAllAchievements()
    {
    }

    
    
}
