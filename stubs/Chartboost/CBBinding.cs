// Stand-in for the ad network plugin: no ad is ever cached or shown (each attempt answers a failure on a later
// frame) and it never takes the back key.
using System;

namespace Chartboost
{
	public static class CBManager
	{
		public static event Action<string> didFailToLoadInterstitialEvent, didDismissInterstitialEvent;

		internal static void Failed(string location) { StandIns.Later(() => didFailToLoadInterstitialEvent?.Invoke(location)); }
	}

	public static class CBBinding
	{
		public static bool onBackPressed() { return false; }
		public static void cacheInterstitial(string location) { CBManager.Failed(location); }
		public static bool hasCachedInterstitial(string location) { return false; }
		public static void showInterstitial(string location) { CBManager.Failed(location); }
	}
}
