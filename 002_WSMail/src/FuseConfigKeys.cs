/*
 * String constants used as configuration lookup keys for ad start stage, ad service order, ad
 * frequencies and the IAP retry delay, so every caller uses one spelling.
 */
using UnityEngine;


public static class FuseConfigKeys
{
	public const string AdStartOnStage	   = "ad_start_on_stage";
	public const string AdServiceOrder	   = "ad_service_order";
	public const string AdMapFrequency	   = "ad_map_frequency";
	public const string AdTitleFrequency   = "ad_title_frequency";
	public const string AdRetryFrequency   = "ad_retry_frequency";
	public const string IAPRetryDelay      = "iap_retry_delay";
}
