// Stand-in for the second store's billing plugin: item data from store.json in the data folder; every purchase
// answers failed (cancelled). Answers come on a later frame.
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class AmazonItem { public string sku, title, description, price; }

public class AmazonReceipt { public string sku, token; }

public class AmazonIAPManager : MonoBehaviour
{
	public static event Action itemDataRequestFailedEvent, purchaseUpdatesRequestFailedEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action<string> onGetUserIdResponseEvent, purchaseFailedEvent;
	public static event Action<bool> onSdkAvailableEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<List<string>, List<AmazonReceipt>> purchaseUpdatesRequestSuccessfulEvent;

	internal static void ItemData(List<string> unavailable, List<AmazonItem> items) { StandIns.Later(() => itemDataRequestFinishedEvent?.Invoke(unavailable, items)); }
	internal static void Failed(string reason) { StandIns.Later(() => purchaseFailedEvent?.Invoke(reason)); }
}

public static class AmazonIAP
{
	public static void initiateItemDataRequest(string[] items)
	{
		List<string> unavailable = new List<string>();
		List<AmazonItem> found = new List<AmazonItem>();
		foreach (string sku in items)
		{
			JsonData p = GoogleIAB.Product(sku);
			if (p == null) unavailable.Add(sku);
			else found.Add(new AmazonItem { sku = sku, title = StandIns.Str(p, "title"), description = StandIns.Str(p, "description"), price = StandIns.Str(p, "price") });
		}
		AmazonIAPManager.ItemData(unavailable, found);
	}

	/// <summary>
	/// Every purchase fails in this stub: "invalid sku" when the product is missing from store.json
	/// and "cancelled" otherwise, where the real plugin runs the store's purchase flow.
	/// </summary>
	public static void initiatePurchaseRequest(string sku)
	{
		AmazonIAPManager.Failed(GoogleIAB.Product(sku) == null ? "invalid sku" : "cancelled");
	}
}
