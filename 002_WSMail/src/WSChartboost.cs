using System;
using System.Collections.Generic;
using Chartboost;

/// <summary>
/// Interstitial ads through Chartboost. ShowAdEvent answers each ShowAd: COMP_TRUE once the ad is
/// dismissed, COMP_FAIL with the reason when no ad could be shown.
/// </summary>
public class WSChartboost : WebService
{
	const string Location = "Default";
	
	public event Action<CompletionState, string> ShowAdEvent;
	
	int cacheRetries;
	bool showing;
	
	void OnEnable()
	{
		CBManager.didFailToLoadInterstitialEvent += didFailToLoadInterstitialEvent;
		CBManager.didDismissInterstitialEvent += didDismissInterstitialEvent;
	}
	
	void OnDisable()
	{
		CBManager.didFailToLoadInterstitialEvent -= didFailToLoadInterstitialEvent;
		CBManager.didDismissInterstitialEvent -= didDismissInterstitialEvent;
	}
	
	// "retry": how many times a failed caching is tried again
	public void CacheAd(Dictionary<string, int> parameters)
	{
		if(!parameters.TryGetValue("retry", out cacheRetries)) cacheRetries = 0;
		CBBinding.cacheInterstitial(Location);
	}
	
	public void ShowAd()
	{
		if(!CBBinding.hasCachedInterstitial(Location))
		{
			Report(CompletionState.COMP_FAIL, "NoAdFound");
			return;
		}
		showing = true;
		CBBinding.showInterstitial(Location);
	}
	
	void didFailToLoadInterstitialEvent(string location)
	{
		if(showing)
		{
			showing = false;
			Report(CompletionState.COMP_FAIL, "NoAdFound");
		}
		else if(cacheRetries-- > 0)
		{
			CBBinding.cacheInterstitial(location);
		}
	}
	
	void didDismissInterstitialEvent(string location)
	{
		showing = false;
		Report(CompletionState.COMP_TRUE, null);
	}
	
	void Report(CompletionState state, string error)
	{
		if(ShowAdEvent != null) ShowAdEvent(state, error);
	}
}
