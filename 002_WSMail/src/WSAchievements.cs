/*
 * Base achievements service that AddTo uses to attach a platform subclass, with state properties
 * and event helpers that both subclasses share. Callers run the StartServices coroutine and then
 * call SetAchievementProgress, whose outcome comes back through the two events, while subclasses
 * move ServicesState and AuthenticatedState as their backend answers.
 */
using UnityEngine;
using System.Collections;
using System;
using Prime31;

public class WSAchievements : WebService
{
    public event Action<string> SetAchievementProgressSucceededEvent;
    public event Action<string,string> SetAchievementProgressFailedEvent;

	public WSAchievements()
	{
	}

    public static WSAchievements AddTo(GameObject go)
    {
        WSAchievements achievements;
        // The Amazon implementation is used when Google Play Services are missing or the app was
        // installed from the Amazon store, and the Android one in every other case.
        if (WSApp.Inst.IsGooglePlayServicesMissing() || WSApp.Inst.InstalledThroughAmazonStore())
        {
            achievements = go.AddComponent<WSAmazonAchievements>();
        }
        else
        {
            achievements = go.AddComponent<WSAchievementsAndroid>();
        }
        // Keeps the host object across scene loads, so the service and anything subscribed to its
        // events outlive a scene change.
        DontDestroyOnLoad(achievements);
        return achievements;
    }
	
	public string LastError { get; protected set; }
	
	public bool SessionOpened { get { return ServicesState == CompletionState.COMP_TRUE; } }
    public bool Authenticated { get { return AuthenticatedState == CompletionState.COMP_TRUE; } }
    /// <summary>
    /// COMP_FALSE is read as still in progress, and COMP_FAIL counts as neither authenticated nor
    /// authenticating.
    /// </summary>
    public bool Authenticating { get { return AuthenticatedState == CompletionState.COMP_FALSE; } }

    public CompletionState ServicesState { get; protected set; }
    public CompletionState AuthenticatedState { get; protected set; }

    public virtual string SpriteName { get { return "AchieveIcon"; } }

    protected void CallSetAchievementProgressSucceededEvent(string achievementId)
    {
        if( SetAchievementProgressSucceededEvent != null )
        {
            SetAchievementProgressSucceededEvent( achievementId );
        }
    }

    protected void CallSetAchievementProgressFailedEvent(string achievementId, string error)
    {
        if( SetAchievementProgressFailedEvent != null )
        {
            SetAchievementProgressFailedEvent( achievementId, error );
        }
    }

    public virtual IEnumerator StartServices()
    {
        yield break;
    }

    public virtual void EndServices()
    {
    }

    /// <summary>
    /// The default reports success at once with no backend call, so an override decides when, and
    /// whether, the success event fires.
    /// </summary>
    public virtual void SetAchievementProgress(string achievementId, float percentageComplete, bool showsCompletionNotification = true)
    {
        if( SetAchievementProgressSucceededEvent != null )
        {
            SetAchievementProgressSucceededEvent( achievementId );
        }
    }

    public virtual void ShowAchievements()
    {
    }
}
