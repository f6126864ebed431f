/*
 * Achievements backed by Amazon GameCircle, where StartServices starts GameCircle init and the
 * success or failure callback sets AuthenticatedState. On success the callback also hooks the
 * progress-update callback that raises the base success event. Progress updates and the overlay
 * only reach GameCircle once authenticated, and EndServices unhooks that callback and resets both
 * states.
 */
using UnityEngine;
using System.Collections;

public class WSAmazonAchievements : WSAchievements
{
	public WSAmazonAchievements()
	{
	}

    [System.Diagnostics.Conditional("WSLOG")]
    void Log(object message)
    {
    }

    void InitSucceededEvent()
    {
        AuthenticatedState = CompletionState.COMP_TRUE;
        // The init callbacks are one-shot, so both are removed whichever of them fires.
        UnsubscribeInitEvents();

        AGSAchievementsClient.UpdateAchievementCompleted += OnUpdateAchievementCompleted;
    }

    void InitFailedEvent(string error)
    {
        LastError = error;
        AuthenticatedState = CompletionState.COMP_FAIL;
        UnsubscribeInitEvents();
    }

    void SubscribeInitEvents()
    {
        AmazonGameCircle.Inst.InitSucceededEvent += InitSucceededEvent;
        AmazonGameCircle.Inst.InitFailedEvent += InitFailedEvent;
    }

    void UnsubscribeInitEvents()
    {
        AmazonGameCircle.Inst.InitSucceededEvent -= InitSucceededEvent;
        AmazonGameCircle.Inst.InitFailedEvent -= InitFailedEvent;
    }

    void OnUpdateAchievementCompleted(AGSUpdateAchievementResponse response)
    {
        if( response.IsError() )
        {
            // Error responses raise no event here.
            return;
        }

        CallSetAchievementProgressSucceededEvent( response.achievementId );
    }

    void InitGameCircle()
    {
        // A call while an earlier init is still pending keeps one subscription, not two.
        UnsubscribeInitEvents();
        SubscribeInitEvents();
        AmazonGameCircle.Inst.Init();
    }

    public override IEnumerator StartServices()
    {
	    if( ServicesState != CompletionState.COMP_TRUE )
        {
            InitGameCircle();
	    	// ServicesState becomes COMP_TRUE as soon as init is requested, before GameCircle
	    	// answers, and Authenticated stays false until InitSucceededEvent runs.
	    	ServicesState = CompletionState.COMP_TRUE;
	    }
        yield break;
    }

    public override void EndServices()
    {
        // The progress handler is only added on init success, so it is only removed in that state.
        if( AuthenticatedState == CompletionState.COMP_TRUE )
        {
            AGSAchievementsClient.UpdateAchievementCompleted -= OnUpdateAchievementCompleted;
        }
	
	    AuthenticatedState = CompletionState.COMP_FALSE;
	    ServicesState = CompletionState.COMP_FALSE;
    }

    public override void SetAchievementProgress(string achievementId, float percentageComplete, bool showsCompletionNotification = true)
    {
        if( Authenticated )
        {
            // The value is scaled by 100 before sending, so 0.25 is sent as 25.
            AGSAchievementsClient.UpdateAchievementProgress( achievementId, percentageComplete * 100.0f );
        }
    }

    public override void ShowAchievements()
    {
        if( Authenticated )
        {
            AGSClient.ShowGameCircleOverlay();
        }
        else
        {
            // If not yet authenticated, asking to show achievements retries GameCircle init and
            // shows nothing.
            InitGameCircle();
        }
    }
}
